// Stands in for 2D Toolkit (global namespace, as the game uses it): sprites, sprite animations and tk2dCamera.
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class tk2dBaseSprite : MonoBehaviour
{
    public Color color = Color.white;
    public Vector3 scale = Vector3.one;
    internal string spriteName = "";
    internal int spriteId;

    // Without sprite collections a sprite is known by its name, and an animation frame by its id.
    public void SetSprite(string name) { spriteName = name; }
    public void SetSprite(int newSpriteId) { spriteId = newSpriteId; }

    public int SortingOrder
    {
        get { return renderer.sortingOrder; }
        set { renderer.sortingOrder = value; }
    }
}

public class tk2dSprite : tk2dBaseSprite { }

public class tk2dTiledSprite : tk2dBaseSprite
{
    public Vector2 dimensions = new Vector2(50, 50);
}

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    public string name;
    public tk2dSpriteAnimationFrame[] frames = new tk2dSpriteAnimationFrame[0];
    public float fps = 30;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips = new tk2dSpriteAnimationClip[0];
}

// Plays the default clip of its library once on the sprite of its object, one frame every 1/fps seconds.
public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;
    private tk2dSpriteAnimationClip current;
    private float clipTime;
    internal bool playing;

    public tk2dSpriteAnimationClip DefaultClip { get { return Library.clips[DefaultClipId]; } }
    public tk2dSpriteAnimationClip CurrentClip { get { return current; } }
    public tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }

    public void Play()
    {
        current = DefaultClip;
        clipTime = 0;
        playing = true;
        ShowFrame(0);
    }

    public void Stop() { playing = false; }

    private void Update()
    {
        if (!playing) return;
        clipTime += Time.deltaTime;
        int frame = (int)(clipTime * current.fps);
        if (frame >= current.frames.Length)
        {
            frame = current.frames.Length - 1;
            playing = false;
        }
        ShowFrame(frame);
    }

    private void ShowFrame(int frame)
    {
        if (frame >= 0 && frame < current.frames.Length) Sprite.SetSprite(current.frames[frame].spriteId);
    }
}

// Drives the Camera on its object: orthographic, native resolution 800x480 at 10 pixels per world unit at
// ZoomFactor 1; a larger ZoomFactor shows less of the world.
[RequireComponent(typeof(Camera))]
public class tk2dCamera : MonoBehaviour
{
    public const float PixelsPerUnit = 10;
    [SerializeField] private float zoomFactor = 1;

    public float ZoomFactor { get { return zoomFactor; } set { zoomFactor = value; } }

    public void UpdateCameraMatrix()
    {
        Camera cam = camera;
        cam.orthographic = true;
        cam.orthographicSize = Screen.height / 2f / PixelsPerUnit / zoomFactor;
    }

    private void Awake() { UpdateCameraMatrix(); }

    // As before each rendered frame.
    private void LateUpdate() { UpdateCameraMatrix(); }
}
