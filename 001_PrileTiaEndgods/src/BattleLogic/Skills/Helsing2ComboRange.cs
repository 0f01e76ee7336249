/*
 * Runs a combo skill on two clocks that share one Simulate call. The main clock, CycleLength long,
 * strikes the farthest qualifying hero at each fraction in Hits. At the end of each cycle it
 * either restarts through Enter, while uses remain and a target is found, or hands the owner to
 * its next state. The second clock, ProjectileCycleLenght from the parsed Extra, refreshes a
 * separate projectile target list and at each of its own hit fractions queues a burst of
 * ProjectileAmount spawns. WantsExecute runs both searches, and the main search also turns the
 * owner toward the hero it picks.
 */
using System;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic.Heroes;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using Newtonsoft.Json;

namespace PrileTia.Endgods.BattleLogic.Skills {
/// <summary>
/// Typed form of the skill's Extra data: the projectile clock length, its hit fractions of that
/// length, the circle range for projectile targets and the number of projectiles per hit.
/// </summary>
public class Helsing2ComboRangeInfo {
    public float ProjectileCycleLenght;
    public List<float> Hits;
    public float Range;
    public int ProjectileAmount;
}
    public class Helsing2ComboRange : ISkill {

        private byte _index;
        private HeroSkillStats _stats;
        private IHero _owner;
        private float _rangeSquared;
        private float _longestRangeSq;
        private List<IHero> _targets = new List<IHero>();
        private List<IHero> _ignoreList = new List<IHero>();


        /// <summary>
        /// Main-cycle state: elapsed time, the chosen hero, the next entry of the stats Hits list,
        /// and uses counted against the cap.
        /// </summary>
        private float _currentCycleTime;
        private IHero _curTarget;
        private int _nextHitIndex;
        private int _useCount;
        private int _maxUses;


        public Helsing2ComboRangeInfo _extra;
        /// <summary>
        /// Projectile state: the next entry of Extra Hits, the projectile clock, time since the
        /// last spawn in a burst, and spawns still owed in the burst.
        /// </summary>
        private int _nextProjectileHitIndex;
        private float _extraCycleLenght=0;
        private float _timeToSpawn;
        private int _projectilesLeft;
        private List<IHero> _TargetsForProjectle = new List<IHero>();

        public void Setup(byte index, HeroSkillStats stats, IHero owner) {
            this._index = index;
            this._stats = stats;
            this._owner = owner;
            // A MaxUses of 0 means no cap, so CanExecute stays true.
            this._maxUses = stats.MaxUses == 0 ? int.MaxValue : stats.MaxUses;

            this._rangeSquared = stats.Range * stats.Range;
            // Extra is re-serialized and parsed into the typed class. When Extra is null, an empty
            // one fires no projectiles.
            if (_stats.Extra != null) this._extra = JsonConvert.DeserializeObject<Helsing2ComboRangeInfo>(JsonConvert.SerializeObject(_stats.Extra));
            else this._extra = new Helsing2ComboRangeInfo { Hits = new List<float>() };
        }

        public bool CanExecute() {
            return _maxUses > _useCount;
        }

        /// <summary>
        /// Both target lists are rebuilt on each call. Only the main list decides the answer, so
        /// heroes that are only in projectile range do not start the skill.
        /// </summary>
        public bool WantsExecute() {
            FindTargets();
            FindTargetsForProjectile();
            return _targets.Count > 0;
        }

        /// <summary>
        /// Works like FindTargets but keeps every qualifying hero in list order. It makes no
        /// farthest-first pick and does not turn the owner.
        /// </summary>
        public List<IHero> FindTargetsForProjectile() {
            _TargetsForProjectle.Clear();
            var allActiveHeroes = _owner.Match.ActiveHeroes;

            _longestRangeSq = float.MinValue;
            for (int i = 0; i < allActiveHeroes.Count; i++) {
                var target = allActiveHeroes[i];

                var allTargetSingle = _stats.TargetType == BattleTargetFilter.All
                                              || (target == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                              || (target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally)
                                              || (target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                                              || (target.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                bool allRangeSingle;
                if (!target.Stats.NoLaneCheck) {
                    allRangeSingle = _stats.LaneFilterType == BattleTargetLaneFilter.All
                                             || (target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                             || (target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

                    // A hero whose LaneIndex equals the map's LaneCount also passes the lane test,
                    // whatever the filter.
                    allRangeSingle = allRangeSingle || target.LaneIndex == _owner.Match.Map.LaneCount;
                }
                else {
                    allRangeSingle = true;
                }

                // Unblockable skills ignore invisibility. Otherwise an invisible hero is reachable
                // only when its flags miss some bit of the skill's type.
                var allowedSingle = _stats.Type == BattleAttackType.Unblockable || target.CurrentInvisibility == BattleAttackType.None
                                             || (target.CurrentInvisibility & _stats.Type) != _stats.Type;

                var arcSingle = _stats.CosArc == -1f || Vector3D.Dot(_owner.Direction.Unit(), (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                var rangeSingle = false;

                if (target.Stats.ShapeType == HeroShapeType.Rectangle) {
                    var c1 = _owner.WorldPosition - target.WorldPosition;

                    var l = Math.Abs(c1.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;

                    var forward = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var r = Math.Abs(c1.ScalarProject(forward)) - target.Stats.HalfWidth;

                    rangeSingle = l <= _stats.Range && r < _stats.Range;



                }
                else {
                    var squareDist = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    // Round targets are measured against the Extra Range here, while rectangular
                    // ones above use the stats Range.
                    rangeSingle = squareDist <= _extra.Range*_extra.Range;
                }
                if (allTargetSingle && allRangeSingle && rangeSingle && allowedSingle && arcSingle) {
                    _TargetsForProjectle.Add(target);
                }
            }
            return _TargetsForProjectle;
        }

        /// <summary>
        /// Keeps a hero only when it also lies farther than every hero kept before it. The list
        /// therefore grows in rising distance, and _curTarget ends as the farthest hero in range.
        /// </summary>
        public List<IHero> FindTargets() {
            _targets.Clear();
            var allActiveHeroes = _owner.Match.ActiveHeroes;

            _longestRangeSq = float.MinValue;
            var foundTarget = false;
            _curTarget = null;
            for (int i = 0; i < allActiveHeroes.Count; i++) {
                var target = allActiveHeroes[i];

                var allTargetSingle = _stats.TargetType == BattleTargetFilter.All
                                              || (target == _owner && _stats.TargetType == BattleTargetFilter.Self)
                                              || (target.PlayerIndex == _owner.PlayerIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Ally)
                                              || (target.TeamIndex == _owner.TeamIndex && target.UniqueId != _owner.UniqueId && _stats.TargetType == BattleTargetFilter.Team)
                                              || (target.TeamIndex != _owner.TeamIndex && _stats.TargetType == BattleTargetFilter.Enemy);

                bool allRangeSingle;
                if (!target.Stats.NoLaneCheck) {
                    allRangeSingle = _stats.LaneFilterType == BattleTargetLaneFilter.All
                                             || (target.LaneIndex == _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Same)
                                             || (target.LaneIndex != _owner.LaneIndex && _stats.LaneFilterType == BattleTargetLaneFilter.Different);

                    allRangeSingle = allRangeSingle || target.LaneIndex == _owner.Match.Map.LaneCount;
                }
                else {
                    allRangeSingle = true;
                }

                var allowedSingle = _stats.Type == BattleAttackType.Unblockable || target.CurrentInvisibility == BattleAttackType.None
                                             || (target.CurrentInvisibility & _stats.Type) != _stats.Type;

                var arcSingle = _stats.CosArc == -1f || Vector3D.Dot(_owner.Direction.Unit(), (target.WorldPosition - _owner.WorldPosition).Unit()) >= _stats.CosArc;
                var rangeSingle = false;

                float squareDist;
                if (target.Stats.ShapeType == HeroShapeType.Rectangle) {
                    var c1 = _owner.WorldPosition - target.WorldPosition;

                    var l = Math.Abs(c1.ScalarProject(target.Direction)) - target.Stats.CollisionRadius;

                    var forward = Vector3D.CrossProduct(target.Direction, new Vector3D(0, 1, 0)).Unit();
                    var r = Math.Abs(c1.ScalarProject(forward)) - target.Stats.HalfWidth;

                    rangeSingle = l <= _stats.Range && r < _stats.Range;

                    // The smaller rectangle gap is squared so it can be ranked against the squared
                    // distances of round targets. Squaring also turns a negative gap, one inside
                    // the rectangle, positive.
                    squareDist = Math.Min(l, r);
                    squareDist *= squareDist;
                }
                else {
                    squareDist = (target.WorldPosition - _owner.WorldPosition).LengthSquare - _owner.Stats.CollisionRadius * _owner.Stats.CollisionRadius - target.Stats.CollisionRadius * target.Stats.CollisionRadius;
                    rangeSingle = squareDist <= _rangeSquared;
                }

                // Example with squared distances 9, 4 and 16 in list order: 9 beats float.MinValue
                // and is kept, 4 is skipped, and 16 is kept. That gives two targets, with the 16
                // one current.
                var longestRangeSingle = squareDist > _longestRangeSq;

                if (allTargetSingle && allRangeSingle && allowedSingle && rangeSingle && arcSingle && longestRangeSingle) {
                    foundTarget = true;
                    _targets.Add(target);
                    _longestRangeSq = squareDist;
                    _curTarget = target;
                }
            }

            if (foundTarget) {
                // The owner faces the chosen hero. The offset is stored as is, without
                // normalizing, and IsDirty marks the change.
                _owner.Direction = _curTarget.WorldPosition - _owner.WorldPosition;
                _owner.IsDirty = true;
            }
            return _targets;
        }

        /// <summary>
        /// Resets both clocks, so each new main cycle also restarts the projectile cycle. A burst
        /// still in progress keeps its remaining count.
        /// </summary>
        public void Enter() {
            _currentCycleTime = 0f;
            _nextHitIndex = 0;
            _nextProjectileHitIndex = 0;
            _useCount++;
            _extraCycleLenght = 0f;

        }

        public void Simulate(float deltaTime) {
            _currentCycleTime += deltaTime;
            _extraCycleLenght += deltaTime;
            // At cycle end the search runs again. A found target restarts the cycle through Enter;
            // no target, or no uses left, ends the skill's turn.
            if (_currentCycleTime >= _stats.CycleLength) {
                if (CanExecute()) {
                    WantsExecute();
                    if (_curTarget != null) {
                        Enter();
                    }
                    else {
                        _owner.GotoNextState();
                    }
                }
                else {
                    _owner.GotoNextState();

                }
            }
            // At most one hit fires per frame, once elapsed time passes its fraction of the cycle.
            // A CycleLength of 2 with Hits 0.25 and 0.75 strikes after 0.5 s and 1.5 s.
            if (_nextHitIndex < _stats.Hits.Count && _currentCycleTime > _stats.Hits[_nextHitIndex] * _stats.CycleLength) {
                _nextHitIndex++;
                if (_curTarget != null) {
                    _curTarget.PreHit(_owner, _index, _stats, 0);
                    _curTarget.OnHit(_owner, _index, _stats);
                }
            }
            // When the projectile clock reaches its length it restarts, and the projectile target
            // list is refreshed for the bursts to come.
            if (_extraCycleLenght >= _extra.ProjectileCycleLenght) {
                _extraCycleLenght = 0;
                _nextProjectileHitIndex = 0;
                FindTargetsForProjectile();

            }
            // Each projectile hit fraction sets the burst count to ProjectileAmount, replacing any
            // unspent remainder rather than adding to it.
            if (_nextProjectileHitIndex < _extra.Hits.Count
                && _extraCycleLenght > _extra.Hits[_nextProjectileHitIndex]* _extra.ProjectileCycleLenght) {
                _nextProjectileHitIndex++;
                _projectilesLeft = _extra.ProjectileAmount;
            }
            // A hit's projectiles go out one per frame at most: the first at once, each later
            // one more than 0.05 s after the one before, so the rest wait for later frames.
            if (_projectilesLeft > 0) {
                float tempInterval = 0;
                // i is the zero-based number of the projectile about to spawn. With
                // ProjectileAmount 3 and 3 left it is 0, then 1, then 2.
                int i = _extra.ProjectileAmount - _projectilesLeft;
                _timeToSpawn+= deltaTime;

                if (i>=1)tempInterval = 0.05f;
                if (_timeToSpawn > tempInterval) {
                    _timeToSpawn = 0;
                    _projectilesLeft--;
                    SpawnObject(i);
                }
            }
        }
        /// <summary>
        /// Before each later projectile, the first projectile target is dropped while more than one
        /// remains. With targets A, B, C and three projectiles, the spawns get A, B, C, then B, C,
        /// then C. When no projectile target exists, the main target list is passed instead.
        /// </summary>
        public void SpawnObject(int i) {
            if (i > 0 && _TargetsForProjectle.Count >1)_TargetsForProjectle.RemoveAt(0);
            _owner.Match.SpawnById(_owner, _index, _stats.SpawnType, _stats.SpawnId, _owner.LaneIndex, (_TargetsForProjectle.Count > 0) ? _TargetsForProjectle : _targets, new Vector3D());
        }
        public void Exit() {

        }

        /// <summary>
        /// Drops the owner and stats references held since Setup.
        /// </summary>
        public void Destroy() {
            _owner = null;
            _stats = null;
        }
    }
}
