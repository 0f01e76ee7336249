/*
 * Moves one object, TweenObj[0], toward a throne marker, or starts it from one. GetThornesMarker
 * loads the markers into a static array first. The SetObj/SetTarget methods then place the start
 * or the target at the player's own throne or the opponent's, matched by PlayerIndex, and set
 * Duration from distance divided by speed. Static ClientHero events keep the positions in step
 * when the owner's player index changes, and destroy the moved objects when that hero is removed.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using System.Collections.Generic;
using System.Linq;

public class UITweenTransfomToThrone : UITween
{
	public List<Transform> TweenTargets = new List<Transform>();
	public List<Transform> TweenObj = new List<Transform>();
	public bool VerticalTween = false;
	public bool TweenToOwner = false;
	public bool TweenRotation = false;
    public bool TweenPosition = true;
    public bool LocalSpace = true;
	public AnimationCurve Curve;
    public UIActionFXCommands FXInThrone;
    public float speed = 1f;
    private ClientHero _hero = null;
	
	/// <summary>
	/// Shared by every instance and null until GetThornesMarker runs; until then the
	/// SetObj/SetTarget methods do nothing.
	/// </summary>
	private static ThroneMarker[]	_thrones;
	
	private Transform	_throneTransform;
	private int _targetIndex;
	/// <summary>
	/// Duration divided by the number of targets, but only the first target (_targetIndex 0) is
	/// used here.
	/// </summary>
	private float _duration;
    private int _playerIndex = 0;

	/// <summary>
	/// Starting position from the SetObj methods or an index change; when TweenToOwner is set,
	/// ResetTween moves the object back here.
	/// </summary>
	private Vector3 orginalPos;

	/// <summary>
	/// Needs Owner to carry a ClientHero; every SetObj/SetTarget call runs this again and keeps
	/// a single pair of event handlers.
	/// </summary>
	public void SetUp()
	{
		_hero = Owner.GetComponent<ClientHero>();
        _playerIndex = _hero.PlayerNo;
        ClientHero.RemoveEvent -= new ClientHero.ClientHeroEventHandler(_onHeroRemove);
        ClientHero.PlayerIndexChangedEvent -= new ClientHero.ClientHeroEventHandler(playerIndexChanged);
        ClientHero.RemoveEvent += new ClientHero.ClientHeroEventHandler(_onHeroRemove);
        ClientHero.PlayerIndexChangedEvent += new ClientHero.ClientHeroEventHandler(playerIndexChanged);
    }
	
	public void CaculateETA()
	{
		// Uses only the first object and the first target, in world space. Example: a distance of
		// 10 at speed 2 gives a Duration of 5.
		float range = (TweenObj[0].position - TweenTargets[0].position).magnitude;
		Duration = range / speed; 
	}

    public void playerIndexChanged(ClientHero owner, object parm)
    {
		// Handles only this owner's hero. The object stays hidden afterward until ResetTween
		// reactivates it.
		if(owner.UniqueID == _hero.UniqueID){
			TweenObj[0].gameObject.SetActive(false);
			_playerIndex = owner.PlayerNo;
			if(TweenToOwner){
				// First throws if no marker matches. With TweenToOwner, the object starts at the
				// opponent's throne; otherwise the target becomes the player's own throne.
				ThroneMarker throne = _thrones.First(t => t.PlayerIndex != _playerIndex);
				orginalPos = throne.transform.position;
                TweenObj[0].position = orginalPos;
			} else {
				ThroneMarker throne = _thrones.First(t => t.PlayerIndex == _playerIndex);
				TweenTargets[0].position = throne.transform.position;
			}
		}
        
    }
	
	public override void ResetTween()
	{
		EndTween();
		// Only moves the object back to its start; unlike UITweenTransform, it does not rebuild
		// the sequence here.
		if(!VerticalTween)
		{
			TweenObj[0].gameObject.SetActive(false);
			if(TweenToOwner){
				TweenObj[0].transform.position = orginalPos;
			}else{
				TweenObj[0].transform.position = Owner.transform.position;
			}
			TweenObj[0].gameObject.SetActive(true);
		}
	}
	
	protected override void _formSequence()
	{
		// Example: Duration 3 with one target gives a single 3-second leg.
		_duration = Duration / TweenTargets.Count;
		_targetIndex = 0;
		_initSeq();
	}
	
	protected void _initSeq ()
	{
		// With no targets or no objects, the previous _seq is left as it is.
		if(TweenTargets.Count <= 0 || TweenObj.Count <= 0)
			return;
			
		_seq = new Sequence();
		_seq.loops = NumberOfLoops;
		_seq.loopType = Loop;
		_seq.autoKillOnComplete = KillOnComplete;
		
		// The AnimationCurve ease uses Curve, and only the other branch publishes the duration.
		if(EaseType == EaseType.AnimationCurve)
		{
			if(this.TweenPosition)
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace ? "localPosition" : "position", LocalSpace ? TweenTargets[_targetIndex].localPosition : TweenTargets[_targetIndex].position).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenEnd)).Ease(Curve)));	
			
			if(this.TweenRotation)
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace ? "localRotation" : "rotation", LocalSpace ? TweenTargets[_targetIndex].localRotation : TweenTargets[_targetIndex].rotation).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_rotationEnd)).Ease(Curve)));	
		}
		else
		{
			// Publishes the leg time under "duration", the same key GetDuration reads.
			DATASET data = new DATASET();
			data.Add("duration", _duration);
			OutputParameter = data;
			
			if(this.TweenPosition)
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace ? "localPosition" : "position", LocalSpace ? TweenTargets[_targetIndex].localPosition : TweenTargets[_targetIndex].position).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_tweenEnd)).Ease(EaseType)));
				
			if(this.TweenRotation)
				_seq.Insert(Delay, HOTween.To(TweenObj[0], _duration, new TweenParms().Prop(LocalSpace ? "localRotation" : "rotation", LocalSpace ? TweenTargets[_targetIndex].localRotation : TweenTargets[_targetIndex].rotation).OnUpdate(new TweenDelegate.TweenCallback(_tweenUpdate)).OnComplete(new TweenDelegate.TweenCallback(_rotationEnd)).Ease(EaseType)));	
		}
	}
	
	protected void _tweenEnd()
	{
		_tweenDone();
	}
	
	private void _rotationEnd()
	{
		// With a position tween as well, its completion alone ends the tween.
		if(!TweenPosition)
			_tweenEnd();
	}
	
	private void _onHeroRemove(ClientHero hero, object parm)
	{
		// A vertical tween ignores hero removal.
		if(hero.UniqueID == _hero.UniqueID && !VerticalTween)
		{
			foreach(Transform t in TweenObj)
            {
                if(t != null)
				    GameObject.Destroy(t.gameObject);
			}
			// _onDestroy also takes the handlers off.
			_onDestroy();	
            if(FXInThrone != null)
                GameObject.Destroy(FXInThrone.gameObject);
		}
	}

	protected override void _onDestroy()
	{
		base._onDestroy();
		// A component destroyed before its hero is removed, or a vertical tween, is still
		// subscribed; the static events must not call it once it is gone.
		ClientHero.RemoveEvent -= new ClientHero.ClientHeroEventHandler(_onHeroRemove);
		ClientHero.PlayerIndexChangedEvent -= new ClientHero.ClientHeroEventHandler(playerIndexChanged);
	}

    public void SetTargetIsOppnentThorne(object parm)
    {
        if (_thrones != null)
		{
            SetUp();
            // The target becomes the first marker whose PlayerIndex differs from this player's.
            TweenTargets[0].position = _thrones.First(t => t.PlayerIndex != _playerIndex).transform.position;
			CaculateETA();
        }        
    }
	
	public void SetTargetIsPlayerThorne(object parm)
	{
		if (_thrones != null)
		{
            SetUp();
            TweenTargets[0].position = _thrones.First(t => t.PlayerIndex == _playerIndex).transform.position;
			CaculateETA();
		}        
	}

    public void SetObjIsOppnentThorne(object parm)
    {
        if (_thrones != null && TweenObj.Count > 0)
		{
            SetUp();
			// The opponent's throne becomes the object's start and the point ResetTween returns it
			// to.
			orginalPos = _thrones.First(t => t.PlayerIndex != _playerIndex).transform.position;
			TweenObj[0].position = orginalPos;
			CaculateETA();
        }

    }

    public void SetObjIsPlayerThorne(object parm)
    {
        if (_thrones != null && TweenObj.Count > 0)
		{
            SetUp();
			orginalPos = _thrones.First(t => t.PlayerIndex == _playerIndex).transform.position;
            TweenObj[0].position = orginalPos;
			CaculateETA();
        }
    }
	/// <summary>
	/// Must run before any SetObj/SetTarget call, since those check _thrones.
	/// </summary>
	public void GetThornesMarker(object parm)
	{
		if(ClientBattleManager.Instance != null)
			_thrones = ClientBattleManager.Instance.GetThornesMarker ();
	}
	
	public void GetDuration(object parm)
	{
		if(parm is DATASET)
		{
			DATASET d = (DATASET)parm;
			if(d.ContainsKey("duration")){
				// The cast needs a boxed float; an int or double stored under "duration" throws
				// InvalidCastException.
				Duration = (float)d["duration"];
			}
		}
	}
}
