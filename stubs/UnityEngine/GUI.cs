// Stand-in for the Unity engine (UnityEngine), not the real engine: GUIStyle and GUIStyleState (immediate
// mode GUI is not drawn; the styles keep their values).
namespace UnityEngine
{
    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public GUIStyle() { normal = new GUIStyleState(); }

        public GUIStyleState normal { get; set; }
        public FontStyle fontStyle { get; set; }
    }
}
