/*
 * Protobuf form of one AI node: its class name, its child nodes (nested the same way), and its
 * parameters as name-value strings.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace EndGodsDataModels
{
    [ProtoContract]
    public class AINodeInfo
    {
        [ProtoMember(1)]
        public string ClassName;

        [ProtoMember(2)]
        public List<AINodeInfo> NodeList = new List<AINodeInfo>();

        [ProtoMember(3)]
        public Dictionary<string, string> Parm = new Dictionary<string, string>();
    }
}
