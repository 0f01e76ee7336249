/*
 * Captures the screen into a texture on the next render of this object's camera. The camera is
 * enabled only until the capture, and the texture is then handed to a share call.
 */
using UnityEngine;

public class UIActionTakeScreenshot : UIAction 
{
    Texture2D _screenshot = null;
    bool _scheduled = false;
    public Texture2D Screenshot { get { return _screenshot; } }

    public void ScheduleScreenshot()
    {
        _scheduled = true;
        gameObject.camera.enabled = true;
    }

    /// <summary>
    /// Unity calls OnPostRender after this camera renders. ReadPixels copies the full screen area
    /// from the current render target.
    /// </summary>
    public void OnPostRender()
    {
        if (_scheduled)
        {
            _scheduled = false;
            _screenshot = new Texture2D(Screen.width, Screen.height);
            _screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            _screenshot.Apply();
            gameObject.camera.enabled = false;

            AndroidSocialGate.StartShareIntent("a", "b", _screenshot, string.Empty);
        }
    }
}
