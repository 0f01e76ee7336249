using UnityEngine;

/// <summary>
/// Ring under a hero's feet whose colour shows the side the hero fights for.
/// </summary>
public class HeroRing : MonoBehaviour
{
    Renderer[] _renderers;

    public void setColor(Color color)
    {
        // The renderers are looked up on first use, since the hero may colour the ring before
        // this object has woken.
        if (_renderers == null)
            _renderers = GetComponentsInChildren<Renderer>(true);

        for (int i = 0; i < _renderers.Length; i++)
        {
            Material material = _renderers[i].material;
            if (material != null && material.HasProperty("_Color"))
                material.SetColor("_Color", color);
        }
    }
}
