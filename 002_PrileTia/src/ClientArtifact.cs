/*
 * Displays a lane artifact in the mesh of its owner's faction and plays hit feedback when that
 * artifact is struck. Init must run first: it hides both meshes, picks the faction, shows the
 * matching mesh, saves its texture and subscribes to the battle manager's hit event, which
 * OnDestroy removes. Each matching hit plays the explosion, shows floating damage text and raises
 * a UI event. Unless a flash is already running, it also starts DamageFlash, which blanks and
 * restores the texture in turns.
 */
using System.Collections;
using PrileTia.Endgods;
using UserType = PrileTia.Endgods.UserType;
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

public class ClientArtifact : MonoBehaviour
{
    public MeshRenderer HellMesh;
    public MeshRenderer HeavenMesh;
    public int ArtifactHitEventID = 68;
    private int _laneIndex;
    private int _playerIndex;
    private bool _isDamageFlashing;
    private Texture _meshTexture;
    public ParticleSystem Explosion;

    private Transform _cachedTransform;
    private MeshRenderer _mesh;

    void Awake()
    {
        _cachedTransform = gameObject.GetComponent<Transform>();
    }
    // Use this for initialization
    bool _initDone = false;
    public void Init(int laneIndex, int playerIndex)
    {
        // The guard keeps a repeated call from subscribing the hit handler a second time.
        if (_initDone) return;
        _initDone = true;
        _laneIndex = laneIndex;
        _playerIndex = playerIndex;
        _mesh = null;

        if (HeavenMesh != null)
        {
            HeavenMesh.gameObject.SetActive(false);
        }
        if (HellMesh != null)
        {
            HellMesh.gameObject.SetActive(false);
        }

        // Stays HEAVEN in single player when there is no match or no player at that index.
        var selectedFaction = UserType.Faction.HEAVEN; // default
        if (ClientBattleManager.IsSinglePlayer && ClientBattleManager.Instance.CurMatch != null)
        {
            var player = ClientBattleManager.Instance.CurMatch.GetPlayer(_playerIndex);
            if (player != null)
            {
                selectedFaction = player.ChosenHeroes[0].Faction;
            }
        }
        // In multiplayer, the local player's artifact uses the selected deck and any other index
        // uses the opponent deck.
        if (!ClientBattleManager.IsSinglePlayer)
        {
            if (ClientBattleManager.Instance.MyIndex == playerIndex)
            {
                selectedFaction = GameManager.GetSelectedDeck().Faction;
            }
            else
            {
                selectedFaction = GameManager.GetOpponentDeck().Faction;
            }
        }
        switch (selectedFaction)
        {
            case UserType.Faction.HEAVEN:
                if (HeavenMesh != null)
                {
                    _mesh = HeavenMesh;
                    HeavenMesh.gameObject.SetActive(true);
                }
                break;
            case UserType.Faction.HELL:
                if (HellMesh != null)
                {
                    _mesh = HellMesh;
                    HellMesh.gameObject.SetActive(true);
                }
                break;
        }

        // If the faction's mesh field is unassigned, _mesh stays null, nothing is shown and
        // DamageFlash ends at once.
        if (_mesh != null)
        {
            _meshTexture = _mesh.material.mainTexture;
        }
        ClientBattleManager.BattleArtifactHit += ClientBattleManagerOnBattleArtifactHit;
    }

    public void OnDestroy()
    {
        ClientBattleManager.BattleArtifactHit -= ClientBattleManagerOnBattleArtifactHit;
        StopAllCoroutines();
    }

    private void ClientBattleManagerOnBattleArtifactHit(object sender, BattleArtifactHitEventArgs arg)
    {
        if (arg.LaneIndex == _laneIndex && arg.PlayerIndex == _playerIndex)
        {
            Explosion.Play();
            FloatingText.SetText(arg.Damage, _cachedTransform.position, Color.white, 1f);

            // Hits during a flash still get effects and the UI event but no second, overlapping
            // flash.
            if (!_isDamageFlashing)
            {
                StartCoroutine("DamageFlash", 0.2f);
            }
            UIRaiseEventByUID.RaiseEventByUID(ArtifactHitEventID, _playerIndex, null);
        }
    }
    const int FlashCount = 3;
    IEnumerator DamageFlash(float duration)
    {
        if (_mesh == null)
        {
            yield break;
        }
        _isDamageFlashing = true;
        var start = Time.time;
        _mesh.material.SetTexture("_MainTex", null);
        // With 0.2 seconds and 3 flashes, the texture toggles about every 0.067 seconds, starting
        // blank, until the duration has passed.
        var flashInteral = duration / FlashCount;
        var doFlash = false;
        while (Time.time - start < duration)
        {
            doFlash = !doFlash;
            _mesh.material.SetTexture("_MainTex", doFlash ? null : _meshTexture);
            yield return new WaitForSeconds(flashInteral);
        }
        // If the last toggle left the texture blank, put the saved one back.
        if (doFlash)
        {
            RestoreMeshTexture();
        }
        _isDamageFlashing = false;
        yield return null;
    }

    void RestoreMeshTexture()
    {
        if (_mesh != null)
        {
            _mesh.material.SetTexture("_MainTex", _meshTexture);
        }
    }
}
