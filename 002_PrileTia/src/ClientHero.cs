using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PrileTia.Endgods.BattleLogic;
using PrileTia.Endgods.Domain;
using PrileTia.Endgods.Domain.Battle;
using PrileTia.Endgods.Domain.Enum;
using PrileTia.Endgods.Domain.HeroInfo;
using HeroInfo = PrileTia.Endgods.Domain.HeroInfo;
using UnityEngine;
using DG.Tweening;

public class ClientHero : MonoBehaviour
{
	public delegate void ClientHeroEventHandler(ClientHero hero, object parm);

	public static event ClientHeroEventHandler AnimChangeEvent;
	public static event ClientHeroEventHandler RemoveEvent;
	public static event ClientHeroEventHandler PlayerIndexChangedEvent;

	public ushort UniqueID;
	[NonSerialized]
	public bool IgnorePhysics = true;

	public byte PathIndex					{ get; set; }

	public int PlayerNo
	{
		get { return _playerNo; }
		set 
		{
			_playerNo = value;
			if (Ring != null)
			{
				Color ringColor = _playerNo == 0 ? Color.cyan : Color.red;
				Ring.setColor(ringColor);
			}
		}
	}
	
	public int Health						{ get; set; }
	public Transform CachedTransform		{ get; set; }
	public PathInfo CurrentPath				{ get; set; }
	public HeroStats Stats 					{ get { return _stats; } }
	public HeroStatus CurrentState			{ get { return _state; } }
	
	protected HeroStatus _state;

	/// <summary>
	/// A list of animators that are NOT the parent of this ClientHero object, should be used if the ClientHero is composed of multiple models
	/// </summary>
	public List<Animator> NonHeroAnimator = new List<Animator>();

	/// <summary>
	/// for decoupling purpoase, serof mesh objects should be assigned to these 
	/// </summary>
	public List<GameObject> HeroMeshObjects = new List<GameObject>();

	private Animator[] _animators;
	protected HeroInfo.HeroStats _stats;

	private Dictionary<BattleSkillEffectType, ActiveSkillEffectData> _activeSkillEffect = new Dictionary<BattleSkillEffectType, ActiveSkillEffectData>();
	private List<BattleEffectAppliedEventArgs> _pendingSkillEffectApplication = new List<BattleEffectAppliedEventArgs>();
	private List<BattleEffectRemovedEventArgs> _pendingSkillEffectRemoval = new List<BattleEffectRemovedEventArgs>();

	private List<SkillEffectStats> _appliedSkillEffects = new List<SkillEffectStats>(); 
	private int _playerNo;

	// This is the height of the hero for duration purpose
	public float HeroHeight;

	public bool IgnoreAttackDirection;

#pragma warning disable 649
	public HeroRing Ring { get; set; }

	public HeroHud Hud { get; set; }

	public Transform LaunchPoint;
#pragma warning restore 649

	public Transform HPPoint;

	public UIActionFXCommands[] SkillParticleEffect;

	protected float _currentSpeed;
	protected float _speedMultiplier;
	protected int _currentAtkIndex;
	private string _currentAnimTrigger;
	private bool _isCombo;
	private bool _isDamageFlashing;
	protected SkinnedMeshRenderer[] _skin;
	protected List<Material> _materials;
	private Texture[] _skinMeshTextures;
	private ComboInfo _comboStats;

	/// <summary>
	/// Original mesh colors before this hero applied any skill effects.
	/// </summary>
	protected List<Color> _origialMatColors;

	protected ParticleSystem[] _particle;
	protected FX_PlaneSpriteAnim[] _plane;
	private Shader[] _originalShaders;
	private FinalHitData _finalHit;
	private bool _startRan;
	private FX_BlinkMesh _blinkMeshFX;
	protected float _attackSpeedMultiplier;
	private bool _appliedAttackSpeed;


    // Adding a flag to check if ClientHero has fear effect on
    private bool isFearEffect = false;

	private Tweener _pullSkillEffectTweener;

	#region Life Cycle Functions

	void Awake()
	{
		CachedTransform = transform;

		var anims = new List<Animator>();
		anims.AddRange(GetComponentsInChildren<Animator>());
		_animators = anims.Except(NonHeroAnimator).ToArray();

		// Look for FX_BlinkMesh for cames like Thor that has blinking mesh as mark of damaging hits
		_blinkMeshFX = GetComponentInChildren<FX_BlinkMesh>();


	}

	protected virtual void Start()
	{
        if (_skin == null)
        {
            // Create a combined array of SkinnedMeshRenderer from specified mesh objects
            var skinMeshes = new List<SkinnedMeshRenderer>();
            foreach (GameObject go in HeroMeshObjects)
            {
                skinMeshes.AddRange(go.GetComponentsInChildren<SkinnedMeshRenderer>());
            }

            _skin = skinMeshes.ToArray();

            _materials = new List<Material>(_skin.Length);
            _origialMatColors = new List<Color>(_skin.Length);
            _skinMeshTextures = new Texture[_skin.Length];
            for (int i = 0; i < _skin.Length; i++)
            {
                _materials.Add(_skin[i].material);
                _origialMatColors.Add(_materials[i].HasProperty("_Color") ? _materials[i].GetColor("_Color") : Color.white);
                _skinMeshTextures[i] = _materials[i].mainTexture;
            }
        }

		if (_originalShaders == null)
		{
			// registers already assigned shaders for restoration after emulated hit-back
			_originalShaders = new Shader[_materials.Count];
			for (int i = 0; i < _materials.Count; i++) 
			{
				var material = _materials[i];
				_originalShaders[i] = material.shader;
			}
		}

		_startRan = true;

		// Handles any pending skill effects
		foreach (BattleEffectAppliedEventArgs a in _pendingSkillEffectApplication)
		{
			ApplySkillEffect(a);
		}

		foreach (BattleEffectRemovedEventArgs r in _pendingSkillEffectRemoval)
		{
			RemoveSkillEffect(r);
		}

		_particle = GetComponentsInChildren<ParticleSystem>();
		_plane = GetComponentsInChildren<FX_PlaneSpriteAnim>();

	}

	void OnEnable()
	{
		GameManager.GamePauseEvent += OnPause;
	}

	void OnDisable()
	{
		GameManager.GamePauseEvent -= OnPause;
	}

	void OnDestroy()
	{
		if (RemoveEvent != null)
			RemoveEvent.Invoke(this, null);
		StopAllCoroutines();
	}

	protected virtual void OnPause(object pause)
	{
		bool p = Convert.ToBoolean(pause);
		if (_animators != null)
			foreach (Animator a in _animators)
			{
				// Keep the animators of a stunned hero disabled
				a.enabled = !p && _state != HeroStatus.Stunned;
			}
	}
	
	void Update()
	{
		if (ClientBattleManager.Instance.IsPaused)
			return;

		// Standby while not spawned into a path or when stunned or dead
		if (CurrentPath != null && _state != HeroStatus.Stunned && _state != HeroStatus.Dead)
		{
			// Since attack speed changes should not affect physical location but also be visually sync with attack speed
			// Still apply a small posotion delta to trick MoveAlongPath into still changing the rotation of the character.
			float sign = (_state != HeroStatus.Attack || _currentSpeed * _speedMultiplier > 0f) ? 0.1f : 0f;
			// Speed is a fraction of the path per second, so with _currentSpeed 0.05 and
			// multiplier 0.5 the hero advances 0.025 of the lane each second. The look-ahead of
			// 0.1 turns the hero even when the delta is zero, except while attacking in place,
			// where 0 keeps the facing set by the attack direction.
			SetPosition(CurrentPosition + _currentSpeed * _speedMultiplier * Time.deltaTime, sign);
		}
	}

	#endregion
	#region Methods

	public virtual void PlayerIndexChanged(BattleHeroPlayerIndexChangedArgs args)
	{
		PlayerNo = args.NewPlayerIndex;

		PathInfo path = ClientBattleManager.Instance.Paths.FirstOrDefault(p => p.PlayerIndex == PlayerNo && p.LaneIndex == PathIndex);

		if (path != null && CurrentPath != null)
		{
			// When Effect like Loki's Lullaby is applied, this will replicate the same speed.
			var deltaSpeed = _currentSpeed * CurrentPath.Length;

			// If the hero is transitioning lanes, adjust the hero's _currentSpeed to reflect the previous speed unit per second
			CurrentPath = path;
			_currentSpeed = deltaSpeed / path.Length;
			// Re-projects the current world position onto the new lane, because lane fractions for
			// the same spot differ between the two players' paths.
			SetPosition(path.GetPercentageWithPosition(CachedTransform.position.ToVector3D(), 0.01f), 0.1f);
		}

		if(PlayerIndexChangedEvent!=null)
			PlayerIndexChangedEvent.Invoke(this, null);
	}


	public virtual void Spawn(BattleHeroSpawnSucceedEventArgs arg)
	{
		UniqueID = arg.UniqueId;
		PlayerNo = arg.PlayerIndex;
		// Remembered so that death can send the hero back to the owner it spawned under after a
		// lane change.
		_originalPlayerIndex = PlayerNo;
		_stats = ClientBattleManager.HeroesDict[(int)arg.HeroId];

		Ring = GetComponentInChildren<HeroRing>();
		if (Ring != null)
		{
			Color ringColor = arg.PlayerIndex == 0 ? Color.cyan : Color.red;
			Ring.setColor(ringColor);
		}

		if (Hud == null)
			Hud = HeroHud.GetHud(this);

		foreach (PathInfo path in ClientBattleManager.Instance.Paths)
		{
			if (path.PlayerIndex == arg.PlayerIndex && path.LaneIndex == arg.LaneIndex)
			{
				CurrentPath = path;
				break;
			}
		}

		if (CurrentPath != null)
			_currentSpeed = _stats.Speed / CurrentPath.Length;

		_speedMultiplier = 1f;
		_isCombo = arg.IsCombo;
		_attackSpeedMultiplier = 1f;
		if (_isCombo)
		{
			_comboStats = GameDataRepo.Repo_ComboInfo[arg.ComboId];
			if (_comboStats.UseWorldPos)
			{
				CachedTransform.position = arg.Position.FromVector3D();
			}
			else if (!string.IsNullOrEmpty(_stats.SpawnClass) &&
				_stats.SpawnClass.Equals("ArtifactGuardSpawn"))
			{
				// Locate position of the artifact legion that has the same laneIndex
				var legion = FindObjectsOfType<ArtifactMarker>().FirstOrDefault(a => a.PlayerIndex == arg.PlayerIndex && a.LaneIndex == arg.LaneIndex);
				// Finds the mirrored lane on the opposing court. "1 - PlayerIndex" assumes exactly
				// two players, numbered 0 and 1.
				var anotherPath = ClientBattleManager.Instance.Paths.FirstOrDefault(p => p.PlayerIndex == 1 - arg.PlayerIndex && p.LaneIndex == arg.LaneIndex);
				if (legion != null && anotherPath != null)
				{
					// Reversed path from artifact court to player court to get position as percentage.
					float dist = anotherPath.GetPercentageWithPositionReversed(legion.transform.position.ToVector3D(), 0.01f);

					// Since every hero steps on live path positioning, position dist must be reversed based on player1 court in order to get the correct position
					// in player's court coressponding to artifact court's live path.
					SetPosition(CurrentPath.GetPercentageWithPositionReversed(anotherPath.GetPositionByPercentage(dist), 0.01f), 0.1f);
				}
			}
			else
			{
				SetPosition(0f, 0.1f);
			}
		}
		else if (arg.Position != Vector3D.Zero)
			CachedTransform.position = arg.Position.FromVector3D();
		else
			SetPosition(0f, 0.1f);

		ChangeState(new BattleHeroStateChangeEventArgs() { CurrentState = arg.State });
	}

	public virtual void SetPosition(float dist, float lookAhead = 0.1f)
	{	
		if (CachedTransform == null)
			return;

		if (CurrentPath == null)
        {
            foreach (PathInfo path in ClientBattleManager.Instance.Paths)
            {
                if (path.PlayerIndex == PlayerNo && path.LaneIndex == PathIndex)
                {
                    CurrentPath = path;
                    break;
                }
            }
        }

		if (CurrentPath != null)
		{
			Vector3 pos = CurrentPath.GetPositionByPercentage(dist).FromVector3D();
			// The look target lies lookAhead ahead in the direction of travel, so a negative speed
			// makes the hero face backwards along the path. Mathf.Sign returns 1 for zero, so a
			// standing hero faces forward.
			Vector3 look = CurrentPath.GetPositionByPercentage(dist + Mathf.Sign(_currentSpeed * _speedMultiplier) * lookAhead).FromVector3D();
			CachedTransform.position = pos;
			
			// Skip LookAt for combo with specified worldPos
			if (!_isCombo || (_isCombo && !_comboStats.UseWorldPos))
			{
				// A lookAhead of 0 would make the target equal the position, and LookAt on the
				// same point gives no useful rotation, so the turn is skipped.
				if (lookAhead > 0f)
					CachedTransform.LookAt(look);
			}
		}

		// Stored even when no path was found, so the next frame continues from the requested
		// fraction.
		CurrentPosition = dist;
	}

	public float CurrentPosition 			{ get; set; }
	public Vector3 CurrentDirection 		{ get; set; }
	public byte AttackIndex					{ get; set; }

	public virtual void ServerUpdate(BattleHeroUpdateEventArgs arg)
	{
		// A new owner or lane means the cached path is stale. Clearing it makes SetPosition look
		// up the path that matches the new PlayerNo and PathIndex.
		if (arg.PlayerIndex != PlayerNo || arg.LaneIndex != PathIndex)
		{
			CurrentPath = null;
			PlayerNo = arg.PlayerIndex;
			PathIndex = arg.LaneIndex;
		}

		if (arg.CurrentState != HeroStatus.Dead)
		{
			// Here float.Epsilon is used where Update compares against zero, so a hero attacking
			// at an extremely small speed still counts as moving.
			float sign = (_state != HeroStatus.Attack || Mathf.Abs(_currentSpeed * _speedMultiplier) > float.Epsilon) ? 0.1f : 0f;
			SetPosition(arg.Position, sign);
			
			// Checks if lookat is needed 
			// Combo Hero will always use updated direction of serverside
			// Non-Combo Hero will only use updated direction when attacking and its speed is zero;
			if (!IgnoreAttackDirection)
			{
				if (_isCombo ||
				(_state == HeroStatus.Attack && Math.Abs(_currentSpeed * _speedMultiplier) < float.Epsilon))
				{
					if (arg.Direction != Vector3D.Zero)
						CachedTransform.rotation = Quaternion.LookRotation(arg.Direction.Unit().FromVector3D());
				}
			}
		}

        // Health is stored even on death, because OnHit reads it to tell whether the next hit is
        // the killing blow.
        Health = arg.CurrentHealth;
    }

	public void ApplySkillEffect(BattleEffectAppliedEventArgs args)
	{
		// Effects that arrive before Start has built the material and shader caches are queued,
		// then replayed in arrival order once Start has run.
		if (!_startRan)
		{
			_pendingSkillEffectApplication.Add(args);
			return;
		}
		
		ClientHero attacker = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == args.AttackerUniqueId);
		HeroStats originHero = ClientBattleManager.HeroesDict[(int)args.OriginHeroId];
		// The effect indexes come from the origin hero's data and may not fit it. In that case the
		// effect is dropped before anything is recorded.
		if( args.OriginAttackIndex >= originHero.Skills.Count || 
			args.OriginEffectIndex >= originHero.Skills[args.OriginAttackIndex].Effects.Count)
		{
			/// Point yourself to GetSkillStats in BattleManager and see maintenance log
			/// Index may not match if attacker is some other hero 
			return;
		}
		SkillEffectStats stats = originHero.Skills[args.OriginAttackIndex].Effects[args.OriginEffectIndex];

		BattleSkillEffectType type = stats.Type;

		// Assigns Effect in appliedEffect
		_activeSkillEffect[type] = new ActiveSkillEffectData() { Stats = stats };

		// Generic skill sound
		UIActionSoundCommand.PlaySoundByAudioIDWithTrans(stats.OnHitSound, CachedTransform);

		// Add/Remove specific skill effect from _skillEffect
		switch (type)
		{
			case BattleSkillEffectType.Stone:
			case BattleSkillEffectType.GorgonPetrify:
				// Petrify only swaps shaders when a Stone entry is active. That entry was written
				// just above, so the order of these two steps matters.
				ApplyMedusaPetrify(true);
				break;
			// Applies Freeze stun skill effect
			case BattleSkillEffectType.Freeze:
				foreach (Animator a in _animators)
				{
					a.enabled = false;
				}
				foreach (Animator a in NonHeroAnimator)
				{
					a.enabled = false;
				}
				break;
			case BattleSkillEffectType.Fear:
				ApplyMedusaPetrify(false);
				// Slow, Speed and Fear multiply together, so two 0.5 slows leave a factor of 0.25.
				_speedMultiplier *= stats.SpeedMultiplier;
                isFearEffect = true;
            
                break;
			case BattleSkillEffectType.Charm:
				break;
			case BattleSkillEffectType.Slow:
				_speedMultiplier *= stats.SpeedMultiplier;
				break;
			case BattleSkillEffectType.Speed:
				_speedMultiplier *= stats.SpeedMultiplier;
				break;
			case BattleSkillEffectType.OniChomp:
				StartCoroutine(HandleOniChomp(true, stats));
				break;
			case BattleSkillEffectType.Invisibility:
				HideMesh();
				break;
			case BattleSkillEffectType.Pull:
				ApplyPullSkillEffect(attacker, stats);
				break;
			case BattleSkillEffectType.StunSpin:
				ApplyMedusaPetrify(false);
				ApplyStunSpinTween(stats);
				break;
			case BattleSkillEffectType.SoulBound:
				break;
			case BattleSkillEffectType.AttackSpeedSlow:
				_attackSpeedMultiplier = stats.AttackSpeedMultiplier;
				// Unlike the cases above, this overwrites the multiplier instead of combining it
				// with earlier effects.
				_speedMultiplier = stats.SpeedMultiplier;
				_appliedAttackSpeed = true;									
				break;
			case BattleSkillEffectType.KnockBack:
				ApplyKnockBackSkillEffect(this, stats);
				break;
			case BattleSkillEffectType.ArtifactCapsule:
				HideMesh();
				break;
		}
		
		// Applies skillEffect that uses Mecanim.Animator speed directly
		if(_speedMultiplier!=1f)
			ApplyAnimtorSpeed(CurrentState);


		// Apply mesh color.
		if (_materials != null && stats.HeroColor != Color3.black)
		{
			Color heroColor = stats.HeroColor.FromColor3();
			for (int i = 0; i < _materials.Count; i++)
			{
				if (_materials[i].HasProperty("_Color"))
				{
					_materials[i].SetColor("_Color", heroColor);
				}
			}
		}

		// Kept in order of application, so that removal can restore the tint of the most recent
		// effect still active.
		_appliedSkillEffects.Add(stats);
	}

	public void RemoveSkillEffect(BattleEffectRemovedEventArgs args)
	{
		if (!_startRan)
		{
			_pendingSkillEffectRemoval.Add(args);
			return;
		}

		switch (args.Type)
		{
			case BattleSkillEffectType.Stone:
			case BattleSkillEffectType.GorgonPetrify:
				ApplyMedusaPetrify(false);
				break;
			// Removes Freeze stun skill effect
			case BattleSkillEffectType.Freeze:
				foreach (Animator a in _animators)
				{
					a.enabled = true;
				}
				foreach (Animator a in NonHeroAnimator)
				{
					a.enabled = true;
				}
				break;
			case BattleSkillEffectType.Fear:
                var onHitFxs = GetComponentsInChildren<OnHitFx>();
                foreach (var onHitFx in onHitFxs)
                {
                    if (onHitFx.gameObject.name.Contains("fx_skullfear"))
                    {
                        Destroy(onHitFx.gameObject);
                    }
                }
                isFearEffect = false;
                break;
			case BattleSkillEffectType.Charm:
				break;
			case BattleSkillEffectType.Speed:
				break;
			case BattleSkillEffectType.OniChomp:
				StartCoroutine(HandleOniChomp(false, null));
				break;
			case BattleSkillEffectType.Invisibility:
				ShowMesh();
				break;
			case BattleSkillEffectType.AttackSpeedSlow:
				_appliedAttackSpeed = false;
				break;
			case BattleSkillEffectType.Pull:
				if (_pullSkillEffectTweener != null)
				{
					_pullSkillEffectTweener.Kill();
					_pullSkillEffectTweener = null;
				}
				break;
			case BattleSkillEffectType.ArtifactCapsule:
				ShowMesh();
				break;
		}

		if (_activeSkillEffect.ContainsKey(args.Type))
		{
			ActiveSkillEffectData activeSkillEffectData = _activeSkillEffect[args.Type];
			_activeSkillEffect.Remove(args.Type);
			// Destroy on a null FxObj does nothing in Unity, so effects with no registered fx
			// object are removed safely.
			Destroy(activeSkillEffectData.FxObj);
		}
		
		// Restore mesh color.
		if (_materials != null)
		{
			Color restoreToColor = Color.white;
			_appliedSkillEffects.RemoveAll(se => se.Type == args.Type);
			// The last remaining effect that has a tint wins. Otherwise the mesh goes back to
			// white, not to the colours saved in _origialMatColors.
			if (_appliedSkillEffects.Count > 0 && _appliedSkillEffects[_appliedSkillEffects.Count - 1].HeroColor != Color3.black)
			{
				restoreToColor = _appliedSkillEffects[_appliedSkillEffects.Count - 1].HeroColor.FromColor3();
			}
			for (int i = 0; i < _materials.Count; i++)
			{
				if (_materials[i].HasProperty("_Color"))
				{
					_materials[i].SetColor("_Color", restoreToColor);
				}
			}

			// The server's multiplier is the authoritative value after removal. It replaces the
			// locally combined product.
			if(_speedMultiplier != args.SpeedMultiplier)
			{
				_speedMultiplier = args.SpeedMultiplier;
				ApplyAnimtorSpeed(CurrentState);
			}
		}
	}

	public virtual void ChangeState(BattleHeroStateChangeEventArgs args)
	{
		// Attack re-enters even when the state is unchanged, so every new attack restarts its
		// trigger, its speed and its facing.
		if (args.CurrentState != _state || args.CurrentState == HeroStatus.Attack)
		{
			string animName = string.Empty;

			switch (args.CurrentState)
			{
				case HeroStatus.Spawn:
					animName = _stats.SpawnAnim;
					break;
				case HeroStatus.Run:
					animName = _stats.MoveAnim;
					ApplyAnimtorSpeed(args.CurrentState);
					break;
				case HeroStatus.Attack:
					// AttackIndex must be valid for this hero's Skills. Nothing is checked here.
					animName = _stats.Skills[args.AttackIndex].AnimName;
					ApplyAnimtorSpeed(args.CurrentState);
					break;
				case HeroStatus.Dead:
					animName = _stats.DeathAnim;
					// Resets _playerNo to remove conflict in lane transition.
					// Pegasus's resurrection will cause last path hit information reject and cause Pegasus to return to the lane where death occurs.
					// Set this flag to "false" for heroes that needs that needs old PlayerNo. (Like Pegasus)
					if (!Stats.NoResetPlayerIndexAfterDeath && _playerNo != _originalPlayerIndex)
					{
						_playerNo = _originalPlayerIndex;
						PathInfo path = ClientBattleManager.Instance.Paths.FirstOrDefault(p => p.PlayerIndex == _playerNo && p.LaneIndex == PathIndex);
						if (path != null)
						{
							CurrentPath = path;
							SetPosition(path.GetPercentageWithPosition(CachedTransform.position.ToVector3D(), 0.01f), 0.1f);
						}
					}
					break;
				case HeroStatus.Idle:
					animName = _stats.IdleAnim;
					break;
				case HeroStatus.Stunned:
					if (!KeepPlayingAnimWhileStunned)
					{
						// Disables animator to keep animator from updating mesh.
						foreach (Animator a in _animators)
						{
							a.enabled = false;
						}
						foreach (Animator a in NonHeroAnimator)
						{
							a.enabled = false;
						}
					}
					// Stop the hero skill effect fx
					SetStatusSkillEffect();
					break;
			}
			// Set back all of the animators to active state.
			if (args.CurrentState != HeroStatus.Stunned)
			{
				foreach (Animator a in _animators)
				{
					a.enabled = true;
				}
				foreach (Animator a in NonHeroAnimator)
				{
					a.enabled = true;
				}
			}

			// Do this to rewind previous animation to beginning after coming out of Stunned state.
			if(args.CurrentState!=HeroStatus.Stunned && _state == HeroStatus.Stunned)
				ResetAnim(animName);

			if (!string.IsNullOrEmpty(animName))
			{
				// one frame behind simulation;
				PlayAnim(animName);
			}

			// The state change also carries the authoritative lane position, applied before the
			// speed below is recomputed.
			SetPosition(args.LanePos, 0.1f);

			if (args.CurrentState != _state || args.CurrentState == HeroStatus.Attack)
			{
				// Stop moving for attack or death state // 3/18/2016 unless death type is known to be on-going attack
				if (args.CurrentState == HeroStatus.Attack ||
					(args.CurrentState == HeroStatus.Dead &&
					!string.IsNullOrEmpty(Stats.DeathClass) &&
					Stats.DeathClass.Equals("Attack")))
				{
					// Death through an attack-type death class also reads
					// Skills[args.AttackIndex], so that index must be valid here too.
					HeroSkillStats skill = _stats.Skills[args.AttackIndex];
					if (skill.ClassName.Equals("Charge") || 
						skill.ClassName.Equals("Jump") || 
						skill.ClassName.Equals("ChargeOnDeath") || 
						skill.ClassName.Equals("EstelleCharge") || 
						skill.ClassName.Equals("SpawnCharge") || 
						skill.ClassName.Equals("Perseus_Pegasus_2Charge") ||
						skill.ClassName.Equals("LokiCharge"))
					{
						// Charge skills move at their own speed, given in world units and turned
						// into a lane fraction. CurrentPath must be set, or this divides through a
						// null path.
						_currentSpeed = skill.ChargeSpeed / CurrentPath.Length;
					}
					else if(skill.ClassName.Equals("BackwardsRun"))
					{
						_currentSpeed = -skill.ChargeSpeed / CurrentPath.Length;
					}
					else
					{
						_currentSpeed = 0f;
					}

					if (!IgnoreAttackDirection)
					{
						if (args.Direction != Vector3D.Zero)
							CachedTransform.rotation = Quaternion.LookRotation(args.Direction.FromVector3D());
					}
				}
				else if (args.CurrentState == HeroStatus.Run)
				{
					_currentSpeed = _stats.Speed / CurrentPath.Length;
				}
				else
				{
					_currentSpeed = 0f;
				}
			}
		}

		_state = args.CurrentState;
	}

	protected virtual void ResetAnim(string stateName)
	{
		if (!string.IsNullOrEmpty(stateName))
		{
			foreach (Animator ant in _animators)
			{
				// 3/18/17
				// Elizabeth bathory death re-plays from 0 if state machine has never been play
				// Adding if test to see if current anim is valid before reset
				if (ant.GetCurrentAnimatorStateInfo(0).IsName(stateName))
					ant.Play(stateName, 0, 0f);
			}
		}
	}

	protected virtual void PlayAnim(string trigger)
	{
		// The previous trigger is cleared first. A trigger left pending could fire a stale
		// transition after the new one.
		if (!string.IsNullOrEmpty(_currentAnimTrigger))
		{
			foreach (Animator a in _animators)
				a.ResetTrigger(_currentAnimTrigger);
		}

		_currentAnimTrigger = trigger;

		foreach (Animator a in _animators)
			a.SetTrigger(trigger);

		if (AnimChangeEvent != null)
			AnimChangeEvent.Invoke(this, trigger);
	}

	public virtual void OnHit(BattleHeroHitEventArgs args)
	{
		// The _isDamageFlashing guard stops overlapping flashes. DamageFlash checks it again
		// because it can be started by its string name.
		if (args.Damage != 0 && !_isDamageFlashing)
		{
			// Thor's mark of hit fx (plus class object for FX_BlinkMesh)
			if(_blinkMeshFX!=null)
				_blinkMeshFX.StartCoroutine("DamageFlash", 0.2f);

			// flash this character mesh for motion feedback
			StartCoroutine("DamageFlash", 0.2f);
		}

		if (GameDataRepo.Repo_HeroStats.ContainsKey(args.AttackerHeroId))
		{
			HeroSkillStats attack = GameDataRepo.Repo_HeroStats[args.AttackerHeroId].Skills[args.AttackIndex];
			if (!string.IsNullOrEmpty(attack.OnHitSound))
			{
				UIActionSoundCommand.PlaySoundByAudioIDWithTrans(attack.OnHitSound, CachedTransform);
			}

			// Death prcessing
			if (Health + args.Damage <= 0 && args.AttackerUniqueId != 0 && attack.Force != null)
			{
				ClientHero hero = ClientBattleManager.Instance.ActiveHeroes.Find(h => h.UniqueID == args.AttackerUniqueId);
				if (hero != null)
				{
					_finalHit = new FinalHitData
					{
						AttackerPosition = hero.CachedTransform.position,
						HitForce = attack.Force
					};
				}
			}
		}
	}

	/// <summary>
	/// Makes this character flash regardless of mesh renderer setup
	/// Controls the texture not the material color
	/// </summary>
	IEnumerator DamageFlash(float duration)
	{
		if (_skin == null || _isDamageFlashing)
			yield break;
		
		_isDamageFlashing = true;

		// Start with no texture displayed
		for (int i = 0; i < _skin.Length; i++)
		{
			_skin[i].material.SetTexture("_MainTex", null);
		}

		float start = Time.time;
		// Toggles three times per flash. With 0.2 s that is a step every 0.067 s, and the loop may
		// run one step past the duration before the texture is restored.
		float flashInteral = duration / 3f;
		bool doFlash = false;
		while (Time.time - start < duration)
		{
			doFlash = !doFlash;
			for (int i = 0; i < _skin.Length; i++)
			{
				_skin[i].material.SetTexture("_MainTex", doFlash ? null : _skinMeshTextures[i]);
			}
			yield return new WaitForSeconds(flashInteral);
		}

		// Reset texture to its original
		RestoreMeshTexture();
		_isDamageFlashing = false;

		yield return null;
	}

	private void RestoreMeshTexture()
	{
		for (int i = 0; i < _skin.Length; i++)
		{
			_skin[i].material.SetTexture("_MainTex", _skinMeshTextures[i]);
		}
	}

	protected void HideMesh()
	{
		for (int i = 0; i < _skin.Length; i++)
		{
			_skin[i].gameObject.SetActive(false);
		}

		// Ring may be missing, like Hud.
		if (Ring != null)
			Ring.gameObject.SetActive(false);

		if (Hud != null)
			Hud.gameObject.SetActive(false);
	}

	protected void ShowMesh()
	{
		for (int i = 0; i < _skin.Length; i++)
		{
			_skin[i].gameObject.SetActive(true);
		}

		if (Ring != null)
			Ring.gameObject.SetActive(true);

		if (Hud != null)
			Hud.gameObject.SetActive(true);
	}

	protected void StopParticle()
	{
		for (int j = 0; j < _particle.Length; j++)
		{
			_particle[j].Stop();
		}
		for (int j = 0; j < _plane.Length; j++)
		{
			_plane[j].Stop();
		}
	}

	protected void PlayParticle()
	{
		for (int j = 0; j < _particle.Length; j++)
		{
			_particle[j].Play();
		}
		for (int j = 0; j < _plane.Length; j++)
		{
			_plane[j].Play();
		}
	}

	IEnumerator HandleOniChomp(bool isApplying, SkillEffectStats stats)
	{
		if (isApplying)
		{
			// Hiding waits for the effect's delay. A removal within that window leaves the mesh
			// shown.
			yield return new WaitForSeconds(stats.Delay);

			if (!_activeSkillEffect.ContainsKey(BattleSkillEffectType.OniChomp))
				yield break;

			this.HideMesh();
			this.StopParticle();
		}
		else
		{
			this.ShowMesh();
			this.PlayParticle();
		}
	}

	public virtual void ServerRemove()
	{
		// 3/9/16 Adding Physics simulation for final death move and flash to let player know that hero is removed
		float waitTime = 0f;
		// Stops flashes and delayed effects so that none of them changes the mesh while the body
		// is flying.
		StopAllCoroutines();

		// _finalHit is only set when a killing hit found its attacker. Otherwise the hero is
		// destroyed at once.
		if (!IgnorePhysics && _finalHit.HitForce != null)
		{
			HitForce hitForce = _finalHit.HitForce;
			Rigidbody rb = GetComponent<Rigidbody>();
			Collider coll = GetComponent<Collider>();
			if (hitForce != null && rb != null && coll != null)
			{
                coll.isTrigger = false;
                // 3/31/16 In negative progress
                // Gravity is too low to make 3 humanoids (prefabs) look decent as ragdolls
                rb.isKinematic = false;
				switch (hitForce.ForceType)
				{
					case HitForceType.Direction:
						rb.AddForceAtPosition(hitForce.Direction.FromVector3D(), CachedTransform.position, ForceMode.Acceleration);
						break;
					case HitForceType.Explosion:
						// Explosion Force require the position of attacker to be right at the border or slightly within the radius to take the most effect. Radius must be proportional to character size.
						// Tag: PhysicsProjectile (2/10/16) for dynamic attacker position and radius determination for this type of physcis application. 
						// i.e. Max radius is preferrable for strong attacks like Titan Revenger. 
						rb.AddExplosionForce(hitForce.ForceMagnitude, _finalHit.AttackerPosition, 30f, 2f, ForceMode.Acceleration);
						break;
				}

				// Keeps the object alive for one second so the physics motion can be seen before
				// removal.
				waitTime = 1f;

				RestoreMeshTexture();

				// Disables animator to keep animator from updating mesh.
				foreach (Animator a in _animators)
				{
					a.enabled = false;
				}
				foreach (Animator a in NonHeroAnimator)
				{
					a.enabled = false;
				}
			}
		}

		Destroy(gameObject, waitTime);
	}

	private void ApplyAnimtorSpeed(HeroStatus _currentState)
	{
		switch (_currentState)
		{
			case HeroStatus.Attack:
				if (_appliedAttackSpeed)
				{
                    SetAnimatorSpeed(_attackSpeedMultiplier);
					if (SkillParticleEffect != null)
							SetEffectSpeed(_attackSpeedMultiplier);

				}
				else
				{
					SetAnimatorSpeed(1f);
					if (SkillParticleEffect != null)
						SetEffectSpeed(1f);
				}
				break;
			case HeroStatus.Run:
				// Abs keeps the run animation playing forward while a negative multiplier moves
				// the hero backwards.
				SetAnimatorSpeed(System.Math.Abs(_speedMultiplier));
				break;
			default:
				SetAnimatorSpeed(1f);
				break;
		}
	}

	private void SetAnimatorSpeed(float _timeScale)
	{
		foreach (Animator a in _animators)
		{
			a.speed = _timeScale;
		}
	}

	private void SetEffectSpeed(float _timeScale)
	{
		for (int i = 0; i < SkillParticleEffect.Length; i++)
		{
			SkillParticleEffect[i]._onTimeScaleChange(_timeScale);	
		}
	}

	//Stops SkillParticleFX when skill particle fx enablign condition is done (Ex. Lokis lullaby)
	private void SetStatusSkillEffect()
	{
		for (int i = 0; i < SkillParticleEffect.Length; i++)
		{
			SkillParticleEffect[i].Stop();
		}
	}

	#region SkillEffects

	private void ApplyStunSpinTween(SkillEffectStats stats)
	{
		
        if (_state == HeroStatus.Dead)
        {
            return;
        }
        // Tweens spin tween
        Sequence spin = DOTween.Sequence();
        // Spins one full turn for each second of duration, over 90% of the time. For a 2 s effect
        // that is 720° in 1.8 s.
        spin.Append(CachedTransform.DOLocalRotate(Vector3.up * 360f * stats.Duration, stats.Duration * 0.9f, RotateMode.LocalAxisAdd));
        // The rise and the spin start together. The bounce back to the start height takes the last
        // 10% of the duration.
        spin.Insert(0f, CachedTransform.DOLocalMoveY(CachedTransform.localPosition.y + this.HeroHeight, stats.Duration * 0.9f, false).SetEase(Ease.OutExpo));
		spin.Append(CachedTransform.DOLocalMoveY(CachedTransform.localPosition.y, stats.Duration * 0.1f, false).SetEase(Ease.OutBounce));
		spin.Play();
	}

	private void ApplyMedusaPetrify(bool applying)
	{
		// Only applies on Medusa Stone
		if (!_activeSkillEffect.ContainsKey(BattleSkillEffectType.Stone))
			return;

		// Gets the correct shader to replace
        Shader shader = ShaderManager.GetShader("BRAROFEN/GrayScaleUnlitColor");

		if (applying)
		{
			if (shader != null)
			{
				for (int i = 0; i < _materials.Count; i++)
				{
					_materials[i].shader = shader;
				}
			}
		}
		else
		{
			// Removed by timeout
			for (int i = 0; i < _materials.Count; i++)
			{
				// Restores the shaders Start recorded. Indexes line up because both lists come
				// from the same _materials.
				_materials[i].shader = _originalShaders[i];
			}

		}
	}

	private void ApplyPullSkillEffect(ClientHero attacker, SkillEffectStats skillEffectStats)
	{
		if (attacker == null || attacker.CurrentPath == null || CurrentPath == null)
			return;

		float targetPosition = CurrentPath.GetPercentageWithPosition(
			attacker.CurrentPath.GetPositionByPercentage(attacker.CurrentPosition + (skillEffectStats.Damage / 1000f)), 0.01f);

		// The tween handle is kept so that removing the Pull effect can stop it partway through.
		_pullSkillEffectTweener = DOVirtual.Float(CurrentPosition, targetPosition, skillEffectStats.Duration, 
			delegate (float value)
			{
				SetPosition(value);
			})
			.OnComplete(() => { _pullSkillEffectTweener = null; });
	}


    private void ApplyKnockBackSkillEffect(ClientHero owner, SkillEffectStats skillEffectStats)
    {
		if (owner == null || owner.CurrentPath == null || CurrentPath == null)
			return;

		float targetPosition = CurrentPath.GetPercentageWithPosition(
			owner.CurrentPath.GetPositionByPercentage(owner.CurrentPosition - (skillEffectStats.Damage / 1000f)), 0.01f);

		DOVirtual.Float(CurrentPosition, targetPosition, skillEffectStats.Duration, value => SetPosition(value, 0.1f));
	}
	#endregion SkillEffects 
	#endregion SkillEffect FX Management

	/// <summary>
	/// Register fx obj created by BattleManager.CreateSkillEffectFxObj for future destruction when skill effect is removed
	/// </summary>
	/// <param name="type"></param>
	/// <param name="fxObj"></param>
	public void RegisterSkillEffectFxObj(BattleSkillEffectType type, GameObject fxObj)
	{
		if (_activeSkillEffect.ContainsKey(type))
		{
			// Only attaches to an effect that is already active. An fx object registered for an
			// inactive type is not tracked here.
			_activeSkillEffect[type].FxObj = fxObj;
		}
	}
	private int _originalPlayerIndex;

	/// <summary>
	/// Keeps the animators running while the hero is stunned
	/// </summary>
	public bool KeepPlayingAnimWhileStunned;
	
}
