/*
 * Keeps a tk2d camera inside a level's grid. If the visible world area is wider or taller than the
 * grid, the zoom is raised to fit. The centre is then clamped so that no edge of the view passes
 * the grid's bounds.
 */
using UnityEngine;
using Assets.Scripts.Model;

namespace Assets.Scripts.Runtime
{
    public static class CameraLimits
    {
        public static Vector3 LimitPosition(tk2dCamera tk2DCamera,
                                            Camera camera,
                                            LevelModel level,
                                            Vector3 pos)
        {
            var viewport = GetViewPort(camera);
            if (viewport.x > level.GridWidth)
            {
                // The zoom is scaled by how far the view overshoots the grid. For a view 20 wide,
                // a grid 16 wide and zoom 1, the new zoom is 1.25. The matrix is rebuilt so the
                // view is measured again at the new zoom before the clamp below.
                tk2DCamera.ZoomFactor = tk2DCamera.ZoomFactor * viewport.x / level.GridWidth;
                tk2DCamera.UpdateCameraMatrix();
                viewport = GetViewPort(camera);
            }
            if (viewport.y > level.GridHeight)
            {
                tk2DCamera.ZoomFactor = tk2DCamera.ZoomFactor * viewport.y / level.GridHeight;
                tk2DCamera.UpdateCameraMatrix();
                viewport = GetViewPort(camera);
            }
            // The centre is held half a view inside each grid edge.
            pos.x = Mathf.Clamp(pos.x, level.GridLeft + viewport.x / 2, level.GridRight - viewport.x / 2);
            pos.y = Mathf.Clamp(pos.y, level.GridBottom + viewport.y / 2, level.GridTop - viewport.y / 2);
            return pos;
        }

        private static Vector2 GetViewPort(Camera camera)
        {
            // The world points of the viewport corners (0,0) and (1,1) give the visible width and
            // height in world units.
            var b0 = camera.ViewportToWorldPoint(new Vector3(0, 0));
            var b1 = camera.ViewportToWorldPoint(new Vector3(1, 1));
            return new Vector2(b1.x - b0.x, b1.y - b0.y);
        }
    }
}
