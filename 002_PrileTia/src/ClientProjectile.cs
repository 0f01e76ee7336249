/*
 * Drives the client-side view of one projectile. Spawn resolves its stats, owner and targets from
 * the spawn event. Update then moves it each frame in one of three modes: following a lane path by
 * percentage, flying straight to a fixed area point, or chasing a living target. ServerUpdate
 * overwrites the lane percentage and the 3D position with server values, and the area and chase
 * modes keep moving from the _currentlyPos it sets. ServerRemove freezes movement and schedules
 * destruction after DestroyDelay, and OnHit only plays the configured hit sound.
 */
using System.Collections.Generic;
using PrileTia.Endgods.Client;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using UnityEngine;

public class ClientProjectile : MonoBehaviour
{
    public int UniqueId { get; set; }

    protected ClientHero _owner;
    protected ProjectileStats _stats;
    protected Transform _cachedTransform;

    protected List<ClientHero> _targets = new List<ClientHero>();
    public bool LookAtTarget = true;
    public float DestroyDelay;

    private bool _isPathFollow;
    private byte _laneIndex;
    private PathInfo _currentPath;
    private float _currentLanePos;

    private bool _isAoe;
    protected Vector3 _targetPosition;

    protected Vector3 _launchPoint;

    private Vector3 _currentlyPos;
    protected ClientHero _target;

    public Transform CachedTransform
    {
        get
        {
            if (_cachedTransform == null)
            {
                _cachedTransform = transform;
            }

            return _cachedTransform;
        }
    }

    protected bool _pendingRemove;

    void Start()
    {
        
    }

    private void Update()
    {
        if (_pendingRemove) return;

        if (_isPathFollow)
        {
            // The lane position is a fraction of the path, so speed is divided by the path length.
            // For example, Speed 5 on a path of Length 50 advances 0.1 per second and covers the
            // whole lane in 10 seconds.
            _currentLanePos += _stats.Speed * 1.0f / _currentPath.Length * Time.deltaTime;
                
            CachedTransform.position = VectorUtil.FromVector3D(_currentPath.GetPositionByPercentage(_currentLanePos));
            // Faces the point 0.1 further along the same path, so the projectile points down the
            // lane.
            CachedTransform.LookAt(VectorUtil.FromVector3D(_currentPath.GetPositionByPercentage(_currentLanePos + 0.1f)));
        }
        else if (_isAoe)
        {
            // Moves a fixed Speed per second toward the stored point. At the point, the zero
            // vector normalizes to zero and movement stops.
            var direction = (_targetPosition-_currentlyPos).normalized;
            var addVector = direction*_stats.Speed*Time.deltaTime;
            _currentlyPos += addVector;

            CachedTransform.position = _currentlyPos;
        }
        else if (!_isAoe)
        {

            // Chasing only continues while the first target is alive. Otherwise the object is
            // deactivated, not destroyed.
            if (_targets.Count > 0 && _target != null && _target.CurrentState != HeroStatus.Dead)
            {
                    var targetPoint = _target.CachedTransform.position;

                // Direction is measured from the transform but added to _currentlyPos. The two
                // stay equal because the next lines write _currentlyPos back to the transform.
                var direction = targetPoint - CachedTransform.position;


                var addVector = direction.normalized*_stats.Speed*Time.deltaTime;
                _currentlyPos += addVector;
                CachedTransform.position = _currentlyPos;

                if (LookAtTarget)
                {
                    // The aim point is raised by half the target's HeroHeight before LookAt.
                    targetPoint.y += _target.HeroHeight*0.5f;
                    CachedTransform.LookAt(targetPoint);
                }
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
            
    }

    public virtual void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
    {
        UniqueId = arg.UniqueId;
        // Stats come from the repository keyed by ProjectileTypeId, and all movement modes read
        // Speed from them.
        _stats = GameDataRepo.Repo_ProjectileStats[arg.ProjectileTypeId];

        for (var i = 0; i < activeHeroes.Count; i++)
        {
            if (activeHeroes[i].UniqueID == arg.OwnerId)
            {
                _owner = activeHeroes[i];
                if (_owner.LaunchPoint != null)
                {
                    _launchPoint = _owner.LaunchPoint.position;
                }
                else
                {
                    _launchPoint = _owner.CachedTransform.position;
                }
                // Starts at the owner's LaunchPoint, or at the owner's own position when it has
                // none. If no active hero matches OwnerId, the position is left unchanged.
                transform.position = _launchPoint;
            }

            if (arg.TargetIds != null && arg.TargetIds.Contains(activeHeroes[i].UniqueID))
            {
                _targets.Add(activeHeroes[i]);
            }
        }

        if (arg.TargetIds != null && arg.TargetIds.Count > 0)
        {
            // _target is the first listed id. It stays null when that hero is not among the active
            // heroes, which makes Update deactivate a chasing projectile.
            _target = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
        }

        _isPathFollow = arg.IsOnLane;
        // Area mode is chosen only when the stats Class string equals "AoeProjectile" exactly.
        _isAoe = _stats.Class.Equals("AoeProjectile");

        //if it's on lane, get current lane position
        if (_isPathFollow)
        {
            _laneIndex = arg.LaneIndex;
            foreach (var path in ClientBattleManager.Instance.Paths)
            {
                if (path.PlayerIndex == arg.PlayerIndex && path.LaneIndex == _laneIndex)
                {
                    _currentPath = path;
                    // The lane fraction starts from the owner's CurrentPosition on the first path
                    // matching both player and lane index.
                    _currentLanePos = _owner.CurrentPosition;
                    break;;
                }
            }
        }
        else if (_isAoe)
        {
            if (arg.TargetIds != null && arg.TargetIds.Count > 0)
            {
                var target = activeHeroes.Find(h => h.UniqueID == arg.TargetIds[0]);
                if (target != null)
                {
                    _targetPosition = target.CachedTransform.position;
                }
                else
                {
                    _targetPosition = VectorUtil.FromVector3D(arg.TargetPosition);
                }

                if (LookAtTarget)
                {
                    CachedTransform.LookAt(_targetPosition);
                }
            }
            else
            { 
                // With no targets, the area point is MaxTravelDist ahead of the owner, and facing
                // follows the owner's CurrentDirection.
                _targetPosition = _owner.CachedTransform.position + _owner.CachedTransform.forward*_stats.MaxTravelDist;
                CachedTransform.rotation = Quaternion.LookRotation(_owner.CurrentDirection);
            }

        }

        // Seeds _currentlyPos from the spawn position, because the area and chase modes add to it
        // each frame.
        _currentlyPos = transform.position;
    }

    public void ServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        HandleServerUpdate(arg);
    }

    protected virtual void HandleServerUpdate(BattleProjectileUpdateEventArgs arg)
    {
        _currentLanePos = arg.Position;
        if(CachedTransform != null)
            CachedTransform.position = VectorUtil.FromVector3D(arg.Position3D);
        _currentlyPos = VectorUtil.FromVector3D(arg.Position3D);
    }

    public virtual void ServerRemove()
    {
        // Setting this flag stops Update at once, so the object does not move during the
        // DestroyDelay before it is destroyed.
        _pendingRemove = true;
        Destroy(gameObject, DestroyDelay);
    }

    public virtual void OnHit(BattleProjectileHitEventArgs args)
    {
        if (!string.IsNullOrEmpty(_stats.OnHitSound))
        {
            UIActionSoundCommand.PlaySoundByAudioIDWithTrans(_stats.OnHitSound, CachedTransform);
        }
    }
}
