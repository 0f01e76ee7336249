using UnityEngine;

/// <summary>
/// Full-screen colour overlay used to fade the view between pages. Pages ask whether a fade is
/// running and remove the overlay when they open.
/// </summary>
public class FX_CameraFade : MonoBehaviour
{
    static FX_CameraFade _instance;

    /// <summary>
    /// Colour drawn over the screen; an alpha of 0 means no overlay.
    /// </summary>
    public Color m_CurrentScreenOverlayColor = new Color(0f, 0f, 0f, 0f);

    /// <summary>
    /// True when the last fade was a fade in; such a fade removes its overlay when it completes.
    /// </summary>
    public bool m_isFadeIn;

    public bool IsFading
    {
        get;
        private set;
    }

    /// <summary>
    /// The overlay in the scene, made on first use when the scene has none.
    /// </summary>
    public static FX_CameraFade instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<FX_CameraFade>();

                if (_instance == null)
                    _instance = new GameObject("FX_CameraFade").AddComponent<FX_CameraFade>();
            }
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null)
            _instance = this;
    }

    void OnDestroy()
    {
        if (_instance == this)
            _instance = null;
    }

    /// <summary>
    /// Ends any fade and clears the overlay at once.
    /// </summary>
    public static void RemoveOverlay()
    {
        FX_CameraFade fade = instance;
        fade.IsFading = false;
        fade.m_CurrentScreenOverlayColor = new Color(fade.m_CurrentScreenOverlayColor.r, fade.m_CurrentScreenOverlayColor.g, fade.m_CurrentScreenOverlayColor.b, 0f);
    }
}
