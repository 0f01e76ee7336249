/*
 * Creates a camera GameObject from the inspector settings at Init, and removes it on disable or
 * destroy. A static list of owner GameObjects is shared by every instance. It lets OnlyOneCam stop
 * a second camera being made for the same owner until the first is destroyed.
 */
using UnityEngine;
using System.Collections.Generic;

public class UISpawnCamera : UINode 
{
    public bool InitOnStart;
    public int ParentTransformLevel;
    public bool IsOrthographic;    
    public bool DestroyOnDisable = true;

    public bool SetCullingMaskToParentLayer = true;
    public bool OnlyOneCam = true;

    public CameraClearFlags ClearFlag = CameraClearFlags.Depth;
    public LayerMask CullingMasks;
    public float FOV = 60f;
    public float OrthoSize = 1f;
    public float CamDepth = 0f;
    public float NearClip = 1.0f;
    public float FarClip = 1000.0f;

    private Transform _camTransform = null;
    private Camera _cam = null;

    public static List<GameObject> OwnerWithCam = new List<GameObject>();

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
            DestroyCam();
        }
    }

    protected override bool _onInit(object parm)
    {
        if (Owner != null && OnlyOneCam && OwnerWithCam.Contains(Owner))
        {
            return false;
        }

        if (SetCullingMaskToParentLayer)
        {
            // The mask keeps only the parent's layer: a parent on layer 5 gives 1 << 5 = 32. This
            // needs the node to have a parent.
            CullingMasks = 1 << _transform.parent.gameObject.layer;
        }

        GameObject camObj = new GameObject();
        camObj.name = gameObject.name + "_cam";
        _camTransform = camObj.transform;

        _cam = camObj.AddComponent<Camera>();
        _cam.isOrthoGraphic = IsOrthographic;
        if (_cam.isOrthoGraphic)
        {
            _cam.orthographicSize = OrthoSize;
        }
        _cam.clearFlags = ClearFlag;
        _cam.cullingMask = CullingMasks.value;
        _cam.depth = CamDepth;
        _cam.nearClipPlane = NearClip;
        _cam.farClipPlane = FarClip;
        _cam.fieldOfView = FOV;

        // The camera is first placed at this node's origin and then reparented upward. Assigning
        // Transform.parent keeps the world pose, so the camera stays where this node is but
        // follows the ancestor.
        Transform parentTransform = transform;
        _camTransform.parent = parentTransform;
        _camTransform.localPosition = Vector3.zero;
        _camTransform.localRotation = Quaternion.identity;
        _camTransform.localScale = Vector3.one;
        if (ParentTransformLevel > 0)
        {
            for (int i=0; i < ParentTransformLevel; i++)
            {
                parentTransform = parentTransform.parent;
                // Walking past the root leaves parentTransform null, which makes the camera a root
                // object. ParentTransformLevel 2 picks the grandparent.
                if (parentTransform == null)
                {
                    break;
                }
            }
            _camTransform.parent = parentTransform;
        }

        if (Owner != null)
        {
            OwnerWithCam.Add(Owner);
        }

        return true;
    }

    protected override void _onDestroy ()
    {
        DestroyCam();
    }

    public void DestroyCam()
    {
        if (_camTransform != null)
        {
            // Removing the owner lets a later Init create a camera for it again.
            if (Owner != null && OwnerWithCam.Contains(Owner))
            {
                OwnerWithCam.Remove(Owner);
            }
            Destroy(_camTransform.gameObject);
        }
    }
}
