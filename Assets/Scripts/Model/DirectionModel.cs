/*
 * Classifies where p1 lies relative to p2 on the grid: straight left or right, top or bottom, or a
 * diagonal, with None for equal points. Example: p1 (3,0) and p2 (1,0) give Right.
 */
using GameModel;

namespace Assets.Scripts.Model {
    public static class DirectionModel {
        public static Direction GetDirection(Point p1, Point p2) {
            if (p1 == p2) return Direction.None;
            if (p1.Y == p2.Y) return p1.X > p2.X ? Direction.Right : Direction.Left;
            if (p1.X == p2.X) return p1.Y > p2.Y ? Direction.Top : Direction.Bottom;
            if (p1.X > p2.X)
                return p1.Y > p2.Y ? Direction.TopRight : Direction.BottomRight;
            return p1.Y > p2.Y ? Direction.TopLeft : Direction.BottomLeft;
        }
    }
}
