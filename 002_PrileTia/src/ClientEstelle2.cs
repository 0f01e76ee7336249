/*
 * Advances the hero along its path on each unpaused frame. While it is Charging, its speed is
 * reversed once when it reaches the end of the path, so it travels back.
 */
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

public class ClientEstelle2: ClientHero
{
    private bool _switchedDir;

    private void Update()
    {
        if (ClientBattleManager.Instance.IsPaused)
            return;

        if (CurrentPath != null && _state != PrileTia.Endgods.Domain.Enum.HeroStatus.Removed)
        {
            // Look-ahead drops to 0 only while Charging at effectively zero speed, so no point
            // ahead is used while the hero stands still.
            float lookAhead = _state == PrileTia.Endgods.Domain.Enum.HeroStatus.Charging && Mathf.Abs(_currentSpeed * _speedMultiplier) <= float.Epsilon ? 0f : 0.1f;
            SetPosition(CurrentPosition + (_currentSpeed * _speedMultiplier * Time.deltaTime), lookAhead);

            if (_state == PrileTia.Endgods.Domain.Enum.HeroStatus.Charging)
            {
                // 0.99999 is used as the path end to absorb float error. _switchedDir is never
                // cleared here, so the turn happens once per instance.
                if (CurrentPosition >= 0.99999f && !_switchedDir)
                {
                    _switchedDir = true;
                    _currentSpeed = -_currentSpeed;
                }
                
            }
        }
    }
}
