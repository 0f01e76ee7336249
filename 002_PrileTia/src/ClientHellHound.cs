/*
 * Moves the hero along its path on each unpaused frame. When it starts Dying, its speed is
 * replaced by a chosen skill's charge speed divided by the path length.
 */
using PrileTia.Endgods.BattleLogic;
using UnityEngine;

public class ClientHellHound : ClientHero
{
    public int DeathChargeSkillIndex;

    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        if (args.CurrentState == PrileTia.Endgods.Domain.Enum.HeroStatus.Dying)
        {
            base.ChangeState(args);
            // Dividing by the path length turns the skill speed into a share of the path. Example:
            // a charge speed of 6 on a path of length 30 gives 0.2 of the path per second.
            _currentSpeed = Stats.Skills[DeathChargeSkillIndex].ChargeSpeed / CurrentPath.Length;
        }
        else
        {
            base.ChangeState(args);
        }

    }

    private void Update()
    {
        if (ClientBattleManager.Instance.IsPaused)
            return;

        if (CurrentPath != null && _state != PrileTia.Endgods.Domain.Enum.HeroStatus.Removed)
        {
            // Zero or negative speed while Charging sets look-ahead to 0.
            float lookAhead = _state == PrileTia.Endgods.Domain.Enum.HeroStatus.Charging && _currentSpeed * _speedMultiplier <= 0 ? 0f : 0.1f;
            SetPosition(CurrentPosition + (_currentSpeed * _speedMultiplier * Time.deltaTime), lookAhead);
        }
    }
}
