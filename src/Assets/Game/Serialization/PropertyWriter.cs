/*
 * Builds the byte stream that PropertyReader parses: each Write puts the property index byte
 * first, then the value through BinaryWriter, into an in-memory stream that ToArray returns.
 * ISerialize objects write their own fields through the same writer, and collections are a count
 * followed by the items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Game.Serialization
{
    public class PropertyWriter
    {
        private readonly MemoryStream _stream;
        private readonly BinaryWriter _writer;

        public PropertyWriter()
        {
            _stream = new MemoryStream();
            _writer = new BinaryWriter(_stream);
        }

        /// <summary>
        /// Flushes pending bytes and returns a copy of everything written so far.
        /// </summary>
        public byte[] ToArray()
        {
            _writer.Flush();
            return _stream.ToArray();
        }

        /// <summary>
        /// Stored as its Euler angles through the Vector3 overload.
        /// </summary>
        public void Write(byte propertyIndex, Quaternion value)
        {
            Write(propertyIndex, value.eulerAngles);
        }

        /// <summary>
        /// Stored as ticks through the long overload, which writes the index byte once.
        /// </summary>
        public void Write(byte propertyIndex, DateTime value)
        {
            Write(propertyIndex, value.Ticks);
        }

        public void Write(byte propertyIndex, Vector3 value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value.x);
            _writer.Write(value.y);
            _writer.Write(value.z);
        }

        public void Write(byte propertyIndex, string value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        public void Write(byte propertyIndex, bool value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        public void Write(byte propertyIndex, int value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        public void Write(byte propertyIndex, byte value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        public void Write(byte propertyIndex, long value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        public void Write(byte propertyIndex, float value)
        {
            _writer.Write(propertyIndex);
            _writer.Write(value);
        }

        /// <summary>
        /// Writes an int32 count, 0 for null or 1 before the object, so
        /// PropertyReader.Read&lt;T&gt; can treat it as a list of at most one item.
        /// </summary>
        public void Write<T>(byte propertyIndex, T value)
            where T : ISerialize
        {
            _writer.Write(propertyIndex);
            if (value == null)
            {
                _writer.Write(0);
                return;
            }
            _writer.Write(1);
            value.Write(this);
        }

        /// <summary>
        /// Supports int, bool and byte, matching ReadValues. The type test runs per element, so any
        /// other type throws on the first element, after the index and count are already written.
        /// </summary>
        public void WriteValues<T>(byte propertyIndex, IList<T> values)
            where T : struct
        {
            _writer.Write(propertyIndex);
            _writer.Write(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                if (typeof(T) == typeof(int))
                {
                    _writer.Write((int)(object)values[i]);
                    continue;
                }

                if (typeof(T) == typeof(bool))
                {
                    _writer.Write((bool)(object)values[i]);
                    continue;
                }

                if (typeof(T) == typeof(byte))
                {
                    _writer.Write((byte)(object)values[i]);
                    continue;
                }

                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counterpart of ReadList, ReadArray and ReadListTo: a count, then each item's own fields,
        /// with no index per item.
        /// </summary>
        public void WriteArray<T>(byte propertyIndex, IList<T> values)
            where T : ISerialize
        {
            _writer.Write(propertyIndex);
            _writer.Write(values.Count);
            for (int i = 0; i < values.Count; i++)
            {
                values[i].Write(this);
            }
        }
    }
}
