/*
 * Moves a projectile along a chain of heroes, visiting them one after another. Spawn takes the
 * list of hero unique IDs from the spawn event and removes the first ID to make it the current
 * target. Each Update steers toward that target, or toward its last known position once the target
 * reference is null. When the projectile comes within the collision radius, the next ID is removed
 * from the list. That same list is consumed in place, and its remaining count drives the hit
 * number shown. Removal waits RemoveDelay seconds before the object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

public class ChainProjectile : ClientProjectile
{
	public float HeightMultiplier = 1f;
	public float RemoveDelay;
	public bool ShowChainingNumber;
	public float ChainingNumberScaleMultiplier = 1.0f;
	public Color ChainingNumberColor = Color.white;
	/// <summary>
	/// Last position read from the current target. Movement keeps heading to this point while
	/// _currentTarget is null.
	/// </summary>
	private Vector3 _lastTargetPos;
	private ClientHero _currentTarget;
	private List<ushort> _targetIds;
	private List<ClientHero> _activeHeroes;
	private int _maxHit;

	private void Update()
	{
		if (_currentTarget != null)
		{
			_lastTargetPos = _currentTarget.CachedTransform.position;
		}

		Vector3 targetPos = _lastTargetPos;
		Vector3 curPos = CachedTransform.position;

		Vector3 dir = targetPos - curPos;
		Vector3 moveAmount = dir.normalized * this._stats.Speed * Time.deltaTime;

		// Height is pinned to the launch height times HeightMultiplier on every frame, whatever
		// the target's height.
		curPos.y = this._launchPoint.y * HeightMultiplier;

		CachedTransform.position = curPos + moveAmount;

		// The arrival test compares squared distances. Once the list is empty it stays true on
		// every frame spent inside the radius, so ShowChainingNumber is switched off to show the
		// last number only once.
		if (dir.sqrMagnitude < this._stats.CollisionRadius*this._stats.CollisionRadius)
		{
			if (_targetIds != null && ShowChainingNumber && !ClientBattleManager.IsReplayingMatch)
			{
				// display the hit number
				FloatingText.SetText((_maxHit - _targetIds.Count).ToString(), _lastTargetPos, ChainingNumberColor, ChainingNumberScaleMultiplier);
				if (_targetIds.Count == 0)
				{
				    ShowChainingNumber = false;
				}
			}
			// hit the target
			if (_targetIds != null && _targetIds.Count > 0)
			{
				// If no active hero has this ID, _currentTarget becomes null and _lastTargetPos
				// stays at the previous target. The projectile then sits there and removes the
				// next ID on the following frame.
				_currentTarget = _activeHeroes.Find(h=>h.UniqueID == _targetIds[0]);
				_targetIds.RemoveAt(0);
			}
		}
	}

	public override void Spawn(BattleProjectileSpawnedEventArgs arg, List<ClientHero> activeHeroes)
	{
		base.Spawn(arg, activeHeroes);
		CachedTransform.position = arg.WorldPosition.FromVector3D();
		_activeHeroes = activeHeroes;
		_targetIds = arg.TargetIds;
		// _maxHit is the full chain length, read before the first ID is removed.
		_maxHit = _targetIds != null ? _targetIds.Count : 0;
		if (_targetIds != null && _targetIds.Count > 0)
		{
			_currentTarget = activeHeroes.Find(h=>h.UniqueID == _targetIds[0]);
			_targetIds.RemoveAt(0);
		}
	}

	public override void ServerRemove()
	{
		StartCoroutine(DelayedRemove());
	}

	IEnumerator DelayedRemove()
	{
		yield return new WaitForSeconds(RemoveDelay);
		Destroy(gameObject);
	}
}
