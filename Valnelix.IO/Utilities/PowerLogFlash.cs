namespace Valnelix.IO.Utilities
{
    /// <summary>
    /// Helper class for converting blocknumbers to flash addresses and vice versa.
    /// </summary>
    public static class PowerLogFlash
    {
        /// <summary>
        /// Converts a block number to corresponding (start) address in flash.
        /// </summary>
        /// <param name="pvBlockNumber">The block number.</param>
        /// <returns>Flash address as seen in a circle plus/stealth.</returns>
        public static uint BlockNumberToFlashAddress(ushort pvBlockNumber)
        {
            // Each block is 8 address units from a base of 278528. For example, block 2 maps to
            // 278528 + 16 = 278544.
            return 278528 + (uint)pvBlockNumber * 8;
        }

        /// <summary>
        /// Converts a flash address to corresponding block number in flash.
        /// </summary>
        /// <param name="pvFlashAddress">The flash address.</param>
        /// <returns>The block number.</returns>
        public static ushort FlashAddressToBlockNumber(uint pvFlashAddress)
        {
            // Addresses below 278528 wrap around in uint arithmetic and give a meaningless block
            // number. Addresses inside a block round down to that block.
            return (ushort)((pvFlashAddress - 278528) / 8);
        }
    }
}
