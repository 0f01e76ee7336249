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

        Stun = 6
    }
}
