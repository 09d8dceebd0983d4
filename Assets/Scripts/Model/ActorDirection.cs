namespace Assets.Scripts.Model
{
    /// <summary>
    /// Side of the level a vehicle drives toward.
    /// </summary>
    public enum ActorDirection
    {
        Left,
        Right
    }
}
