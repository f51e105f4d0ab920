using System.IO;
using System.Security.Cryptography;
using System;

namespace Valnelix.Rest.Core.Helpers
{
    /// <summary>
    /// 
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Compute md5 hash of the file
        /// </summary>
        /// <param name="file">file path</param>
        /// <returns>md5 hash</returns>
        public static byte[] ComputeHash(string file)
        {
            using (var md5 = MD5.Create())
            {
                // File.OpenRead throws for a missing or inaccessible path. Both the hasher and the
                // file are disposed on return or exception.
                using (var stream = File.OpenRead(file))
                {
                    return md5.ComputeHash(stream);
                }
            }
        }

        /// <summary>
        /// Compute md5 hash of the file
        /// </summary>
        /// <param name="file">file path</param>
        /// <returns>md5 hash in string</returns>
        public static string ComputeHashString(string file)
        {
            var hash = ComputeHash(file);
            if (hash == null) return null;
            // An MD5 hash is 16 bytes, giving 32 lowercase hex digits. For example, bytes 0A FF
            // become "0aff".
            return BitConverter.ToString(hash).Replace("-", "").ToLower();
        }
    }
}
