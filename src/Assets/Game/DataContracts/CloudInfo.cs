/*
 * Holds two byte lists that are serialized under property indices 0 and 1; Read and Write must
 * keep using the same indices for stored data to round-trip.
 */
using System.Collections.Generic;
using Assets.Game.Serialization;

namespace Assets.Game.DataContracts
{
    public class CloudInfo : ISerialize
    {
        public List<byte> LoadBytes;
        public List<byte> Signature;

        public void Read(PropertyReader reader)
        {
            LoadBytes = reader.ReadValues<byte>(0);
            Signature = reader.ReadValues<byte>(1);
        }

        public void Write(PropertyWriter writer)
		{
			writer.WriteValues<byte>(0, LoadBytes);
			writer.WriteValues<byte>(1, Signature);
        }
    }
}
