namespace PrileTia.Endgods.Domain.Enum
{
    /// <summary>
    /// Explicit numbers; Stun is 6 though it was listed after None.
    /// </summary>
    public enum HeroStatus
    {
        Spawn = 0,

        Move = 1,

        Attacking = 2,

        Dead = 3,

        Idle = 4,

        None = 5,

        Stun = 6,

        // The client's spellings: the newer ones, and the older ones by position.
        Run = Move,
        Attack = Attacking,
        Stunned = Stun,
        Ready = Spawn,
        Moving = Move,
        Charging = Attacking,
        Dying = Dead,
        Casting = Idle,
        Dispelled = None,
        Removed = Stun
    }
}
