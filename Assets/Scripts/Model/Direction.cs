using System;

namespace Assets.Scripts.Model
{
    /// <summary>
    /// Directions from a grid point, as DirectionModel names them; LevelModel.Grid holds the set
    /// allowed at each point.
    /// </summary>
    [Flags]
    public enum Direction
    {
        None = 0,
        Left = 1,
        Right = 2,
        Top = 4,
        Bottom = 8,
        TopLeft = 16,
        TopRight = 32,
        BottomLeft = 64,
        BottomRight = 128
    }
}
