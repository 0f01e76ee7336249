/*
 * A scene component that holds a path index and color and prepares a bold white label style in
 * Start.
 */
using UnityEngine;

public class SPVisualPath : MonoBehaviour
{
    public int PathIndex;
    public Color PathColor = Color.green;
    readonly GUIStyle _labelStyle = new GUIStyle();
    void Start()
    {
        _labelStyle.fontStyle = FontStyle.Bold;
        _labelStyle.normal.textColor = Color.white;
    }
}
