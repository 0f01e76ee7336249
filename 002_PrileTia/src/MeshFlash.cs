/*
 * Makes a mesh blink by clearing and restoring the main texture on each of its renderer's
 * materials. Start caches the materials and their original textures. Flash then runs a timed
 * coroutine that toggles them, and RestoreTexture puts the cached textures back.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class MeshFlash : MonoBehaviour
{
    public MeshRenderer MeshRenderer;
    private Material[] _materials;

    private bool _isFlashing;

    private readonly List<Texture> _meshRendererTextures = new List<Texture>();

    public float FlashDuration = 0.2f;
    private bool _doneInit;

    void Start()
    {
        _materials = MeshRenderer.materials;
        foreach (var eachMaterial in _materials)
        {
            // Textures are stored in material order, so index i here matches _materials[i] when
            // flashing and restoring.
            _meshRendererTextures.Add(eachMaterial.mainTexture);
        }
        _doneInit = true;
    }

    public void Flash()
    {
        // Calls before Start has run, or while a flash is playing, are ignored, so two coroutines
        // never fight over the textures.
        if (!_doneInit || _isFlashing || _materials == null) return;
        _isFlashing = true;
        StartCoroutine(FlashCoroutine(FlashDuration));
    }

    IEnumerator FlashCoroutine(float duration)
    {
        foreach (var material in _materials)
        {
            material.SetTexture("_MainTex", null);
        }

        var start = Time.time;
        // With the default 0.2 seconds each step waits about 0.067 seconds, so the loop usually
        // shows blank, textured, blank before the final restore.
        var flashInteral = duration / 3f;

        var doFlash = false;
        while (Time.time - start < duration)
        {
            doFlash = !doFlash;
            for (var i = 0; i < _materials.Length; i++)
            {
                _materials[i].SetTexture("_MainTex", doFlash ? null : _meshRendererTextures[i]);
            }
            yield return new WaitForSeconds(flashInteral);
        }

        RestoreTexture();
        _isFlashing = false;

        yield return null;
    }

    public void RestoreTexture()
    {
        if (!_doneInit || _materials == null) return;

        for (var i = 0; i < _materials.Length; i++)
        {
            _materials[i].SetTexture("_MainTex", _meshRendererTextures[i]);
        }
    }
}
