/*
 * Names the states a block can be in.
 */
namespace Assets.Scripts.Model
{
    public enum BlockState
    {
        None,
        Alive,
        Broken,
        Destroyed
    }
}
