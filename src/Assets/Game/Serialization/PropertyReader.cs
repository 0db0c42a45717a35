/*
 * Reads back, in order, the byte stream that PropertyWriter produces. Each value is preceded by a
 * one-byte property index, which CheckPropertyIndex compares with the index the caller expects,
 * throwing NotSupportedException on a mismatch. Reads must therefore follow the same order and
 * indexes as the writes. Collections are an int32 count followed by the items, and ISerialize
 * objects read their own fields through this same reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Assets.Game.Serialization
{
    /// <summary>
    /// Serialize/Deserialize Helper
    /// </summary>
    public class PropertyReader
    {
        private readonly MemoryStream _stream;
        private readonly BinaryReader _reader;

        public PropertyReader(byte[] bytes)
        {
            _stream = new MemoryStream(bytes);
            _reader = new BinaryReader(_stream);
        }

        /// <summary>
        /// Consumes the index byte and stops the read if the stream is not at the expected
        /// property; the byte is consumed even on a mismatch.
        /// </summary>
        private void CheckPropertyIndex(byte propertyIndex)
        {
            var index = _reader.ReadByte();
            if (index != propertyIndex)
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Reads an int32 count, then that many values; a count of 0 gives an empty list.
        /// </summary>
        private List<int> ReadIntValues()
        {
            var length = _reader.ReadInt32();
            var list = new List<int>();
            for (int i = 0; i < length; i++)
            {
                list.Add(_reader.ReadInt32());
            }
            return list;
        }

        private List<bool> ReadBoolValues()
        {
            var length = _reader.ReadInt32();
            var list = new List<bool>();
            for (int i = 0; i < length; i++)
            {
                list.Add(_reader.ReadBoolean());
            }
            return list;
        }

        private List<byte> ReadByteValues()
        {
            var length = _reader.ReadInt32();
            var list = new List<byte>();
            for (int i = 0; i < length; i++)
            {
                list.Add(_reader.ReadByte());
            }
            return list;
        }

        /// <summary>
        /// Only int, bool and byte are supported. The index is checked before the type, so an
        /// unsupported T still consumes the index byte before throwing.
        /// </summary>
        public List<T> ReadValues<T>(byte propertyIndex)
            where T : struct
        {
            CheckPropertyIndex(propertyIndex);

            if (typeof (T) == typeof (int))
            {
                return ReadIntValues() as List<T>;
            }

            if (typeof (T) == typeof (bool))
            {
                return ReadBoolValues() as List<T>;
            }

            if (typeof (T) == typeof (byte))
            {
                return ReadByteValues() as List<T>;
            }

            throw new NotSupportedException();
        }

        public T[] ReadArray<T>(byte propertyIndex) 
            where T : ISerialize, new()
        {
            return ReadList<T>(propertyIndex).ToArray();
        }

        /// <summary>
        /// Reads into existing items in place instead of creating them. The list must already hold
        /// at least the stored count, and any items beyond it are left unchanged.
        /// </summary>
        public void ReadListTo<T>(byte propertyIndex, List<T> list) where T : ISerialize
        {
            CheckPropertyIndex(propertyIndex);
            var count = _reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                list[i].Read(this);
            }
         }

        public List<T> ReadList<T>(byte propertyIndex) where T : ISerialize, new()
        {
            CheckPropertyIndex(propertyIndex);

            var items = new List<T>();

            var count = _reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                var item = new T();
                item.Read(this);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Pairs with PropertyWriter.Write&lt;T&gt;, which stores a count of 0 or 1: 0 gives
        /// default(T), and 1 gives the read object.
        /// </summary>
        public T Read<T>(byte propertyIndex)
            where T : ISerialize, new()
        {
            var objects = ReadList<T>(propertyIndex);
            if (objects.Count == 0)
            {
                return default(T);
            }
            return objects[0];
        }

        /// <summary>
        /// Stored as three Euler angles in degrees, so the rotation is rebuilt from the angles
        /// rather than from its original components.
        /// </summary>
        public Quaternion ReadQuaternion(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return Quaternion.Euler(new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle()));
        }

        /// <summary>
        /// Stored as ticks only, so the DateTimeKind comes back as Unspecified.
        /// </summary>
        public DateTime ReadDateTime(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return new DateTime(_reader.ReadInt64());
        }

        public Vector3 ReadVector3(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return new Vector3(_reader.ReadSingle(), _reader.ReadSingle(), _reader.ReadSingle());
        }

        /// <summary>
        /// A length-prefixed string as written by BinaryWriter.
        /// </summary>
        public string ReadString(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadString();
        }

        public bool ReadBool(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadBoolean();
        }

        public int ReadInt(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadInt32();
        }

        public byte ReadByte(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadByte();
        }

        public long ReadLong(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadInt64();
        }

        public float ReadFloat(byte propertyIndex)
        {
            CheckPropertyIndex(propertyIndex);
            return _reader.ReadSingle();
        }
    }
}
