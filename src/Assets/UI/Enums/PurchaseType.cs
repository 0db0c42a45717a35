using System;

namespace Assets.UI.Enums
{
    /// <summary>
    /// Store products. The names are the store's product ids; the bits are kept as one byte in
    /// the signed save.
    /// </summary>
    [Flags]
    public enum PurchaseType : byte
    {
        mbdisableads = 1,
        mbbuy1500 = 2,
        mbbuy5000 = 4,
        mbbuy25000 = 8,
        mbbuy50000 = 16
    }
}
