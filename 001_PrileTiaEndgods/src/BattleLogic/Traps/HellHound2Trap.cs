/*
 * Spawns an area that, once its delay has passed, hits each qualifying hero as it enters and
 * strips that skill's effects again when the hero leaves or the area expires. Init sets the owner,
 * skill stats, lane, path and spawn position, and it must run before Simulate, which reads them.
 * Each active Simulate tick advances the timer and runs the entry pass and then the exit pass.
 * Both passes share _ignoreList, which holds the heroes currently affected. WantsRemove is raised
 * once Delay plus Duration has elapsed.
 */
using Newtonsoft.Json;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using PrileTia.Endgods.Log;
using PrileTia.Endgods.Util;
using System.Collections.Generic;
using System.Linq;

namespace PrileTia.Endgods.BattleLogic.Traps
{
    public class HellHound2Trap : ITrap
    {
        protected readonly ILogger Logger = LoggerManager.GetCurrentLogger();

        /// <summary>
        /// Heroes that were hit and are still inside. Being in the list blocks repeat hits until
        /// the hero leaves; after that, re-entering hits it again.
        /// </summary>
        private List<IHero> _ignoreList = new List<IHero>();

        private float _timePassed;
        private float _timeSinceLastDetect;

        private IHero _owner;
        private byte _attackIndex;
        private HeroSkillStats _skillStats;
        private float _rangeSquared;

        private PathInfo _path;

        public TrapInfo Info { get; private set; }
        public int TeamIndex { get; set; }
        public uint UniqueId { get; private set; }
        public int PlayerIndex { get; set; }
        public bool WantsRemove { get; private set; }

        public int LaneIndex { get; set; }
        public float LanePosition { get; set; }
        public Vector3D WorldPosition { get; set; }
        public bool IsDirty { get; set; }

        public HellHound2Trap(TrapInfo info)
        {
            Info = info;
        }

        public void Init(uint uniqueId, IHero owner, byte attackIndex, int laneIndex)
        {
            UniqueId = uniqueId;
            _owner = owner;
            _attackIndex = attackIndex;
            // attackIndex indexes the owner's skill list, so it must be a valid index there.
            _skillStats = _owner.Stats.Skills[attackIndex];
            _rangeSquared = _skillStats.Range * _skillStats.Range;

            PlayerIndex = owner.PlayerIndex;

            // -1 selects the owner's own lane and current path. Any other value looks up this
            // player's path for that lane, and First throws if no such path exists.
            if (laneIndex == -1)
            {
                LaneIndex = _owner.LaneIndex;
                _path = _owner.CurrentPath;
            }
            else
            {
                LaneIndex = laneIndex;
                _path = _owner.Match.Map.Paths.First(p => p.PlayerIndex == PlayerIndex && p.LaneIndex == laneIndex);
            }

            // Hard coded for Hell Hound
            if (Info.UseWorldOffset)
            {
                // The authored offset is turned in the XZ plane by the angle from +Z to the
                // owner's direction, so it follows the owner's facing rather than the world axes.
                float angle = Utilities.AngleBetween(new Vector3D(0, 0, 1), _owner.Direction);
                Vector3D offset = Utilities.RotateVectorXZ(Info.WorldOffset, angle);
                WorldPosition = _owner.WorldPosition + offset;
            }
            else
            {
                // Places the trap on the path at the owner's lane percentage, shifted by
                // SpawnOffsetFromOwner.
                WorldPosition = _path.GetPositionByPercentage(_owner.LanePosition + Info.SpawnOffsetFromOwner);
            }
            IsDirty = true;
            // Clearing the list makes a reused instance start with no affected heroes.
            _ignoreList.Clear();
        }

        public void Simulate(float deltaTime)
        {
            _timePassed += deltaTime;
            // Until Delay elapses the trap is inert: it detects nothing and cannot expire.
            if (_timePassed < Info.Delay)
            {
                return;
            }
            
            // wait for .. seconds
            if (_timePassed > Info.Duration + Info.Delay)
            {
                for (int i = 0; i < _ignoreList.Count; i++)
                {
                    IHero hero = _ignoreList[i];
                    for (int j = 0; j < _skillStats.Effects.Count; j++)
                    {
                        hero.RemoveSkillEffects(_skillStats.Effects[j].Type);
                    }
                    // Removing at i and stepping i back keeps the element that shifted into slot i
                    // from being skipped.
                    _ignoreList.RemoveAt(i);
                    i--;
                }
                
                WantsRemove = true;
            }
            else
            {
                // Entry runs first. A hero just hit is within range, so the exit pass keeps it on
                // this tick.
                DetectHeroInsideTrap();
                DetectHeroOutSideTrap();
            }
        }

        private void DetectHeroInsideTrap()
        {
            // Self is matched by reference, Ally by PlayerIndex and Team by TeamIndex. Ally and
            // Team both exclude the owner by UniqueId.
            BattleTargetFilter targetType = _skillStats.TargetType;
            BattleAttackType invisibilityType = _skillStats.Type;

            for (int i = 0; i < _owner.Match.ActiveHeroes.Count; i++)
            {
                IHero currentHero = _owner.Match.ActiveHeroes[i];

                // Target filter
                bool isMatchTarget = 
                    targetType == BattleTargetFilter.None ||
                    (
                        (currentHero == _owner && targetType == BattleTargetFilter.Self) ||
                        (currentHero != _owner && targetType == BattleTargetFilter.AllExceptSelf) ||
                        (currentHero.PlayerIndex == _owner.PlayerIndex && currentHero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Ally) ||
                        (currentHero.TeamIndex == _owner.TeamIndex && currentHero.UniqueId != _owner.UniqueId && targetType == BattleTargetFilter.Team) ||
                        (currentHero.TeamIndex != _owner.TeamIndex && targetType == BattleTargetFilter.Enemy)
                    );

                // With LaneFilterType None every hero passes. Same passes only heroes on this
                // trap's lane, and Different passes only heroes on another lane. Any other
                // non-None value rejects everyone. A hero whose LaneIndex equals the map's
                // LaneCount passes regardless of the filter.
                bool isMatchLane = !(_skillStats.LaneFilterType != BattleTargetLaneFilter.None
                    && (currentHero.LaneIndex != LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Same)
                    && (currentHero.LaneIndex == LaneIndex || _skillStats.LaneFilterType != BattleTargetLaneFilter.Different)) || currentHero.LaneIndex == _owner.Match.Map.LaneCount;

                // Invisibility filter
                bool isMatchInvisibility = currentHero.CurrentInvisibility == BattleAttackType.None // no invisibility at all
                    || (currentHero.CurrentInvisibility != BattleAttackType.None
                    && !((currentHero.CurrentInvisibility & invisibilityType) == invisibilityType)); // hero has an invisibility

                // Inside means squared distance is at most the trap radius squared plus the hero
                // radius squared. The 1e-05 tolerance absorbs float rounding.
                bool isInRange = (currentHero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius - currentHero.Stats.CollisionRadius * currentHero.Stats.CollisionRadius <= 1e-05f;
                
                // Has whimsy
                bool hasWhimsy = (currentHero.AppliedSkillEffectTypes & BattleSkillEffectType.Whimsy) == BattleSkillEffectType.Whimsy;

                // A hero carrying the Whimsy effect flag is never newly hit. One already in the
                // list stays there until it leaves.
                if (isInRange && isMatchTarget && isMatchLane && isMatchInvisibility && !_ignoreList.Contains(currentHero) && !hasWhimsy)
                {
                    // PreHit then OnHit applies this skill's hit to the hero. Adding the hero to
                    // the list afterwards prevents hits on later ticks while it stays inside.
                    currentHero.PreHit(_owner, _attackIndex, _skillStats, 0);
                    currentHero.OnHit(_owner, _attackIndex, _skillStats);
                    _ignoreList.Add(currentHero);
                }
            }
        }
        
        public void DetectHeroOutSideTrap()
        {
            if (_ignoreList.Count <= 0) 
                return;
            for (int i = 0; i < _ignoreList.Count; i++)
            {
                IHero hero = _ignoreList[i];
                bool isInRange = (hero.WorldPosition - WorldPosition).LengthSquare - Info.CollisionRadius * Info.CollisionRadius - hero.Stats.CollisionRadius * hero.Stats.CollisionRadius <= 1e-05f;

                // A hero that has left the area loses each effect type listed for this skill and
                // is dropped from the list, so stepping back in triggers a new hit.
                if (!isInRange)
                {
                    for (int j = 0; j < _skillStats.Effects.Count; j++)
                    {
                        hero.RemoveSkillEffects(_skillStats.Effects[j].Type);
                    }
                    _ignoreList.RemoveAt(i);
                    i--;
                }
            }
        }

        public void Remove()
        {
            // Drops the owner reference. Detection dereferences _owner, so Simulate must not run
            // an active tick after this.
            _owner = null;
        }
    }
}
