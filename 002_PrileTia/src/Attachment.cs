/*
 * Copies a host entity's animation changes onto every Animator under this object as triggers, and
 * sets their playback speed to the game time scale. Awake gathers the animators once, enabling
 * subscribes to both static events, and SetHost chooses which sender to follow.
 */
using UnityEngine;
using System.Collections.Generic;

public class Attachment : MonoBehaviour 
{
	protected EntityCustomizable _host; // 附件的架主
	protected List<Animator> _animators = new List<Animator>(); // 可能有多个动画啊机

	private void Awake() 
	{
		_animators.AddRange(GetComponentsInChildren<Animator>());
	}

	private void OnEnable() 
	{
		EntityCustomizable.EntityAnimChange += this._onAnimChange;
		GameManager.TimeScaleChangeEvent += this._onTimeScaleChange;
	}

	private void OnDisable() 
	{
		// Unsubscribing stops the static events from calling a disabled or destroyed attachment.
		EntityCustomizable.EntityAnimChange -= this._onAnimChange;
		GameManager.TimeScaleChangeEvent -= this._onTimeScaleChange;
	}

	public void SetHost(EntityCustomizable host) 
	{
		_host = host;
	}

	protected void _onAnimChange(EntityCustomizable sender, object parm)
	{
		// Until SetHost runs, every animation change is ignored.
		if(null == _host) return;

		if(sender == this._host) 
		{
			string clipName = (string)parm;
			if(!string.IsNullOrEmpty(clipName)) 
			{
				// The clip name is used as a trigger parameter name, so each animator needs a
				// trigger with that name.
				int key = Animator.StringToHash(clipName);
				for(int i = 0; i < _animators.Count; ++i) 
				{
					_animators[i].SetTrigger(key);
				}
			}
		}
	}
	
	protected void _onTimeScaleChange(float timeScale)
	{
		for(int i = 0; i < _animators.Count; ++i) 
		{
			// A time scale of 0.5 plays the attachment animations at half speed.
			_animators[i].speed = timeScale;
		}
	}
}
