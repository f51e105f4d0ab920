/*
 * Checks PWZip against real archives in a throwaway temp folder. One test round-trips two files
 * through a password-protected zip with a comment and shows that a wrong password throws. The
 * other builds a streamed archive directly with SharpZipLib's ZipOutputStream and checks that
 * PWZip can extract it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using Valnelix.Util;
using Xunit;

namespace Valnelix.Tests.Util
{
    public class PWZipTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, and
        /// Dispose removes it afterwards.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "pwzip_" + Guid.NewGuid().ToString("N"));

        public PWZipTests() { Directory.CreateDirectory(_dir); }

        /// <summary>
        /// Cleanup errors are swallowed so they cannot hide a test's real result.
        /// </summary>
        public void Dispose() { try { Directory.Delete(_dir, true); } catch { } }

        // As PWBackup does: the folder's files go into a password-protected zip and come back out.
        [Fact]
        public void FolderZippedWithPasswordExtractsToSameFiles_WrongPasswordFails()
        {
            string src = Directory.CreateDirectory(Path.Combine(_dir, "src")).FullName;
            File.WriteAllText(Path.Combine(src, "a.db3"), "database bytes");
            File.WriteAllBytes(Path.Combine(src, "b.bin"), new byte[] { 0, 1, 2, 255 });
            var files = new List<string>(Directory.GetFiles(src));
            string zip = Path.Combine(_dir, "backup.zip");

            PWZip.CreateNewZipFile(zip, files, "comment", "s3cret");

            Assert.Equal("comment", PWZip.ReadZipComment(zip));
            var dst = Directory.CreateDirectory(Path.Combine(_dir, "dst"));
            // The same password must give back both files byte for byte, including the non-text
            // bytes.
            List<string> extracted = PWZip.ExtractZipFile(new FileInfo(zip), dst, false, "s3cret");
            Assert.Equal(2, extracted.Count);
            Assert.Equal("database bytes", File.ReadAllText(Path.Combine(dst.FullName, "a.db3")));
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(dst.FullName, "b.bin")));

            var bad = Directory.CreateDirectory(Path.Combine(_dir, "bad"));
            // A separate target folder keeps a partial failed extraction from touching the good
            // output.
            Assert.ThrowsAny<Exception>(() => PWZip.ExtractZipFile(new FileInfo(zip), bad, false, "wrong"));
        }

        /// <summary>
        /// Reporting CanSeek as false stops ZipOutputStream from seeking back to patch entry
        /// headers. It then writes sizes and CRC after the data instead.
        /// </summary>
        private class NoSeekStream : MemoryStream { public override bool CanSeek { get { return false; } } }

        // An archive written in streaming mode (sizes after the data) with a file in a subfolder
        // that has no entry of its own.
        [Fact]
        public void StreamedArchiveWithFileInSubfolderExtracts()
        {
            var ms = new NoSeekStream();
            using (var zo = new ZipOutputStream(ms))
            {
                // The archive has no entry for "sub" itself, so extraction has to create that
                // folder on its own.
                zo.PutNextEntry(new ZipEntry("sub/c.txt"));
                zo.Write(new byte[] { 97, 98, 99 }, 0, 3);
            }
            string zip = Path.Combine(_dir, "s.zip");
            File.WriteAllBytes(zip, ms.ToArray());
            var dst = Directory.CreateDirectory(Path.Combine(_dir, "dst"));
            // Passing null means no password. The single returned path is the extracted c.txt.
            Assert.Single(PWZip.ExtractZipFile(new FileInfo(zip), dst, false, null));
            Assert.Equal("abc", File.ReadAllText(Path.Combine(dst.FullName, "sub", "c.txt")));
        }
    }
}
