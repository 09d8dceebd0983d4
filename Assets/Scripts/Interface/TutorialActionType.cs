namespace Assets.Scripts.Interface
{
    /// <summary>
    /// What a tutorial step asks of the player.
    /// </summary>
    public enum TutorialActionType
    {
        /// <summary>Press the block button LimitBlockType.</summary>
        PressButton,
        /// <summary>Drag a beam from ActionGrid1 to ActionGrid2.</summary>
        DragBlock,
        /// <summary>Press Play.</summary>
        PressPlay
    }
}
