// Stands in for the screen: EngineHost.Render gives the text of what a player sees, and EngineHost.Tap is a tap on
// an NGUI widget.
using System.Globalization;
using System.Text;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        // NGUI click: calls the UIEventListener's onClick of an object active in the hierarchy.
        public static bool Tap(GameObject go)
        {
            if (go == null || !go.activeInHierarchy) return false;
            UIEventListener listener = go.GetComponent<UIEventListener>();
            // Only a UIEventListener's onClick is called here; NGUI's own click sends an OnClick
            // message to every script on the object, so a widget with no listener, such as a bare
            // UIButton, gives false in this stub.
            if (listener == null || listener.onClick == null) return false;
            UICamera.hoveredObject = go;
            try { listener.onClick(go); }
            finally { UICamera.hoveredObject = null; }
            return true;
        }

        // Lines: the world camera; active widgets ("ui <parent>/<name>: "text"" or "[sprite name]"); visible tk2d
        // sprites ("sprite <parent>/<name> <sprite> at (x, y)" with rotation, scale, size, animation frame and tint
        // when not plain).
        public static string Render()
        {
            var ui = new StringBuilder();
            var world = new StringBuilder();
            tk2dCamera cam = null;
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) Draw(go, ui, world, ref cam);
            var text = new StringBuilder();
            if (cam != null)
                text.Append("camera at " + Pos(cam.transform.position) + " zoom " + N(cam.ZoomFactor, "0.00") + "\n");
            return text.Append(ui).Append(world).ToString();
        }

        private static void Draw(GameObject go, StringBuilder ui, StringBuilder world, ref tk2dCamera cam)
        {
            if (!go.active) return;
            string name = go.transform.parent == null ? go.name : go.transform.parent.go.name + "/" + go.name;
            foreach (Component c in go.components)
            {
                if (c is tk2dCamera tc && tc.enabled && cam == null) cam = tc;
                else if (c is UILabel label && label.enabled)
                    ui.Append("ui " + name + ": \"" + label.text.Replace("\n", "\\n") + "\"\n");
                else if (c is UISprite us && us.enabled)
                    ui.Append("ui " + name + " [sprite " + us.spriteName + "]\n");
                else if (c is tk2dBaseSprite s && s.renderer != null && s.renderer.enabled)
                {
                    Transform t = go.transform;
                    world.Append("sprite " + name + " " + s.spriteName + " at " + Pos(t.position));
                    float angle = t.eulerAngles.z;
                    if (Mathf.RoundToInt(angle) % 360 != 0) world.Append(" rot " + N(angle, "0"));
                    if (s.scale != Vector3.one) world.Append(" scale " + Pos(s.scale));
                    if (s is tk2dTiledSprite tiled) world.Append(" size " + Pos(tiled.dimensions));
                    tk2dSpriteAnimator animator = go.GetComponent<tk2dSpriteAnimator>();
                    if (animator != null && animator.playing) world.Append(" frame " + s.spriteId);
                    if (s.color != Color.white)
                    {
                        Color32 c32 = s.color;
                        world.Append(string.Format(" tint #{0:X2}{1:X2}{2:X2}{3:X2}", c32.r, c32.g, c32.b, c32.a));
                    }
                    world.Append("\n");
                }
            }
            foreach (Transform child in go.transform.children.ToArray()) Draw(child.go, ui, world, ref cam);
        }

        private static string Pos(Vector2 p) { return "(" + N(p.x, "0.0") + ", " + N(p.y, "0.0") + ")"; }

        private static string N(float v, string format)
        {
            string s = v.ToString(format, CultureInfo.InvariantCulture);
            return s.TrimStart('-').Trim('0', '.') == "" ? s.TrimStart('-') : s;
        }
    }
}
