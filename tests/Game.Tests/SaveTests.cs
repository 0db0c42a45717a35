/*
 * Coins written in one isolated run are read back in a second run on the same data folder.
 * Flipping one bit of the stored signature makes LoadSignature return false, while the coins
 * loaded earlier stay 1234.
 */
using System;
using Assets.Helpers;
using CodeStage.AntiCheat.ObscuredTypes;
using Xunit;

namespace Game.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SignedSaveKeepsCoinsAcrossRestartsAndRefusesATamperedCopy()
        {
            var data = Isolated.NewDataFolder();
            Isolated.Run(() => SecurePrefs.SecureItems.ChangeCoins(1234), data);
            Isolated.Run(() =>
            {
                Assert.Equal(1234, GameCenterHelper.GetCoins());
                var signature = Convert.FromBase64String(ObscuredPrefs.GetString("Signature"));
                // Flips the lowest bit of byte 4 of the decoded signature.
                signature[4] ^= 1;
                Assert.False(SecurePrefs.SecureItems.LoadSignature(Convert.ToBase64String(signature)));
                Assert.Equal(1234, GameCenterHelper.GetCoins());
            }, data);
        }
    }
}
