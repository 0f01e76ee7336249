/*
 * Fans each animation trigger out to every Animator in the children, and switches all of them off
 * while paused and back on when unpaused.
 */
using UnityEngine;
using System;

public class ClientCombo : ClientHero
{
    Animator[] _animators;

    void Awake()
    {
        _animators = GetComponentsInChildren<Animator>();
    }

    protected override void PlayAnim(string trigger)
    {
        if (_animators == null)
            return;
        for (int i = 0; i < _animators.Length; i++)
        {
            _animators[i].SetTrigger(trigger);
        }
    }

    protected override void OnPause(object pause)
    {
        // A null pause argument converts to false, so it resumes the animators.
        var paused = Convert.ToBoolean(pause);

        if (_animators == null)
            return;
        for (int i = 0; i < _animators.Length; i++)
        {
            _animators[i].enabled = !paused;
        }
    }
}
