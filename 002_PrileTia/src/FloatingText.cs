/*
 * Shows pooled floating numbers or messages that rise and grow over a world point, drawn as a text
 * mesh placed in GUI-camera space. The first instance to wake becomes a hidden template shared by
 * every instance. SetText takes the last pooled instance or clones the template. If the point is
 * off screen, it sends the instance straight back to the pool. Otherwise StartAnimation builds the
 * mesh with NGUIText and starts the scale and position tweens. Position tween updates map
 * SpawnPoint from the main camera to the GUI camera. When that tween completes, or LateUpdate
 * finds the point off screen, OnEndFade pools the instance and deactivates it.
 */
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;
using UnityEngine;

public class FloatingText : MonoBehaviour
{
    [SerializeField]
    private UIFont Font;
    public Material Mat;
    public float TweenDuration = 1.2f;
    public AnimationCurve PositionTweenCurve;
    public float FloatHeight = 0.3f;
    public AnimationCurve ScaleTweenCurve;
    public float ScaleAmount = 2;
    public Color Color;
    public float Alpha;
    public float RandomOffsetFactor = 3.5f;
    public Color OutlineColor = Color.black;
    public bool ShowOutline = true;
    public Vector2 EffectDistance = Vector2.one;
    public Camera MainCam;
    public Camera GuiCam;
    [HideInInspector]
    public float CurFloatHeight;
    [HideInInspector]
    public Vector3 SpawnPoint;
    
    /// <summary>
    /// Static template data is set by the first Awake and used by RetrieveObject to clone new
    /// texts, so a template must have woken before the first SetText.
    /// </summary>
    static GameObject _firstInstance = null;
    static Transform _firstInstanceParentTransform = null;
    static Vector3 _origScale;
    //Text
    string _prevText;
    Color _prevCol;
    int _prevValue;
    private readonly BetterList<Vector3> _verts = new BetterList<Vector3>();
    private readonly BetterList<Vector2> _uvs = new BetterList<Vector2>();
    private readonly BetterList<Color32> _cols = new BetterList<Color32>();

    /* Tweens */
    Tweener _positionTween;
    TweenParms _posParms;
    Transform _cachedTransform;
    Tweener _scaleTween;
    TweenParms _alphaParms;
    Mesh _mesh;
    Renderer _meshRenderer;
    Vector3 _prevTargetScale;

    //Pool
    static readonly List<FloatingText> TextPool = new List<FloatingText>();

    public static void SetText(int value, Vector3 position, Color textColor, float scaleMultiplier = 1)
    {
        var text = RetrieveObject();

        // A null here means the pooled entry had already been destroyed, and the text is dropped.
        if(text==null)
            return;

        if (text.IsInCameraView(position) == false)
        {
            text.OnEndFade();
        }
        else
        {
            text.StartAnimation(value, position, textColor, scaleMultiplier);            
        }
    }

    public static void SetText(string textMsg, Vector3 position, Color textColor, float scaleMultiplier = 1)
    {  
        if (string.IsNullOrEmpty(textMsg))
            return;
        
        var text = RetrieveObject();

        if (text == null)
            return;

        if (text.IsInCameraView(position) == false)
        {
            text.OnEndFade();
        }
        else
        {
            text.StartAnimation(textMsg, position, textColor, scaleMultiplier);            
        }
    }


    /// <summary>
    /// Pops the most recently pooled text, or clones the template under the template's parent when
    /// the pool is empty. The scale is reset to the template's original value because the scale
    /// tween leaves it enlarged, and StartAnimation derives its target scale from it.
    /// </summary>
    static FloatingText RetrieveObject()
    {
        FloatingText text;
        int numIndex = TextPool.Count;

        if (numIndex == 0)
        {
            var go = Instantiate(_firstInstance) as GameObject;
            go.SetActive(true);
            text = go.GetComponent<FloatingText>();

            Transform tm = text.gameObject.transform;
            tm.parent = _firstInstanceParentTransform;
            tm.localScale = _origScale;
        }
        else
        {
            text = TextPool[numIndex-1];
            TextPool.RemoveAt(numIndex-1);

            if (text == null)
                return null;

            text.transform.localScale = _origScale;
        }

        return text;
    }

    public bool IsInCameraView(Vector3 point)
    {
        if (MainCam == null)
            MainCam = SpectatorManager.SpectatorCam;

        Vector3 screenPoint = MainCam.WorldToViewportPoint(point);
        // On screen means strictly inside the 0 to 1 viewport range on both axes and in front of
        // the camera (z > 0).
        bool onScreen = screenPoint.x > 0 && screenPoint.x < 1 && screenPoint.y > 0 && screenPoint.y < 1 && screenPoint.z > 0;
        
        return onScreen;
    }

    void StartAnimation(int value, Vector3 position, Color textColor, float scaleMultiplier)
    {
        // Caches the last number so repeated values reuse _prevText and skip the mesh rebuild.
        // Positive values get a plus sign: 5 becomes "+5", -3 becomes "-3", 0 becomes "0".
        if (value != _prevValue)
        {
            if (value > 0)
            {
                StartAnimation("+"+value, position, textColor, scaleMultiplier);
            }
            else
            {
                StartAnimation(value.ToString(), position, textColor, scaleMultiplier);
            }
            
            // This is assigned after the string overload returns, which overwrote _prevValue with
            // int.MaxValue.
            _prevValue = value;
        }
        else
        {
            StartAnimation(_prevText, position, textColor, scaleMultiplier);
        }
    }

    private void ApplyShadowNoAdd(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols, int start, int end, int offset, float x, float y, Color c)
    {
        Color32 uc = Font.premultipliedAlphaShader ? NGUITools.ApplyPMA(c) : c;

        for (int i = start; i < end; ++i)
        {
            Vector3 scale = verts.buffer[offset + i - start];
            scale.x += x;
            scale.y += y;
            verts.buffer[i] = scale;
            cols.buffer[i] = uc;
            uvs.buffer[i] = uvs.buffer[offset + i - start];
        }
    }

    void StartAnimation(string textMsg, Vector3 position, Color textColor, float scaleMultiplier)
    {
        if (_cachedTransform == null)
            _cachedTransform = transform;

        // Invalidates the number cache, so after a plain text message the next number builds its
        // own string again.
        _prevValue = int.MaxValue;

        // The mesh is rebuilt only when the text differs from the last one. A same-text call with
        // a new color only rewrites vertex colors.
        if (textMsg != _prevText)
        {
            _prevText = textMsg;
            _prevCol = textColor;

            /* make text mesh */
            _verts.Clear();
            _cols.Clear();
            _uvs.Clear();

            NGUIText.bitmapFont = Font;
            NGUIText.fontSize = Font.defaultSize;
            // A very large rect keeps the text on one line. The x shift below subtracts half of
            // this width, so the centred glyphs sit around the local origin.
            NGUIText.rectWidth = 10000;
            NGUIText.rectHeight = 10000;
            NGUIText.regionWidth = NGUIText.rectWidth;
            NGUIText.regionHeight = NGUIText.rectHeight;
            NGUIText.tint = textColor;
            NGUIText.alignment = NGUIText.Alignment.Center;
            NGUIText.Update();
            NGUIText.Print(textMsg, _verts, _uvs, _cols);

            for (int i = 0; i < _verts.size; ++i)
            {
                Vector3 scale = _verts[i];
                scale.x = scale.x - 5000f;
                _verts[i] = scale;
            }

            int numVertex = _verts.size;
            // Each glyph is a quad of 4 vertices drawn as 2 triangles, which needs 6 indices. For
            // example, 8 vertices (two glyphs) give (8 >> 1) * 3 = 12 indices: (0,1,2), (2,3,0),
            // (4,5,6), (6,7,4).
            int numIndice = (numVertex >> 1) * 3;
            int[] indices = new int[numIndice];
            int indiceIndex = 0;

            for (int i = 0; i < numVertex; i += 4)
            {
                indices[indiceIndex++] = i;
                indices[indiceIndex++] = i + 1;
                indices[indiceIndex++] = i + 2;
                indices[indiceIndex++] = i + 2;
                indices[indiceIndex++] = i + 3;
                indices[indiceIndex++] = i;
            }

            /// build mesh
            _mesh.Clear(true);
            _mesh.vertices = _verts.ToArray();
            _mesh.uv = _uvs.ToArray();
            _mesh.colors32 = _cols.ToArray();
            _mesh.triangles = indices;

        }
        //Just the text color can be changed
        else if (_prevCol != textColor)
        {
            Color = textColor;

            // _prevCol advances only when there are colors and a mesh to write. Otherwise the next
            // call tries the recolor again.
            if (_cols.size > 0 && _mesh != null)
            {
                for (int i = 0; i < _cols.size; ++i)
                {
                    _cols[i] = textColor;
                }

                _prevCol = textColor;
                _mesh.colors32 = _cols.ToArray();
            }
        }

        // The target scale is the pool-reset scale times ScaleAmount times the multiplier, with z
        // pinned to 1. For example, a scale of 1 with ScaleAmount 2 and a multiplier of 1.5 gives
        // (3, 3, 1).
        var targetScale = _cachedTransform.localScale * ScaleAmount * scaleMultiplier;
        targetScale.z = 1;

        // A new scale tween from 0.1 is made only when the target scale changes. Otherwise the
        // existing tween is restarted below.
        if (_prevTargetScale != targetScale)
        {
            if(_scaleTween!=null)
            _scaleTween.Kill();

            _cachedTransform.localScale = new Vector3(0.1f, 0.1f, 1);

            _scaleTween = HOTween.To(transform,
                    TweenDuration,
                    new TweenParms()
                    .Prop("localScale", targetScale)
                    .Ease(ScaleTweenCurve)
                    .AutoKill(false)
                    .Pause());

            _prevTargetScale = targetScale;
        }

        if (_scaleTween != null && _scaleTween.target != null)
        {
            _scaleTween.Restart();
        }
        else
        {
            _scaleTween = HOTween.To(transform,
                    TweenDuration,
                    new TweenParms()
                    .Prop("localScale", targetScale)
                    .Ease(ScaleTweenCurve)
                    .AutoKill(false));
        }

        // Each text is offset randomly within a sphere of radius RandomOffsetFactor, so repeated
        // hits on one point do not overlap exactly.
        SpawnPoint = position + Random.insideUnitSphere * RandomOffsetFactor;
        UpdatePosition(SpawnPoint);

        // Restart the tween
        if (_positionTween != null && _positionTween.target!=null)
        {
            _positionTween.Restart();
        }
        // Create the tween
        else
        {
            // The tween animates this component's SpawnPoint, raising its y by FloatHeight
            // relative to the start. Each update remaps it to the screen, and completion returns
            // the text to the pool.
            _positionTween = HOTween.To(this,
                TweenDuration, 
                new TweenParms()
                .Prop("SpawnPoint", new PlugVector3Y(FloatHeight, true))
                .Ease(PositionTweenCurve)
                .AutoKill(false)
                .OnUpdate(OnPositionTweenUpdate)
                .OnComplete(OnEndFade));
        }
        
        gameObject.SetActive(true);
    }

	// Aquire references
	void Awake()
	{
        // Cache components
        if (GuiCam == null)
        {
            // Without an assigned GuiCam, this relies on an object tagged "UICamera" that has a
            // Camera component.
            var guiCamObj = GameObject.FindGameObjectWithTag("UICamera");
            GuiCam = guiCamObj.GetComponent<Camera>();
        }

        _cachedTransform = transform;

        // The first instance to wake records its parent and scale for cloning, and is deactivated
        // at the end of Awake so it never shows itself.
        if (_firstInstance == null)
        {
            _firstInstance = this.gameObject;
            _firstInstanceParentTransform = _firstInstance.transform.parent;
            _origScale = _firstInstance.transform.localScale;
        }
         
        _mesh = GetComponentInChildren<MeshFilter>().mesh;
        _mesh.MarkDynamic();
        _meshRenderer = GetComponentInChildren<MeshRenderer>().renderer;
        _meshRenderer.sharedMaterial = Mat;

		/*
         * Tween configs
         */
        _posParms = new TweenParms()
            .Prop("SpawnPoint", new PlugVector3Y(FloatHeight, true))
                .Ease(PositionTweenCurve)
                .AutoKill(false)
                .Pause()
                .OnUpdate(OnPositionTweenUpdate)
                .OnComplete(OnEndFade);

        // The position tween is created paused here, so the first StartAnimation restarts it
        // instead of creating a new one.
        _positionTween = HOTween.To(this, TweenDuration, _posParms);

        _scaleTween = null;

        if (gameObject == _firstInstance)
            gameObject.SetActive(false);

    }

    void OnEnable()
    {
        // Handle Events
        SpectatorManager.ChangeCamEvent += _onChangeGameCam;
    }

    void OnDisable()
    {
        SpectatorManager.ChangeCamEvent -= _onChangeGameCam;
    }

    void _onChangeGameCam(object parm)
    {
        MainCam = SpectatorManager.SpectatorCam;
    }

    void OnEndFade()
    {
        // Adding to the pool before deactivating makes the instance available to the next
        // RetrieveObject.
        TextPool.Add(this);

        if(gameObject.activeInHierarchy)
            gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        // Removes the destroyed instance from the shared pool and kills its tweens, which were
        // created with AutoKill off and so persist after they finish.
        TextPool.Remove(this);
        if (_positionTween != null)
            _positionTween.Kill();
        if (_scaleTween != null)
            _scaleTween.Kill();
    }
      
    void LateUpdate()
    {
        // Rewinds both tweens before pooling, so a text that left the view stops moving and
        // resizing before reuse.
        if (IsInCameraView(SpawnPoint) == false)
        {
            if(_positionTween !=null)
                _positionTween.Rewind();
            if(_scaleTween!=null)
                _scaleTween.Rewind();

            OnEndFade();
        }
    }

    public void UpdatePosition(Vector3 sourcePos)
    {
        // Projects the world point to viewport coordinates with MainCam, then back to world space
        // with GuiCam. Only x and y are applied, and the text keeps its own depth.
        Vector3 targetPos = MainCam.WorldToViewportPoint(sourcePos);
        targetPos = GuiCam.ViewportToWorldPoint(targetPos);
        _cachedTransform.position = new Vector3(targetPos.x, targetPos.y, _cachedTransform.position.z);
    }

    public void OnPositionTweenUpdate()
    {
        UpdatePosition(SpawnPoint);
    }

    public void OnColorTweenUpdate()
    {
        Color32 col = Color;

        // Writes the current Color field into every cached vertex color and pushes them to the
        // mesh.
        for (int i = 0; i < _cols.size; ++i)
        {
            _cols[i] = col;
        }

        _mesh.colors32 = _cols.ToArray();
    }
}
