/*
 * Holds one ball's id, position, type, velocity and floor flag, and writes and reads them in
 * binary.
 */
using System.IO;
using UnityEngine;

namespace Assets.Infos
{
    public class BallInfo : ISerialize
    {
        public int Id;

        public float X;

        public float Y;

        public BallType BallType;

        public float VelocityX;

        public float VelocityY;

        public bool IsFloor;

        public BallInfo()
        {

        }

        public void Serialize(BinaryWriter writer)
        {
            // Field order must match Deserialize: an int, two floats, one byte for BallType, two
            // floats and a bool, which is 22 bytes per ball. BallType values must fit in a byte.
            writer.Write(Id);
            writer.Write(X);
            writer.Write(Y);

            writer.Write((byte)BallType);
            writer.Write(VelocityX);
            writer.Write(VelocityY);
            writer.Write(IsFloor);
        }

        public void Deserialize(BinaryReader reader)
        {
            Id = reader.ReadInt32();
            X = reader.ReadSingle();
            Y = reader.ReadSingle();

            BallType = (BallType)reader.ReadByte();
            VelocityX = reader.ReadSingle();
            VelocityY = reader.ReadSingle();
            IsFloor = reader.ReadBoolean();
        }
    }
}
