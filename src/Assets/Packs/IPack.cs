namespace Assets.Packs
{
    /// <summary>
    /// A realm theme: Apply sets its colours, background and ball physics.
    /// </summary>
    public interface IPack
    {
        int PackId { get; }

        void Apply();
    }
}
