namespace PrileTia.Endgods.Domain.Enum
{
    /// <summary>
    /// Comments give the role allowed to take each action.
    /// </summary>
    public enum TeamAction
    {
        None = 0,
        Invite,     // send invitation -- leader
        Apply,      // request to join team -- member
        Accept,     // accept invitation/application -- member/leader
        Reject,     // reject application/invitation -- leader/member
        Block,      // block -- leader
        Kick,       // kick -- leader
        Leave,      // leave -- member
        Transfer,   // transfer leadership -- leader
        // The client's spellings.
        Unknown = None,
        Join = Apply,
        Approve = Accept,
        PromoteLeader = Transfer
    }
}
