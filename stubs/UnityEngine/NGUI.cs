// Stands in for NGUI (global namespace, as the game uses it): widgets (UIWidget, UISprite, UILabel), UIEventListener,
// UICamera.hoveredObject, UIGrid, UIScrollView, UIDragScrollView, UICenterOnChild, UITweener/TweenPosition and
// Localization.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public Color color = Color.white;
    public int width = 100;
    public int height = 100;
}

public class UISprite : UIWidget
{
    public string spriteName;
}

public class UILabel : UIWidget
{
    public string text = "";
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);

    [NonSerialized] public VoidDelegate onClick;

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}

public class UICamera : MonoBehaviour
{
    // The widget under the touch being handled: set while EngineHost.Tap delivers a click.
    public static GameObject hoveredObject;
}

// Lays out its active children left to right in cells, starting a new row after maxPerLine (0: one row).
public class UIGrid : MonoBehaviour
{
    public float cellWidth = 200;
    public float cellHeight = 200;
    public int maxPerLine;
    public bool repositionNow;

    public void Reposition()
    {
        int i = 0;
        for (int c = 0; c < transform.childCount; c++)
        {
            Transform child = transform.GetChild(c);
            if (!child.gameObject.activeSelf) continue;
            int x = maxPerLine > 0 ? i % maxPerLine : i, y = maxPerLine > 0 ? i / maxPerLine : 0;
            child.localPosition = new Vector3(x * cellWidth, -y * cellHeight, child.localPosition.z);
            i++;
        }
    }

    private void Update()
    {
        if (!repositionNow) return;
        repositionNow = false;
        Reposition();
    }
}

public class UIScrollView : MonoBehaviour
{
    // The stand-in draws no scroll bars, so there is nothing to update.
    public void UpdateScrollbars(bool recalculateBounds) { }
}

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;
}

public class UICenterOnChild : MonoBehaviour
{
    // Moves the enclosing scroll view so the target sits at the origin of the scroll view's parent.
    public void CenterOn(Transform target)
    {
        for (Transform p = transform; p != null; p = p.parent)
        {
            UIScrollView view = p.GetComponent<UIScrollView>();
            if (view == null) continue;
            Vector3 offset = p.parent == null ? target.position : p.parent.InverseTransformPoint(target.position);
            p.localPosition -= new Vector3(offset.x, offset.y, 0);
            return;
        }
    }
}

// Runs its factor from 0 to 1 over 'duration' seconds: once (then disables itself), looping or ping-ponging.
public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style;
    public float duration = 1;
    private float elapsed;

    protected abstract void OnUpdate(float factor);

    protected void Restart()
    {
        elapsed = 0;
        enabled = true;
        if (duration <= 0) Update();
    }

    private void Update()
    {
        elapsed += Time.deltaTime;
        float t = duration > 0 ? elapsed / duration : 1;
        if (style == Style.Once && t >= 1)
        {
            OnUpdate(1);
            enabled = false;
        }
        else OnUpdate(style == Style.PingPong && (int)t % 2 == 1 ? 1 - t % 1 : style == Style.Once ? t : t % 1);
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from, to;

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition tween = go.GetComponent<TweenPosition>() ?? go.AddComponent<TweenPosition>();
        tween.from = go.transform.localPosition;
        tween.to = pos;
        tween.duration = duration;
        tween.Restart();
        return tween;
    }

    protected override void OnUpdate(float factor) { transform.localPosition = Vector3.Lerp(from, to, factor); }
}

// Strings from <app folder>/Resources/Localization.csv (header KEY,English,Russian,...); a missing key gives the key.
public static class Localization
{
    private static Dictionary<string, string[]> table;
    private static string[] languages;

    public static string language { get; set; } = "English";

    public static string Get(string key)
    {
        if (table == null) Load();
        int column = Array.IndexOf(languages, language);
        string[] row;
        if (column < 0 || !table.TryGetValue(key, out row) || column >= row.Length) return key;
        return row[column];
    }

    private static void Load()
    {
        string[] lines = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "Localization.csv"), Encoding.UTF8);
        languages = lines.Length > 0 ? Split(lines[0]) : new string[0];
        table = new Dictionary<string, string[]>();
        for (int i = 1; i < lines.Length; i++)
        {
            string[] row = Split(lines[i]);
            if (row.Length > 0 && row[0] != "") table[row[0]] = row;
        }
    }

    // One CSV line; quoted fields may hold commas and doubled quotes.
    private static string[] Split(string line)
    {
        var fields = new List<string>();
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char ch = line[i];
            if (quoted && ch == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
            else if (ch == '"') quoted = !quoted;
            else if (ch == ',' && !quoted) { fields.Add(field.ToString()); field.Clear(); }
            else field.Append(ch);
        }
        fields.Add(field.ToString());
        return fields.ToArray();
    }
}
