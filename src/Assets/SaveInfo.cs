/*
 * Holds a saved game's counters, ball lists and joint and chain collections, and writes or reads
 * them as binary. Deserialize reads in the same order Serialize writes: four ints, joints, destroy
 * chains, balls, queued balls, then Seconds and Coins. The last two values are optional on read,
 * so a stream that ends after the queued balls still loads.
 */
using System.IO;
using Assets.Infos;
using UnityEngine;

namespace Assets
{
    public class SaveInfo : ISerialize
    {
        public int Version;
        public int FloorCount;
        public int BallCount;
        public int Score;
        public int Seconds;
        public int Coins;

        public BallJointCollection Joints;
        public ChainCollection DestroyChains;
        public SerializebleList<BallInfo> Balls;
        public SerializebleList<BallInfo> BallsInQueue;

        public SaveInfo()
        {
        }

        /// <summary>
        /// The parameters come in a different order from both the fields and the serialized layout,
        /// so match them by name.
        /// </summary>
        public SaveInfo(int floorCount, int ballCount, int version, int score,
                        SerializebleList<BallInfo> balls, SerializebleList<BallInfo> ballsInQueue,
                        BallJointCollection joints, ChainCollection destroyChains,int seconds,int coins)
        {
            Version = version;
            FloorCount = floorCount;
            BallCount = ballCount;
            Score = score;
            Balls = balls;
            BallsInQueue = ballsInQueue;
            Joints = joints;
            DestroyChains = destroyChains;
            Seconds = seconds;
            Coins = coins;
        }

        public void Serialize(BinaryWriter writer)
        {
            writer.Write(Version);
            writer.Write(FloorCount);
            writer.Write(BallCount);
            writer.Write(Score);

            // Each collection writes itself; all four must be non-null, or this throws.
            Joints.Serialize(writer);
            DestroyChains.Serialize(writer);
            Balls.Serialize(writer);
            BallsInQueue.Serialize(writer);

            writer.Write(Seconds);
            writer.Write(Coins);
        }

        public void Deserialize(BinaryReader reader)
        {
            Version = reader.ReadInt32();
            FloorCount = reader.ReadInt32();
            BallCount = reader.ReadInt32();
            Score = reader.ReadInt32();

            // New collections are created before reading, so any previous contents are replaced.
            Joints = new BallJointCollection();
            Joints.Deserialize(reader);
            DestroyChains = new ChainCollection();
            DestroyChains.Deserialize(reader);
            Balls = new SerializebleList<BallInfo>();
            Balls.Deserialize(reader);
            BallsInQueue = new SerializebleList<BallInfo>();
            BallsInQueue.Deserialize(reader);
            // Any failure while reading the two trailing values is swallowed, and any value not
            // yet read keeps its current value.
            try
            {
                // If the stream ends right after the queued balls, Seconds and Coins keep their
                // current values, which are 0 for an object built with the parameterless
                // constructor.
                if (reader.BaseStream.Length != reader.BaseStream.Position)
                {
                    Seconds = reader.ReadInt32();
                    Coins = reader.ReadInt32();
                }
            }
            catch
            {
                
            }
        }
    }
}
