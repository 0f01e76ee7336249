using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plays and stops the particle effects under this object, and keeps their speed in step with the
/// game time scale.
/// </summary>
public class UIActionFXCommands : UIAction
{
	protected List<ParticleSystem> _particles = new List<ParticleSystem>();

	/// <summary>
	/// Particle systems are collected once, so ones added to children later are not driven.
	/// </summary>
	protected override void _onAwake()
	{
		_particles.AddRange(GetComponentsInChildren<ParticleSystem>());
	}

	protected override void _onEnable()
	{
		GameManager.TimeScaleChangeEvent += this._onTimeScaleChange;
	}

	protected override void _onDisable()
	{
		GameManager.TimeScaleChangeEvent -= this._onTimeScaleChange;
	}

	/// <summary>
	/// Does nothing while effects are turned off in the settings.
	/// </summary>
	public void Play()
	{
		if (!ConfigManager.ENABLE_FX)
			return;

		for (int i = 0; i < _particles.Count; ++i)
		{
			_particles[i].Play();
		}
	}

	public void Stop()
	{
		for (int i = 0; i < _particles.Count; ++i)
		{
			_particles[i].Stop();
		}
	}

	public void _onTimeScaleChange(float timeScale)
	{
		for (int i = 0; i < _particles.Count; ++i)
		{
			_particles[i].playbackSpeed = timeScale;
		}
	}
}
