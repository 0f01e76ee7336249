using UnityEngine;
using System.Collections;

/// <summary>
/// Mark of a damaging hit for heroes like Thor: the meshes under this object blink on and off for
/// the flash duration, then go back to how they were.
/// </summary>
public class FX_BlinkMesh : MonoBehaviour
{
    Renderer[] _renderers;
    bool[] _rendererStates;
    bool _isBlinking;

    void Awake()
    {
        _renderers = GetComponentsInChildren<Renderer>(true);
        _rendererStates = new bool[_renderers.Length];
    }

    /// <summary>
    /// Started by name from ClientHero.OnHit; a flash already running is not restarted.
    /// </summary>
    IEnumerator DamageFlash(float duration)
    {
        if (_isBlinking)
            yield break;

        _isBlinking = true;

        for (int i = 0; i < _renderers.Length; i++)
            _rendererStates[i] = _renderers[i].enabled;

        // Three toggles per flash, as for the hero's own mesh flash.
        float start = Time.time;
        float blinkInterval = duration / 3f;
        bool visible = false;
        while (Time.time - start < duration)
        {
            visible = !visible;
            for (int i = 0; i < _renderers.Length; i++)
                _renderers[i].enabled = visible;

            yield return new WaitForSeconds(blinkInterval);
        }

        for (int i = 0; i < _renderers.Length; i++)
            _renderers[i].enabled = _rendererStates[i];

        _isBlinking = false;
    }
}
