/*
 * Collects per-player statistics by listening to the events of an IMatch. The constructor listens
 * only for BattleReady. That handler builds one PlayerTrackingData per player, with zeroed spawn
 * counters for each chosen hero and combo, and then subscribes to the other events. Spawn,
 * state-change and hit events update counters indexed by player number. BattleEnd fills in the
 * damage totals from player health, logs a summary and unsubscribes every handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.HeroInfo;

public class MatchStatisticsTracker
{
    /// <summary>
    /// Counters for one player. SpawnCount and ComboSpawnCount are indexed like that player's
    /// ChosenHeroes and ChosenCombos.
    /// </summary>
    public class PlayerTrackingData
    {
        public int HeroesSpawned;
        public int HeroesLost;
        public int ComboSpawned;
        public int TotalDamageGiven; // total of the player
        public int TotalDamageTaken; // total taken from the opponent including by the heroes
        public int TotalHeroDamageGiven; // total damage given by the heroes
		public int TotalHeroDamageTaken; // total damage received by the heroes
        public List<int> SpawnCount;
        public List<int> ComboSpawnCount;
    }

    private readonly IMatch _match;
    /// <summary>
    /// Set in OnBattleReady and used as the loop bound in OnBattleEnd.
    /// </summary>
    private int _playerCount;
    private List<Player> _players = new List<Player>();
	
	/// <summary>
	/// Indexed by player number. Entries are appended in the order of the BattleReady player list,
	/// which must match the PlayerNo and PlayerIndex values the handlers use.
	/// </summary>
	private readonly List<PlayerTrackingData> _trackingData = new List<PlayerTrackingData>();
    public MatchStatisticsTracker(IMatch match)
    {
        _match = match;
        // Only BattleReady is attached here. The other handlers are attached after it has filled
        // _trackingData, so they never index an empty list.
        _match.BattleReady += OnBattleReady;
    }

    public List<PlayerTrackingData> GetData()
    {
        // Returns the live list, not a copy, so callers see later updates.
        return _trackingData;
    }

    /// <summary>
    /// Each call attaches the handlers again. A second BattleReady would therefore count every
    /// event twice.
    /// </summary>
    private void Subscribe()
    {
        _match.BattleTrapSpawned += OnBattleTrapSpawned;
        _match.BattleHeroSpawnSucceed += OnBattleHeroSpawned;
        _match.BattleHeroSpawnFailed += OnBattleHeroSpawnFailed;

        _match.BattleHeroUpdated += OnHeroUpdated;
        _match.BattleProjectileSpawned += OnBattleProjectileSpawned;
        _match.BattleProjectileUpdated += OnBattleProjectileUpdateReceived;
        _match.BattleProjectileHit += OnBattleProjectileHit;
        _match.BattleObjectRemoved += OnBattleObjectRemoved;

        _match.BattleEnded += OnBattleEnd;
        _match.BattlePaused += OnBattlePaused;
        _match.BattleUpdated += OnBattleMatchUpdateReceived;

        _match.BattleEffectApplied += OnBattleEffectApplied;
        _match.BattleEffectRemoved += OnBattleEffectRemoved;
        _match.BattleHeroStateChanged += OnBattleHeroStateChanged;

        _match.BattleStarted += OnBattleStarted;
        _match.BattleTrapUpdated += OnBattleTrapUpdated;
        _match.BattleArtifactHit += OnBattleArtifactHit;
        _match.BattleHeroHit += OnBattleHeroHit;
        _match.BattleHeroPlayerIndexChanged += OnBattleHeroPlayerIndexChanged;
    }

    private void Unsubscribe()
    {
        _match.BattleTrapSpawned -= OnBattleTrapSpawned;
        _match.BattleHeroSpawnSucceed -= OnBattleHeroSpawned;
        _match.BattleHeroSpawnFailed -= OnBattleHeroSpawnFailed;

        _match.BattleHeroUpdated -= OnHeroUpdated;
        _match.BattleProjectileSpawned -= OnBattleProjectileSpawned;
        _match.BattleProjectileUpdated -= OnBattleProjectileUpdateReceived;
        _match.BattleProjectileHit -= OnBattleProjectileHit;
        _match.BattleObjectRemoved -= OnBattleObjectRemoved;

        _match.BattleEnded -= OnBattleEnd;
        _match.BattlePaused -= OnBattlePaused;
        // BattleReady is detached here too, although Subscribe does not attach it, because the
        // constructor did.
        _match.BattleReady -= OnBattleReady;
        _match.BattleUpdated -= OnBattleMatchUpdateReceived;

        _match.BattleEffectApplied -= OnBattleEffectApplied;
        _match.BattleEffectRemoved -= OnBattleEffectRemoved;
        _match.BattleHeroStateChanged -= OnBattleHeroStateChanged;

        _match.BattleStarted -= OnBattleStarted;
        _match.BattleTrapUpdated -= OnBattleTrapUpdated;
        _match.BattleArtifactHit -= OnBattleArtifactHit;
        _match.BattleHeroHit -= OnBattleHeroHit;
        _match.BattleHeroPlayerIndexChanged -= OnBattleHeroPlayerIndexChanged;
    }

    private void OnBattleHeroPlayerIndexChanged(object sender, BattleHeroPlayerIndexChangedArgs e)
    {
    }

    private void OnBattleHeroHit(object sender, BattleHeroHitEventArgs e)
    {
        // Both the hit hero and the attacker are looked up among the client's active heroes. A hit
        // on a hero not found there is not counted.
        var hero = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == e.UniqueId);
        if (hero != null)
        {
            // Math.Abs counts damage by its size, whatever its sign.
            _trackingData[hero.PlayerNo].TotalHeroDamageTaken += Math.Abs(e.Damage);
            var attacker = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == e.AttackerUniqueId);
            // Damage from an attacker on the same side, or from one not found, counts as taken but
            // not as given. Example: a hit of -12 from an enemy adds 12 to the target owner's
            // taken total and 12 to the attacker owner's given total.
            if (attacker != null && attacker.PlayerNo != hero.PlayerNo)
            {
                _trackingData[attacker.PlayerNo].TotalHeroDamageGiven += Math.Abs(e.Damage);
            }
        }
    }

    private void OnBattleArtifactHit(object sender, BattleArtifactHitEventArgs e)
    {
    }

    private void OnBattleTrapUpdated(object sender, BattleTrapUpdateEventArgs e)
    {
    }

    private void OnBattleStarted(object sender, BattleStartedEventArgs e)
    {
    }

    private void OnBattleHeroStateChanged(object sender, BattleHeroStateChangeEventArgs e)
    {
        var hero = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == e.UniqueId);
        if (hero != null)
        {
            // Only Dying changes a counter, adding one lost hero to the owner. A state outside the
            // listed values throws.
            switch (e.CurrentState)
            {
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Ready:
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Moving:
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Charging:
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Dying:
                    _trackingData[hero.PlayerNo].HeroesLost++;
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Casting:
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Dispelled:
                    break;
                case PrileTia.Endgods.Domain.Enum.HeroStatus.Removed:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    private void OnBattleEffectRemoved(object sender, BattleEffectRemovedEventArgs e)
    {
    }

    private void OnBattleEffectApplied(object sender, BattleEffectAppliedEventArgs e)
    {
    }

    private void OnBattleMatchUpdateReceived(object sender, BattleMatchUpdateEventArgs e)
    {
    }

    private void OnBattleReady(object sender, BattleReadyEventArgs e)
    {
        // Kept so OnBattleHeroSpawned can map hero and combo IDs to counter indices.
        _players = e.Players;
        _playerCount = e.Players.Count;
        foreach (var player in e.Players)
        {
            var data = new PlayerTrackingData
            {
                SpawnCount = new List<int>(player.ChosenHeroes.Count),
                ComboSpawnCount = new List<int>(player.ChosenCombos.Count),
            };

            // A list created with a capacity still has no elements, so zeros are added to make
            // every index usable.
            for (int i = 0; i < player.ChosenHeroes.Count; i++)
            {
                data.SpawnCount.Add(0);
            }

            for (int i = 0; i < player.ChosenCombos.Count; i++)
            {
                data.ComboSpawnCount.Add(0);
            }
            _trackingData.Add(data);
        }
        Subscribe();
    }

    private void OnBattlePaused(object sender, BattlePausedEventArgs e)
    {
    }

    private void OnBattleEnd(object sender, BattleEndedEventArgs e)
    {
        // Example: with two players, player 0's given damage is the health player 1 has lost.
        for (var i = 0; i < _playerCount; i++)
        {
            var player = _match.GetPlayer(i);
            // The opponent is found as 1 - i, which pairs player 0 with player 1 and the reverse.
            var opponent = _match.GetPlayer(1 - i);
            if (player != null)
            {
                // Damage totals come from health lost by the end of the match, replacing any
                // earlier value.
                _trackingData[i].TotalDamageTaken = player.InitialHealth - player.CurrentHealth;
            }

            if (opponent != null)
            {
                _trackingData[i].TotalDamageGiven = opponent.InitialHealth - opponent.CurrentHealth;
            }

            var data = _trackingData[i];
            // The log prints the taken totals only. TotalDamageGiven and TotalHeroDamageGiven are
            // not shown.
            UnityEngine.Debug.LogWarning(string.Format("player {0}: spawned {1}, lost {2}, combo: {3}, total dmg {4}, total hero dmg {5}", 
            i, data.HeroesSpawned, data.HeroesLost, data.ComboSpawned, data.TotalDamageTaken,
            data.TotalHeroDamageTaken));
        }
        // This also drops BattleReady, so the tracker stops collecting after one match.
        Unsubscribe();
    }

    private void OnBattleObjectRemoved(object sender, BattleObjectRemovedEventArgs e)
    {
    }

    private void OnBattleProjectileHit(object sender, BattleProjectileHitEventArgs e)
    {
    }

    private void OnBattleProjectileUpdateReceived(object sender, BattleProjectileUpdateEventArgs e)
    {
    }

    private void OnBattleProjectileSpawned(object sender, BattleProjectileSpawnedEventArgs e)
    {
    }

    private void OnHeroUpdated(object sender, BattleHeroUpdateEventArgs e)
    {
    }

    private void OnBattleHeroSpawnFailed(object sender, BattleHeroSpawnFailedEventArgs e)
    {
    }

    private void OnBattleHeroSpawned(object sender, BattleHeroSpawnSucceedEventArgs e)
    {
        // Only spawns made by a player are counted, and every other spawn is ignored.
        if (e.SpawnedByPlayer)
        {
            if (e.IsCombo)
            {
                _trackingData[e.PlayerIndex].ComboSpawned++;
                // FindIndex returns -1 when the combo is not among the player's chosen combos, and
                // indexing with -1 then throws.
                var comboIndex =
                    _players[e.PlayerIndex].ChosenCombos.FindIndex(c => c.ComboId == e.ComboId);
                _trackingData[e.PlayerIndex].ComboSpawnCount[comboIndex]++;
            }
            else
            {
                _trackingData[e.PlayerIndex].HeroesSpawned++;
                // The counter used belongs to the first chosen hero with this HeroId.
                var heroIndex =
                    _players[e.PlayerIndex].ChosenHeroes.FindIndex(
                        h => h.HeroId == e.HeroId);
                _trackingData[e.PlayerIndex].SpawnCount[heroIndex]++;
            }
        }
    }

    private void OnBattleTrapSpawned(object sender, BattleTrapSpawnedEventArgs e)
    {
    }



}
