using PrileTia.Endgods.BattleLogic;

public class ClientWerewolf2: ClientHero
{
    public int WolfFormSkillIndex;
    public int HumanFormEventId;
    public int WolfFormEventId;

    private int _previousAtkIndex;

    public override void Spawn(BattleHeroSpawnSucceedEventArgs arg)
    {
        base.Spawn(arg);
        UIRaiseEvent.RaiseEventByID(HumanFormEventId, this.gameObject);
        _previousAtkIndex = -1;
    }

    public override void ChangeState(BattleHeroStateChangeEventArgs args)
    {
        // Start is called here if no skin is set, since a state change can come before Start has
        // run.
        if (_skin == null)
            Start();

        // The form changes only when the charge uses a different attack than last time; ending a
        // wolf charge clears the last attack, so the next wolf charge changes the form again.
        if (args.CurrentState == PrileTia.Endgods.Domain.Enum.HeroStatus.Charging && _previousAtkIndex != args.AttackIndex)
        {
            if (args.AttackIndex == WolfFormSkillIndex)
            {
                UIRaiseEvent.RaiseEventByID(WolfFormEventId, this.gameObject);
            }
            else if (_previousAtkIndex == WolfFormSkillIndex)
            {
                UIRaiseEvent.RaiseEventByID(HumanFormEventId, this.gameObject);
            }

            _previousAtkIndex = args.AttackIndex;
        }
        else if (args.CurrentState != PrileTia.Endgods.Domain.Enum.HeroStatus.Charging && _state == PrileTia.Endgods.Domain.Enum.HeroStatus.Charging && _previousAtkIndex == WolfFormSkillIndex)
        {
            UIRaiseEvent.RaiseEventByID(HumanFormEventId, this.gameObject);
            _previousAtkIndex = -1;
        }

        // The base runs last, so _state above still holds the previous state.
        base.ChangeState(args);
    }
}
