/*
 * Keeps one static instance: each newly awakened node destroys the previous instance's GameObject
 * and takes its place.
 */
using UnityEngine;

public class UIActionSingleton : UINode
{
    public static UIActionSingleton Instance { get; private set; }

    protected override void _onAwake ()
    {
        if (Instance != null)
        {
            // delete previous instance
            Destroy(Instance.gameObject);
        }
        Instance = this;
    }
}
