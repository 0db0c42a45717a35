/*
 * Top-level entry points that wrap one object or a list under property index 0 and read them back:
 * Serialize of a single value pairs with DeSerializeOne, and Serialize of a list pairs with
 * DeSerialize.
 */
using System.Collections.Generic;

namespace Assets.Game.Serialization
{
    public static class SerializeHelper
    {
        public static byte[] Serialize<T>(this T value) where T : ISerialize
        {
            var writer = new PropertyWriter();
            writer.Write(0, value);
            return writer.ToArray();
        }

        public static byte[] Serialize<T>(List<T> values) where T : ISerialize
        {
            var writer = new PropertyWriter();
            writer.WriteArray(0, values);
            return writer.ToArray();
        }

        public static T DeSerializeOne<T>(this byte[] bytes) where T : ISerialize, new()
        {
            return new PropertyReader(bytes).Read<T>(0);
        }

        public static List<T> DeSerialize<T>(byte[] bytes) where T : ISerialize, new()
        {
            var reader = new PropertyReader(bytes);
            return reader.ReadList<T>(0);
        }
    }
}
