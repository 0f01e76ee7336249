/*
 * Links itself to an artifact hero and reports the first qualifying hit on that artifact to the
 * owner when the owner is a Zeus or Hades. Init hands the trap to the owner's PlaceTrap. Register
 * binds it to an artifact, adopts that artifact's lane and subscribes to its OnHitEvent. Simulate
 * does nothing, so the trap ends only through that event: it forwards the lane to HandleLaneHit,
 * unsubscribes and flags removal. Remove may then spawn a follow-up object in the same lane.
 */
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public class ZeusTrap : ITrap
    {
        public TrapInfo Info { get; private set; }

        public uint UniqueId { get; private set; }
        public int TeamIndex { get; set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        private int _hitCount;

        private IHero _owner;
        private HeroSkillStats _skillStats;
        private byte _attackIndex;
        private IHero _artifact;

        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        private readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        public ZeusTrap(TrapInfo info)
        {
            Info = info;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _skillStats = owner.Stats.Skills[attackIndex];
            _attackIndex = attackIndex;
            // Register replaces this with the artifact's own lane.
            LaneIndex = laneIndex;
            Logger.DebugFormat("Zeus trap init lane {0}", laneIndex);
            if (_owner is Zeus)
            {
                Zeus zeus=(Zeus) _owner;
                zeus.PlaceTrap(this, laneIndex);
            }

            if (_owner is Hades)
            {
                Hades hades = (Hades)_owner;
                hades.PlaceTrap(this, laneIndex);
            }
        }

        /// <summary>
        /// Intentionally idle: the trap has no timer, and removal comes only from the artifact hit
        /// handler.
        /// </summary>
        public void Simulate(float deltaTime)
        {
           
        }

        public void Remove()
        {
            // A SpawnId of 0 means nothing spawns on removal.
            if (Info.SpawnId != 0)
            {
                _owner.Match.SpawnById(_owner, _attackIndex, Info.SpawnType, Info.SpawnId, LaneIndex);
            }
        }

        public void Register(IHero activeHero)
        {
            _artifact = activeHero;
            // From here on the trap's lane is the artifact's, and both HandleLaneHit and the spawn
            // in Remove use it.
            LaneIndex = activeHero.LaneIndex;
            activeHero.OnHitEvent += OnArtifactHitEvent;
        }

        private void OnArtifactHitEvent(IHero hero, IHero attacker, int i, HeroSkillStats stats)
        {
            bool handled = false;
            
            // The two owners react to opposite sides: Zeus to hits from other players, Hades to
            // hits from its own player. Any other hit leaves the trap in place and still
            // subscribed.
            if (attacker.PlayerIndex != _owner.PlayerIndex && _owner is Zeus)
            {
                ((Zeus) _owner).HandleLaneHit(LaneIndex);
                handled = true;
            }
           
            if (attacker.PlayerIndex == _owner.PlayerIndex && _owner is Hades)
            {
                ((Hades) _owner).HandleLaneHit(LaneIndex);
                handled = true;
            }

            if (handled)
            {
                WantsRemove = true;
                // Unsubscribing makes the trap report at most one hit, even if the artifact keeps
                // being struck.
                _artifact.OnHitEvent -= OnArtifactHitEvent;
            }
        }
    }
}
