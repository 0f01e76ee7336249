/*
 * Draws a pooled health bar for a hero as one textured quad whose right edge moves with the hero's
 * health ratio, placed in GUI-camera space over the hero. The first instance to wake is kept as a
 * hidden template. GetHud takes a pooled bar or clones the template under the same parent, and
 * Init binds it to a hero and records max health. Each LateUpdate redraws the bar only when health
 * changed and then follows the hero's HP point. ReturnHud, or losing the hero, deactivates the bar
 * and puts it back into HudPool.
 */
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Entities.Hero;
using PrileTia.Endgods.Client;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using UnityEngine;

public class HeroHud : MonoBehaviour
{
    public UIAtlas Atlas;
    public string SpriteName;
    public Color HpColor;

    public Camera MainCam;
    public Camera GuiCam;

    private static GameObject _firstInstanceParent = null;
    private static GameObject _firstInstance;
    private static Transform _firstInstanceTransform = null;
    private static Transform _firstInstanceParentTransform = null;
    
    private ClientHero _holder;
    private Transform _refTransform;
    private UISpriteData _sprite;
    private Mesh _mesh;
    private int _prevHealth;
    private int _maxHealth;

    static Vector3 _origScale;

    private Rect _inneruv;
    private Vector3[] _verts = new Vector3[4];
    private Vector2[] _uvs = new Vector2[4];
    private int _statusAtkIndex;

    static readonly List<HeroHud> HudPool = new List<HeroHud>();

    //pooling
    public static HeroHud GetHud(ClientHero holder)
    {
        // Returns null for a null holder, before any template has woken, and for one specific
        // holder name.
        if (holder == null || _firstInstanceParent == null || _firstInstance == null || holder.name == "Combo_Fatboi(Clone)")
        {
            return null;
        }

        HeroHud hud;
        var numFree = HudPool.Count;

        if (numFree == 0)
        {
            // Clones the template when no pooled bar is free and parents the clone beside the
            // template.
            var tempObj = Instantiate(_firstInstance) as GameObject;
    
            if (tempObj == null)
            {
                return null;
            }

            tempObj.transform.parent = _firstInstanceParentTransform;

            hud = tempObj.GetComponent<HeroHud>();

            if (hud == null)
            {
                return null;
            }
        }
        else
        {
            // Reuses the most recently returned bar.
            hud = HudPool[numFree - 1];
            HudPool.RemoveAt(numFree - 1);        
        }

        hud.Init(holder);
        return hud;
    }

    /// <summary>
    /// Taking the reference by ref lets this clear the caller's variable, so the caller does not
    /// keep a bar that is back in the pool.
    /// </summary>
    public static void ReturnHud(ref HeroHud hud)
    {
        if (hud == null) return;
        hud.Deactivate();
        HudPool.Add(hud);
        hud = null;
    }

    public void UpdatePosition(Vector3 position)
    {
        // Both cameras are needed for the projection, so the bar stays where it was until Start or
        // a camera event has set them.
        if (MainCam == null || GuiCam == null) return;

        position = MainCam.WorldToViewportPoint(position);
        position = GuiCam.ViewportToWorldPoint(position);

        _refTransform.position = new Vector3(position.x, position.y, _refTransform.position.z);
    }

    void Awake()
    {
        // The first instance records its transform, parent and scale as the template and hides
        // itself. It must have a parent for this to work.
        if (_firstInstance == null)
        {
            _firstInstance = gameObject;
            _firstInstanceTransform = _firstInstance.transform;
            _firstInstanceParent = _firstInstanceTransform.parent.gameObject;

            _firstInstanceParentTransform = _firstInstanceParent.transform;

            _origScale = _firstInstanceTransform.localScale;

            gameObject.SetActive(false);
        }

        _mesh = GetComponent<MeshFilter>().mesh;
        GetComponent<MeshRenderer>().material = Atlas.spriteMaterial;
        _refTransform = transform;
        _sprite = Atlas.GetSprite(SpriteName);

        // Starts as a full bar.
        BuildMesh(1f);
    }

    private void BuildMesh(float healthValue)
    {
        Rect rect = new Rect((float)_sprite.x, (float)_sprite.y, (float)_sprite.width, (float)_sprite.height);
        _inneruv = NGUIMath.ConvertToTexCoords(rect, Atlas.texture.width, Atlas.texture.height);
        // The quad spans x from -0.5 to healthValue - 0.5 and y from 0 to -1, with the left edge
        // fixed. A value of 1 gives -0.5 to 0.5, and 0.4 gives -0.5 to -0.1.
        float left = -0.5f;
        float top = 0f;
        float right = healthValue - 0.5f;
        float bottom = -1f;
        float xMinUV = _inneruv.xMin;
        float yMinUV = _inneruv.yMin;
        float xMaxUV = _inneruv.xMax;
        float yMaxUV = _inneruv.yMax;

        /* 0-----------------3 */
        /* |                 | */
        /* 1-----------------2 */

        _verts[0] = new Vector3(right, top);
        _verts[1] = new Vector3(right, bottom);
        _verts[2] = new Vector3(left, bottom);
        _verts[3] = new Vector3(left, top);

        _uvs[0] = new Vector2(xMaxUV, yMaxUV);
        _uvs[1] = new Vector2(xMaxUV, yMinUV);
        _uvs[2] = new Vector2(xMinUV, yMinUV);
        _uvs[3] = new Vector2(xMinUV, yMaxUV);

        // Build the indices
        int numVertex = _verts.Length;
        // One quad of 4 vertices gives 6 indices, forming triangles (0,1,2) and (2,3,0).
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

        // Build the colors
        Color32[] cols = new Color32[4];
        cols[0] = HpColor;
        cols[1] = HpColor;
        cols[2] = HpColor;
        cols[3] = HpColor;

        // Build the mesh
        _mesh.Clear();
        _mesh.vertices = _verts;
        _mesh.uv = _uvs;
        _mesh.colors32 = cols;
        _mesh.triangles = indices;
    }

    void Start()
    {
        if (MainCam == null) {
            MainCam = SpectatorManager.SpectatorCam;		
		}
		
        if (GuiCam == null)
        {
            var guiCamObj = GameObject.FindGameObjectWithTag("UICamera");
            GuiCam = guiCamObj.GetComponent<Camera>();
        }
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

    /// <summary>
    /// Only vertices 0 and 1, the right edge, move. For example, 300 of 1000 health gives 0.3, so
    /// the right edge moves to x = -0.2.
    /// </summary>
    private void UpdateHud(float value)
    {
        Vector3 tmpVec;

        tmpVec = _verts[0];
        tmpVec.x = value - 0.5f;
        _verts[0] = tmpVec;

        tmpVec = _verts[1];
        tmpVec.x = value - 0.5f;
        _verts[1] = tmpVec;

        // Rebuild the mesh
        _mesh.vertices = _verts;
    }

    void LateUpdate()
    {
        //if no holder, deactivate it
        if (_holder == null || _holder.CachedTransform==null)
        {
            // A bar whose hero is gone deactivates itself and rejoins the pool without a ReturnHud
            // call.
            Deactivate();
            HudPool.Add(this);
            return;
        }

        var isDirty = false;

        // Init sets _prevHealth to 0, so the first frame redraws for any nonzero health.
        if (_prevHealth != _holder.Health)
        {
            _prevHealth = _holder.Health;
            isDirty = true;
        }

        if (isDirty)
        {
            // The float cast gives a fractional ratio. Integer division would round every value
            // below max health down to 0.
            UpdateHud(_prevHealth / (float)_maxHealth);
        }

        // The bar follows the hero's HPPoint if it has one, otherwise the hero's own position.
        Vector3 refPos = _holder.HPPoint != null ? _holder.HPPoint.position : _holder.CachedTransform.position;

        UpdatePosition(refPos);

    }

    private void Init(ClientHero holder)
    {
        _holder = holder;
        // Max health is read once at binding time, and later ratios are taken against this value.
        _maxHealth = holder.Stats.Health;
        gameObject.SetActive(true);
        enabled = true;

        // Scale is restored to the template's original scale for each reuse.
        transform.localScale = _origScale;
        _prevHealth = 0;
    }

    private void Deactivate()
    {
        gameObject.SetActive(false);
        enabled = false;
    }

    void OnDestroy()
    {
        // Destroying any bar empties the whole shared pool.
        if (HudPool.Count > 0)
        {
            HudPool.Clear();
        }
    }
}
