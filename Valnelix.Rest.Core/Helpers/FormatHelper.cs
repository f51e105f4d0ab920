/*
 * Adds an extension method on long that turns a byte count into text scaled by powers of 1024.
 */
using System;

namespace Valnelix.Rest.Core.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class FormatHelper
    {
        /// <summary>
        /// Format datasize
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
        public static string FormatDataSize(this long byteCount)
        {
            // Negative counts give "Unknown". Zero is handled on its own because the logarithm of
            // 0 is undefined, and it prints "0B" with no space.
            if (byteCount < 0) return "Unknown";
            string[] suffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            if (byteCount == 0)
                return "0" + suffixes[0];
            var bytes = Math.Abs(byteCount);
            // For 1536 bytes the base-1024 logarithm is about 1.06, so place is 1, and 1536 / 1024
            // = 1.5 prints as "1.50 KB".
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            return string.Format("{0:0.00} {1}", (Math.Sign(byteCount) * num), suffixes[place]);
        }
    }
}
