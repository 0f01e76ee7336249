using UnityEngine;

/// <summary>
/// An entity that carries attachments (weapons, props) with animators of their own; every animation
/// it plays is announced so its attachments play the same one.
/// </summary>
public class EntityCustomizable : Entity
{
    public delegate void EntityEventHandler(EntityCustomizable sender, object parm);

    /// <summary>
    /// Raised with the animation name whenever any customizable entity plays one; attachments
    /// filter it by their host.
    /// </summary>
    public static event EntityEventHandler EntityAnimChange;

    void Start()
    {
        // Attachments placed under the model belong to it.
        Attachment[] attachments = GetComponentsInChildren<Attachment>(true);
        for (int i = 0; i < attachments.Length; i++)
        {
            attachments[i].SetHost(this);
        }
    }

    public override void PlayAnim(string animName)
    {
        base.PlayAnim(animName);

        if (EntityAnimChange != null)
            EntityAnimChange(this, animName);
    }
}
