/*
 * Switches between a game camera group and a spectator camera that follows one hero. Setting a
 * target turns the spectator objects on and the game objects off, then raises a UI event and
 * ChangeCamEvent; clearing the target does the reverse. FindNextAvailableTarget picks from the
 * battle's active heroes and prefers those not in the static _viewedHeroes history. When the
 * watched hero is removed, a coroutine waits one second and then either finds the next hero or
 * leaves spectator mode. The game ending also leaves spectator mode.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

public class SpectatorManager : MonoBehaviour
{
	#region Singelton

	private static SpectatorManager _instance;
	public static SpectatorManager Instance
	{
		get
		{
			return _instance;
		}

		private set
		{
			_instance = value;
		}
	}

	#endregion

	public delegate void SpectatorEventHandler(object parm);
	public static event SpectatorEventHandler ChangeCamEvent;

	public Camera SpectatorCamGrp;
	public Camera GameCamGrp;

	/// <summary>
	/// Static, so the history outlives any one instance; it is cleared only when every active hero
	/// has been watched.
	/// </summary>
	private static List<ClientHero> _viewedHeroes = new List<ClientHero>();

	public static Camera SpectatorCam
	{
		get
		{
			return (Instance._target != null) ? Instance.SpectatorCamGrp : Instance.GameCamGrp;
		}
	}

	public List<GameObject> SpectatorCamObj = new List<GameObject>();
	public List<GameObject> GameCamObj = new List<GameObject>();

	public Transform Spectator;

	public bool AutoFindNextTarget = false;

	private ClientHero _target;
	private bool _listeningToTarget;

	public int InSpectatorModeEvent = 98;
	public int ExitSpectatorModeEvent = 99;

	void Awake()
	{
		// A newer instance destroys the older one's whole GameObject and takes over Instance.
		if (_instance != null) Destroy(_instance.gameObject);
		_instance = this;

		// With no target yet, this starts in game view and raises the exit event.
		_showSpectatorCam ();
	}

	void OnEnable()
	{
		_startListenToTarget ();

		GameManager.GameEndEvent += _onGameEnd;
	}

	void OnDisable()
	{
		_stopListenToTarget ();
		GameManager.GameEndEvent -= _onGameEnd;
	}

	// Update is called once per frame
	void Update()
	{
	}

	void LateUpdate()
	{
		if (_target != null)
		{
			// Aims at mid-height: a hero 2 units tall puts the spectator 1 unit above its
			// position.
			Spectator.position = _target.CachedTransform.position + _target.HeroHeight * 0.5f * Vector3.up;
		}
	}

	public static void ExitSpectatorCam()
	{
		SetSpectatorTarget(null);
	}

	/// <summary>
	/// Example: heroes A, B and C are active, A is watched and is the target. B is chosen if it is
	/// more than 25 units from A; otherwise the first unwatched hero is chosen.
	/// </summary>
	public static void FindNextAvailableTarget()
	{
		if (!GameManager.IsStarted) {
			return;
		}

		ClientHero nextTarget = null;
		List<ClientHero> availableHeroes = new List<ClientHero>();
		availableHeroes.AddRange (ClientBattleManager.Instance.ActiveHeroes.Except (_viewedHeroes));

		if (availableHeroes.Count > 0)
		{
			if (Instance._target != null) {
				nextTarget = availableHeroes.Find (h => {
					return Vector3.Distance (h.CachedTransform.position, Instance._target.CachedTransform.position) > 25;
				});
			}

		}
		else
		{
			// Every active hero has been watched, so the history starts over from the first active
			// hero.
			_viewedHeroes.Clear ();
			if (ClientBattleManager.Instance.ActiveHeroes.Count > 0) {
				nextTarget = ClientBattleManager.Instance.ActiveHeroes [0];
			}
		}

		if (nextTarget == null && availableHeroes.Count > 0) {
			nextTarget = availableHeroes [0];
		}

		if (nextTarget != null)
		{
			SetSpectatorTarget(nextTarget);
		}
	}

	public static void SetSpectatorTarget(ClientHero target)
	{
		if (Instance != null)
		{
			Instance.SetTarget(target);
		}
	}

	public void SetTarget(ClientHero target)
	{
		_target = target;

		if (_target != null && !_viewedHeroes.Contains(_target))
		{
			_viewedHeroes.Add(_target);
		}

		_showSpectatorCam ();
	}

	private void _startListenToTarget()
	{
		// The flag keeps OnEnable from subscribing twice, which would run _onHeroRemove twice for
		// each removal.
		if (!_listeningToTarget) {
			_listeningToTarget = true;
			ClientHero.RemoveEvent += _onHeroRemove;
		}
	}

	private void _stopListenToTarget()
	{
		if (_listeningToTarget)
		{
			ClientHero.RemoveEvent -= _onHeroRemove;
			_listeningToTarget = false;
		}
	}

	private void _onHeroRemove(ClientHero hero, object parm)
	{
		if (_target != null && _target == hero) {

			if (_viewedHeroes.Contains (hero)) {
				_viewedHeroes.Remove (hero);
			}

			_target = null;

			if (AutoFindNextTarget) {
				// Coroutines are started and stopped by name, so a quick second removal restarts
				// the one-second wait.
				StopCoroutine ("_findNextTarget");
				StartCoroutine ("_findNextTarget", 1f);
			} else {
				StopCoroutine ("_exitSpectatorCam");
				StartCoroutine ("_exitSpectatorCam", 1f);			
			}
		}	
	}	

	private IEnumerator _exitSpectatorCam(float delay)
	{
		yield return new WaitForSeconds (delay);
		ExitSpectatorCam ();
	}

	private IEnumerator _findNextTarget(float delay)
	{
		yield return new WaitForSeconds (delay);
		FindNextAvailableTarget ();
	}

	private void _onGameEnd(object parm)
	{
		ExitSpectatorCam ();
	}

	private void _showSpectatorCam()
	{
		bool isActive = _target != null;
		
		SpectatorCamGrp.gameObject.SetActive(isActive);
		GameCamGrp.gameObject.SetActive(!isActive);

		for (int i = 0; i < SpectatorCamObj.Count; i++)
		{
			SpectatorCamObj[i].SetActive(isActive);
		}

		for (int i = 0; i < GameCamObj.Count; i++)
		{
			GameCamObj[i].SetActive(!isActive);
		}

		if (isActive)
		{
			UIRaiseEvent.RaiseEventByID(InSpectatorModeEvent, null);
		}
		else
		{
			UIRaiseEvent.RaiseEventByID(ExitSpectatorModeEvent, null);
		}

		if (ChangeCamEvent != null) ChangeCamEvent(null);
	}

}
