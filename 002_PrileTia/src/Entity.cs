using UnityEngine;

/// <summary>
/// A model shown outside the battle (speakers in dialogues and the like): it plays animator
/// triggers and tints its skinned meshes.
/// </summary>
public class Entity : MonoBehaviour
{
    Transform _cacheTransform;
    Animator[] _animators;
    SkinnedMeshRenderer[] _skins;
    string _currentAnimTrigger;

    public Transform CacheTransform
    {
        get
        {
            if (_cacheTransform == null)
                _cacheTransform = transform;

            return _cacheTransform;
        }
    }

    /// <summary>
    /// Fires the trigger on every animator of the model. The previous trigger is cleared first, so
    /// one left pending cannot fire after the new one.
    /// </summary>
    public virtual void PlayAnim(string animName)
    {
        if (string.IsNullOrEmpty(animName))
            return;

        // Looked up on first use, since the model is often still inactive when it is loaded.
        if (_animators == null)
            _animators = GetComponentsInChildren<Animator>(true);

        for (int i = 0; i < _animators.Length; i++)
        {
            if (!string.IsNullOrEmpty(_currentAnimTrigger))
                _animators[i].ResetTrigger(_currentAnimTrigger);

            _animators[i].SetTrigger(animName);
        }

        _currentAnimTrigger = animName;
    }

    public void SetSkinMeshColor(Color color)
    {
        if (_skins == null)
            _skins = GetComponentsInChildren<SkinnedMeshRenderer>(true);

        for (int i = 0; i < _skins.Length; i++)
        {
            Material material = _skins[i].material;
            if (material != null && material.HasProperty("_Color"))
                material.SetColor("_Color", color);
        }
    }
}
