/*
 * Shows a tower in the look of its owner's faction. On spawn, and whenever its player index
 * changes, CheckFaction reads the owner's team and the faction of their first chosen hero from the
 * current match. It then swaps the meshes and effects and restores the flash components. The
 * static TowerSpawnedEvent announces each new tower, and FactionChangeEvent fires from the
 * PlayerFaction setter when an already set faction changes. Towers always use zero look-ahead, and
 * any nonzero hit makes the meshes flash.
 */
using System.Collections;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain.Enum;
using UnityEngine;
using UserType = PrileTia.Endgods.UserType.Faction;

public class ClientTower: ClientHero
{
    public GameObject NeuTralMesh;
    public GameObject HeavenMesh;
    public GameObject HellMesh;
    public UIActionFXCommands HeavenFX;
    public UIActionFXCommands HellFX;
    public float Delay;
    public MeshFlash[] MeshFlashComponents;
    public float HpBarSizeMultiplier = 2f;
    
    public delegate void ClientHeroEventHandler(ClientHero hero, object parm, int teamIndex);
    public static event ClientHeroEventHandler TowerSpawnedEvent;
    public static event ClientHeroEventHandler FactionChangeEvent;

    /// <summary>
    /// The value -1 cast to the enum means no faction yet. The setter relies on it to skip the
    /// change event on the first assignment.
    /// </summary>
    protected UserType _playerFaction = (UserType)(-1);
    protected int _teamIndex = -1;

    public UserType PlayerFaction
    {
        get { return _playerFaction; }
        set
        {
            // Example: the first assignment, from -1 to Hell, raises nothing. A later switch from
            // Hell to Heaven raises FactionChangeEvent with Heaven and the team index.
            if( _playerFaction != value && _playerFaction != (UserType) (-1) && FactionChangeEvent != null )
                FactionChangeEvent(this, value, _teamIndex);

            _playerFaction = value;
        }
    }

    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);

        CheckFaction(arg.PlayerIndex);

        if( Hud != null )
            Hud.transform.localScale = Hud.transform.localScale * this.HpBarSizeMultiplier;

        if (TowerSpawnedEvent != null)
            TowerSpawnedEvent(this, PlayerFaction, _teamIndex);
    }

    public override void PlayerIndexChanged(BattleHeroPlayerIndexChangedArgs args)
    {
        base.PlayerIndexChanged(args);

        CheckFaction(args.NewPlayerIndex);
    }

    private void CheckFaction(int playerIndex)
    {
        if (ClientBattleManager.Instance.CurMatch != null)
        {
            var player = ClientBattleManager.Instance.CurMatch.GetPlayer(playerIndex);
            if (player != null)
            {
                // The team index is set before the faction, so FactionChangeEvent carries the new
                // team.
                _teamIndex = player.TeamIndex;
                PlayerFaction = player.ChosenHeroes[0].Faction;    
            }
        }

        // If the match or player is missing, the previous faction is applied again. Neither case
        // runs while the faction is still -1, but the neutral mesh is hidden either way.
        switch (this._playerFaction)
        {
            case UserType.Heaven:
                if( HeavenMesh != null )
                {
                    // The chosen mesh appears after Delay seconds. The other mesh is hidden at
                    // once, and the effect plays immediately.
                    StartCoroutine("ShowMesh", HeavenMesh);
                    HellMesh.gameObject.SetActive(false);
                    HeavenFX.Play();
                }
                break;
            case UserType.Hell:
                if( HellMesh != null )
                {
                    StartCoroutine("ShowMesh", HellMesh);
                    HeavenMesh.gameObject.SetActive(false);
                    HellFX.Play();
                }
                break;
        }

        if( NeuTralMesh != null )
            NeuTralMesh.gameObject.SetActive(false);

        foreach(var c in MeshFlashComponents)
            c.RestoreTexture();
    }

    public IEnumerator ShowMesh(GameObject mesh)
    {
        yield return new WaitForSeconds(Delay);
        mesh.gameObject.SetActive(true);
    }

    public override void SetPosition(float dist, float lookAhead = 0.1f)
    {
        // Look-ahead is always 0 for towers, whatever the caller passes.
        base.SetPosition(dist, 0);
    }

    public override void OnHit(BattleHeroHitEventArgs args)
    {
        base.OnHit(args);
        // Hits with zero damage do not flash.
        if (args.Damage != 0)
        {
            foreach(var c in MeshFlashComponents)
                c.Flash();
        }
    }
}
