using System.Collections.Generic;
using ProtoBuf;

namespace EndGodsDataModels
{
    /// <summary>
    /// Binary form of an AI definition, read from a stream of length-prefixed records.
    /// </summary>
    [ProtoContract]
    public class AIInfo
    {
        [ProtoMember(1)]
        public int id;

        [ProtoMember(2)]
        public List<AIBehaviorTreeInfo> behaviorTree = new List<AIBehaviorTreeInfo>();
    }
}
