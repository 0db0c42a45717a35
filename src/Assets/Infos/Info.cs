/*
 * Binary serialization helpers. JoinInfo writes and reads an Id and an IsFloor pair in a fixed
 * order. SerializebleList<T> writes a count followed by each item. On read it creates that many
 * items with new T() and lets each item read its own fields. ScoreInfo only holds a name and a
 * value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Assets;
using UnityEngine;
using Random = System.Random;

namespace Assets.Infos
{
    [Serializable]
    public class JoinInfo : ISerialize
    {
        public int Id;
        public bool IsFloor;
        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Id);
            writer.Write(IsFloor);
        }

        /// <summary>
        /// Fields must be read in the same order Serialize wrote them: Int32 first, then Boolean.
        /// </summary>
        public void Deserialize(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            IsFloor = reader.ReadBoolean();
        }
    }

    public class ScoreInfo
    {
        public string UserName;
        public double Value;
    }


    /// <summary>
    /// The new() constraint is what lets Deserialize create empty items to fill; reading appends to
    /// whatever the list already holds rather than replacing it.
    /// </summary>
    public class SerializebleList<T> : List<T> where T: ISerialize,new()
    {
        public SerializebleList()
        {

        }

        public SerializebleList(List<T> list)
        {
            AddRange(list);
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Count);
            foreach (var item in this)
            {
                item.Serialize(writer);
            }
        }

        public void Deserialize(BinaryReader reader)
        {
            var count = reader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                T item = new T();
                item.Deserialize(reader);
                Add(item);
            }
        }
    }
}
