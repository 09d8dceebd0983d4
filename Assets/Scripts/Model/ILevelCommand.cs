namespace Assets.Scripts.Model
{
    /// <summary>
    /// Undoable change of a level; Do returns false when nothing changed, so the command is not
    /// kept for undo.
    /// </summary>
    public interface ILevelCommand
    {
        bool Do(LevelModel model);

        void Undo(LevelModel model);
    }
}
