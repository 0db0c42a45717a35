using System.IO;

namespace Assets.Infos
{
    /// <summary>
    /// A piece of the saved game written field by field in the binary save.
    /// </summary>
    public interface ISerialize
    {
        void Serialize(BinaryWriter writer);

        void Deserialize(BinaryReader reader);
    }
}
