namespace Assets.Game.Serialization
{
    /// <summary>
    /// An object written and read property by property with PropertyWriter and PropertyReader.
    /// </summary>
    public interface ISerialize
    {
        void Write(PropertyWriter writer);

        void Read(PropertyReader reader);
    }
}
