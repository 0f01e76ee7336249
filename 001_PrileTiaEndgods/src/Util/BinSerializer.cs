using System;
using System.IO;
using PrileTia.Endgods.Domain;

namespace PrileTia.Endgods.Util
{
    /// <summary>
    /// Symmetric binary codec for the wire messages. Made with no buffer it writes; made with a
    /// buffer it reads. Each Serialize call either writes the value or overwrites it with the
    /// value read, so one list of calls serves both directions. Values are little-endian, the
    /// same layout BinaryWriter gives.
    /// </summary>
    public class BinSerializer : IDisposable
    {
        private readonly SerializerMode _mode;
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;
        private readonly BinaryReader _reader;

        public BinSerializer()
        {
            _mode = SerializerMode.Write;
            _stream = new MemoryStream();
            _writer = new BinaryWriter(_stream);
        }

        public BinSerializer(byte[] buffer)
        {
            _mode = SerializerMode.Read;
            _stream = new MemoryStream(buffer, false);
            _reader = new BinaryReader(_stream);
        }

        /// <summary>
        /// The bytes written so far, or the whole buffer in read mode.
        /// </summary>
        public byte[] GetBuffer()
        {
            if (_writer != null)
                _writer.Flush();

            return _stream.ToArray();
        }

        #region Serialize

        public void Serialize(ref byte value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadByte();
        }

        public void Serialize(ref bool value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadBoolean();
        }

        public void Serialize(ref ushort value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadUInt16();
        }

        public void Serialize(ref int value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadInt32();
        }

        public void Serialize(ref uint value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadUInt32();
        }

        public void Serialize(ref float value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value);
            else
                value = _reader.ReadSingle();
        }

        /// <summary>
        /// Eight bytes from DateTime.ToBinary, which keeps the ticks and the kind.
        /// </summary>
        public void Serialize(ref DateTime value)
        {
            if (_mode == SerializerMode.Write)
                _writer.Write(value.ToBinary());
            else
                value = DateTime.FromBinary(_reader.ReadInt64());
        }

        /// <summary>
        /// A presence byte, then the date only when there is one.
        /// </summary>
        public void Serialize(ref DateTime? value)
        {
            bool hasValue = value.HasValue;
            Serialize(ref hasValue);

            if (!hasValue)
            {
                value = null;
                return;
            }

            DateTime date = value.GetValueOrDefault();
            Serialize(ref date);
            value = date;
        }

        /// <summary>
        /// X, Y then Z, as the messages that write the components one by one.
        /// </summary>
        public void Serialize(ref Vector3D value)
        {
            Serialize(ref value.X);
            Serialize(ref value.Y);
            Serialize(ref value.Z);
        }

        /// <summary>
        /// An enum travels as its underlying integer type, so a byte enum takes one byte and a
        /// uint flags enum four.
        /// </summary>
        public void SerializeEnum<T>(ref T value) where T : struct
        {
            var underlying = System.Enum.GetUnderlyingType(typeof(T));
            var size = System.Runtime.InteropServices.Marshal.SizeOf(underlying);

            if (_mode == SerializerMode.Write)
            {
                var raw = Convert.ToInt64(Convert.ChangeType(value, underlying));
                switch (size)
                {
                    case 1:
                        _writer.Write((byte)raw);
                        break;
                    case 2:
                        _writer.Write((ushort)raw);
                        break;
                    case 4:
                        _writer.Write((uint)raw);
                        break;
                    default:
                        _writer.Write(raw);
                        break;
                }
            }
            else
            {
                long raw;
                switch (size)
                {
                    case 1:
                        raw = underlying == typeof(sbyte) ? (long)(sbyte)_reader.ReadByte() : _reader.ReadByte();
                        break;
                    case 2:
                        raw = underlying == typeof(short) ? (long)_reader.ReadInt16() : _reader.ReadUInt16();
                        break;
                    case 4:
                        raw = underlying == typeof(int) ? (long)_reader.ReadInt32() : _reader.ReadUInt32();
                        break;
                    default:
                        raw = _reader.ReadInt64();
                        break;
                }

                value = (T)System.Enum.ToObject(typeof(T), raw);
            }
        }

        #endregion

        public void Dispose()
        {
            if (_writer != null)
                _writer.Dispose();

            if (_reader != null)
                _reader.Dispose();

            _stream.Dispose();
        }
    }
}
