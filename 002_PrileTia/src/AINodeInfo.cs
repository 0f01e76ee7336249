using System.Collections.Generic;

/// <summary>
/// One node of a behaviour tree: the AINodes class to add, its parameters as read from the data
/// and its children in order.
/// </summary>
public class AINodeInfo
{
    public string ClassName;
    public List<AINodeInfo> NodeList = new List<AINodeInfo>();
    public Dictionary<string, string> Parm = new Dictionary<string, string>();
}
