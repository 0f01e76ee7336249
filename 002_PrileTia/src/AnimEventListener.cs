using UnityEngine;
using System.Globalization;

/// <summary>
/// Sits next to an Animator and receives the events placed on its clips, passing each on as a
/// static event with this listener as sender; UI listeners filter by sender.
/// </summary>
public class AnimEventListener : MonoBehaviour
{
    public delegate void AnimEventHandler(AnimEventListener sender, object parm);

    public static event AnimEventHandler AnimStartEvent;
    public static event AnimEventHandler AnimEndEvent;
    public static event AnimEventHandler AnimSoundEvent;
    public static event AnimEventHandler AnimCamShakeEvent;

    #region Animation Events
    // The methods below are called by name from the animation clips' events.

    public void AnimStart(string animName)
    {
        if (AnimStartEvent != null)
            AnimStartEvent(this, animName);
    }

    public void AnimEnd(string animName)
    {
        if (AnimEndEvent != null)
            AnimEndEvent(this, animName);
    }

    public void AnimSound(string soundName)
    {
        if (AnimSoundEvent != null)
            AnimSoundEvent(this, soundName);
    }

    /// <summary>
    /// The clip passes "intensity,decay", e.g. "0.5,0.9"; listeners receive them as an object
    /// array of two floats. Anything else is passed on as it is.
    /// </summary>
    public void CamShake(string parm)
    {
        object shake = parm;

        if (!string.IsNullOrEmpty(parm))
        {
            string[] values = parm.Split(',');
            if (values.Length > 1)
                shake = new object[] { float.Parse(values[0], CultureInfo.InvariantCulture), float.Parse(values[1], CultureInfo.InvariantCulture) };
        }

        if (AnimCamShakeEvent != null)
            AnimCamShakeEvent(this, shake);
    }
    #endregion
}
