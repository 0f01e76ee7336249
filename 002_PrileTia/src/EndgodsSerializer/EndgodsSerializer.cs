using System;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;

namespace EndgodsSerializer
{
    /// <summary>
    /// Serializer for the EndGodsDataModels forms. The model knows those types up front, as a
    /// precompiled model would, and is built once for all instances.
    /// </summary>
    public class EndgodsSerializer
    {
        static RuntimeTypeModel _model;

        static TypeModel Model
        {
            get
            {
                if (_model == null)
                {
                    RuntimeTypeModel model = RuntimeTypeModel.Create("EndgodsSerializer");
                    model.Add(typeof(EndGodsDataModels.AIInfo), true);
                    model.Add(typeof(EndGodsDataModels.AIBehaviorTreeInfo), true);
                    model.Add(typeof(EndGodsDataModels.AINodeInfo), true);
                    model.CompileInPlace();
                    _model = model;
                }
                return _model;
            }
        }

        /// <summary>
        /// Reads the next length-prefixed record of the given type into value (or a new object);
        /// returns null once the stream has no more records.
        /// </summary>
        public object DeserializeWithLengthPrefix(Stream source, object value, Type type, PrefixStyle style, int fieldNumber)
        {
            return Model.DeserializeWithLengthPrefix(source, value, type, style, fieldNumber);
        }
    }
}
