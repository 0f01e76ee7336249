using UnityEngine;

/// <summary>
/// Sprite-sheet animation on a plane: the sheet is Columns x Rows frames read row by row from the
/// top left, shown by moving the material's texture offset.
/// </summary>
public class FX_PlaneSpriteAnim : MonoBehaviour
{
    public int Columns = 1;
    public int Rows = 1;
    public float FramesPerSecond = 30f;
    public bool Loop = true;
    public bool PlayOnEnable = true;

    Renderer _renderer;
    float _time;
    bool _playing;

    void Awake()
    {
        _renderer = GetComponent<Renderer>();
    }

    void OnEnable()
    {
        if (PlayOnEnable)
            Play();
    }

    void Update()
    {
        if (!_playing)
            return;

        _time += Time.deltaTime;

        int frameCount = Mathf.Max(1, Columns * Rows);
        int frame = (int)(_time * FramesPerSecond);
        if (frame >= frameCount)
        {
            if (Loop)
            {
                frame %= frameCount;
            }
            else
            {
                // A single run holds its last frame.
                frame = frameCount - 1;
                _playing = false;
            }
        }

        _setFrame(frame);
    }

    /// <summary>
    /// Shows the plane and plays the sheet from its first frame.
    /// </summary>
    public void Play()
    {
        _time = 0f;
        _playing = true;

        if (_renderer != null)
            _renderer.enabled = true;

        _setFrame(0);
    }

    /// <summary>
    /// Stops and hides the plane, as particle effects stop when their hero is hidden.
    /// </summary>
    public void Stop()
    {
        _playing = false;

        if (_renderer != null)
            _renderer.enabled = false;
    }

    void _setFrame(int frame)
    {
        if (_renderer == null || _renderer.material == null)
            return;

        int columns = Mathf.Max(1, Columns);
        int rows = Mathf.Max(1, Rows);
        Vector2 size = new Vector2(1f / columns, 1f / rows);

        // Texture coordinates start at the bottom left, so the first row is the highest one.
        int column = frame % columns;
        int row = frame / columns;
        Vector2 offset = new Vector2(column * size.x, 1f - (row + 1) * size.y);

        _renderer.material.mainTextureScale = size;
        _renderer.material.mainTextureOffset = offset;
    }
}
