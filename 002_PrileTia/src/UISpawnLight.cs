/*
 * Creates a directional light GameObject from the inspector settings at Init, and destroys it on
 * disable or destroy. Each node keeps one light: a repeated Init either leaves the existing light
 * or, with DestroyExistingLight, replaces it.
 */
using UnityEngine;

public class UISpawnLight : UINode 
{
    public bool InitOnStart = false;
    public int ParentTransformLevel = 0;
    public bool DestroyOnDisable = true;
    public bool DestroyExistingLight = false;

    public bool SetCullingMaskToParentLayer = true;
    
    public LightShadows ShadowType = LightShadows.None;
    public float Intensity = 1f;
    public Color Color = Color.white;
    public float ShadowStrength = 1f;
    public float ShadowBias = .05f;
    public LayerMask CullingMasks;
        
    private Transform _lightTransform = null;
    private Light _light = null;
    
    protected override void _onStart()
    {
        if (InitOnStart)
        {
            Init(InputParameter);
        }
    }
    
    protected override void _onDisable()
    {
        if (DestroyOnDisable)
        {
            DestroyLight();
        }
    }
    
    protected override bool _onInit(object parm)
    {
        if (_lightTransform != null)
        {
            // Keeping the existing light still counts as a successful Init.
            if (! DestroyExistingLight)
            {
                return true;
            }
            DestroyLight();
        }
        
        if (SetCullingMaskToParentLayer)
        {
            // Only the parent's layer is lit, for example layer 8 gives mask 256. The node needs a
            // parent.
            CullingMasks = 1 << _transform.parent.gameObject.layer;
        }
        
        GameObject lightObj = new GameObject();
        lightObj.name = gameObject.name + "_light";
        _lightTransform = lightObj.transform;
        
        _light = lightObj.AddComponent<Light>();
        _light.type = LightType.Directional;
        _light.intensity = Intensity;
        _light.color = Color;
        _light.shadows = ShadowType;
        if (ShadowType != LightShadows.None)
        {
            _light.shadowStrength = ShadowStrength;
            _light.shadowBias = ShadowBias;
        }
        _light.cullingMask = CullingMasks.value;
        
        Transform parentTransform = transform;
        // The light is placed at this node first, then moved up ParentTransformLevel ancestors
        // with its world pose kept. Past the root it becomes a root object.
        _lightTransform.parent = parentTransform;
        _lightTransform.localPosition = Vector3.zero;
        _lightTransform.localRotation = Quaternion.identity;
        _lightTransform.localScale = Vector3.one;
        if (ParentTransformLevel > 0)
        {
            for (int i=0; i < ParentTransformLevel; i++)
            {
                parentTransform = parentTransform.parent;
                if (parentTransform == null)
                {
                    break;
                }
            }
            _lightTransform.parent = parentTransform;
        }
        
        return true;
    }

    protected override void _onDestroy ()
    {
        DestroyLight();
    }
    
    public void DestroyLight()
    {
        if (_lightTransform != null)
        {
            Destroy(_lightTransform.gameObject);
        }
        // Clearing the reference lets the next Init create a fresh light instead of returning
        // early.
        _lightTransform = null;
    }
}
