using System.Collections.Generic;

/// <summary>
/// One AI definition as the client keeps it: its id and the behaviour trees it runs side by side.
/// </summary>
public class AIInfo
{
    public int id;
    public List<AIBehaviorTreeInfo> behaviorTree;
}
