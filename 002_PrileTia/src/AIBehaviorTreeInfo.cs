using System.Collections.Generic;

/// <summary>
/// One behaviour tree of an AI. Node holds the root as its first entry; it is a field so the reader
/// can fill it by ref.
/// </summary>
public class AIBehaviorTreeInfo
{
    public string Name;
    public bool Enabled;
    public bool AutoRestart;
    public List<AINodeInfo> Node = new List<AINodeInfo>();
}
