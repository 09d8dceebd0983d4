namespace Assets.Scripts.Model
{
    /// <summary>
    /// Ids of buttons that are not blocks, compared with BlockType values, so none equals a
    /// BlockType value.
    /// </summary>
    public enum MetaType
    {
        Test = 2000,
        Simulate = 2100
    }
}
