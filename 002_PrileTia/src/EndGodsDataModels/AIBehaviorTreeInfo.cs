/*
 * Protobuf form of one named behaviour tree: whether it is enabled, whether it restarts on its
 * own, and its top-level nodes.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace EndGodsDataModels
{
    [ProtoContract]
    public class AIBehaviorTreeInfo
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public bool Enabled;

        [ProtoMember(3)]
        public bool AutoRestart;

        [ProtoMember(4)]
        public List<AINodeInfo> Node = new List<AINodeInfo>();
    }
}
