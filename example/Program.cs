// The engine's part: builds the scene (Scene.cs) and runs the player loop on the stand-in's host.
// Commands, one a line on standard input (blank lines and lines starting with # are skipped);
// each is echoed as "> command" and followed by what the screen shows (EngineHost.Render()):
//   tap <objectName>        tap the active widget of that name, then one frame
//   level <n>               tap the n-th button of level select, then one frame
//   down|move|up <finger> <x> <y>   a touch at screen pixels (800x480, origin bottom-left), one frame
//   point <gx> <gy>         print (no frame, no screen) the screen position of the current level's grid
//                           point: "point gx gy = x y"
//   escape                  press Escape, one frame
//   pause | resume          the app loses / regains focus
//   wait <frames>           run that many frames
//   quit                    stop reading
// The run ends at the end of input, on quit or when the game calls Application.Quit.
using System;
using System.Globalization;
using Assets.Scripts.Runtime;
using UnityEngine;

static class Program
{
    static void Main()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Scene.Build();
        EngineHost.Step();
        Console.WriteLine(EngineHost.Render());
        string line;
        while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null)
        {
            var a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#")) continue;
            if (a[0] == "quit") break;
            Console.WriteLine("> " + string.Join(" ", a));
            if (a[0] == "point") Point(a);
            else if (!Run(a)) Console.WriteLine("? " + string.Join(" ", a));
            else Console.WriteLine(EngineHost.Render());
        }
        EngineHost.Quit();
    }

    static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }

    static bool Run(string[] a)
    {
        switch (a[0])
        {
            case "tap":
                var go = EngineHost.Find(a[1]);
                if (go == null || !EngineHost.Tap(go)) return false;
                break;
            case "level":
                var b = MainModel.Instance.Menu.SelectLevelMenu.Buttons;
                var i = int.Parse(a[1]) - 1;
                if (b == null || i < 0 || i >= b.Length || !TapIn(b[i].transform)) return false;
                break;
            case "down": EngineHost.TouchDown(int.Parse(a[1]), F(a[2]), F(a[3])); break;
            case "move": EngineHost.TouchMove(int.Parse(a[1]), F(a[2]), F(a[3])); break;
            case "up": EngineHost.TouchUp(int.Parse(a[1]), F(a[2]), F(a[3])); break;
            case "escape": EngineHost.KeyDown(KeyCode.Escape); break;
            case "pause": EngineHost.Pause(true); return true;
            case "resume": EngineHost.Pause(false); return true;
            case "wait":
                for (var n = int.Parse(a[1]); n > 0; n--) EngineHost.Step();
                return true;
            default: return false;
        }
        EngineHost.Step();
        return true;
    }

    // The level buttons are built by the game; the tap goes to the first object of the button that
    // has a click handler.
    static bool TapIn(Transform t)
    {
        if (EngineHost.Tap(t.gameObject)) return true;
        for (var i = 0; i < t.childCount; i++)
            if (TapIn(t.GetChild(i))) return true;
        return false;
    }

    static void Point(string[] a)
    {
        var level = MainModel.Instance.CurrentLevel;
        if (level == null) { Console.WriteLine("? no level"); return; }
        var p = MainModel.Instance.MainCamera.camera.WorldToScreenPoint(level.AnchorPosition(int.Parse(a[1]), int.Parse(a[2])));
        Console.WriteLine("point {0} {1} = {2:0.#} {3:0.#}", a[1], a[2], p.x, p.y);
    }
}
