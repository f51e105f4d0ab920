/*
 * Provides static helpers that write strings to streams in an encoding chosen by language,
 * sanitize names and paths, create, copy, move and delete files and directory trees, and parse
 * INI-style files. INI parsing passes each key/value line to a caller's callback. Most operations
 * catch exceptions and report failure through a bool result. The two CopyAll overloads rethrow
 * only when pvStopOnError is set. DeleteAll empties a directory's files through DeleteAllFiles
 * before it recurses into and deletes each subdirectory, and it leaves the top directory in place.
 */
using System.IO;
using System.IO.Compression;
using System;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;

namespace Valnelix.Util
{
    public static class PWFile
    {
        /// <summary>
        /// Returns the number of bytes written, not characters: "é" writes 2 bytes and returns 2.
        /// The constructor's BOM flag only affects GetPreamble, so GetBytes adds no byte-order
        /// mark.
        /// </summary>
        public static int WriteUTFString(Stream strm, string s)
        {
            byte[] data = new UTF8Encoding(true).GetBytes(s);
            strm.Write(data, 0, data.Length);
            return data.Length;
        }

        public static int WriteShiftJisString(Stream strm, string s)
        {
            Encoding shiftJIS = Encoding.GetEncoding("shift-jis");
            byte[] data = shiftJIS.GetBytes(s);
            strm.Write(data, 0, data.Length);
            return data.Length;
        }

        /// <summary>
        /// Only the exact code "ja" selects Shift-JIS. Any other value, including "JA", "ja-JP" or
        /// null, falls back to UTF-8.
        /// </summary>
        public static int WriteEncodedString(Stream strm, string s, string language)
        {
            if (language == "ja")
            {
                return WriteShiftJisString(strm, s);
            }
            return WriteUTFString(strm, s);
        }

        /// <summary>
        /// Reads the whole stream from offset 0, whatever the current position is, and then puts
        /// the position back. The stream must therefore be seekable, and its length is cast to int
        /// for the read.
        /// </summary>
        static private byte[] StreamToByteArray(Stream pvStream)
        {
            long pos = pvStream.Position;
            pvStream.Position = 0;

            byte[] data = new byte[pvStream.Length];

            pvStream.Read(data, 0, (int)pvStream.Length);

            pvStream.Position = pos;

            return data;
        }

        /// <summary>
        /// Replaces backslash, slash, colon and semicolon with an underscore, so "a/b:c" becomes
        /// "a_b_c". Other characters are left as they are.
        /// </summary>
        static public string CleanName(string name)
        {
            string removedchars = "\\/:;";
            foreach (char c in removedchars)
            {
                name = name.Replace(c, '_');
            }
            return name;
        }

        static public string CorrectPath(string path)
        {
            return path.Replace('/', '\\');
        }

        /// <summary>
        /// Returns its argument unchanged so calls can be nested. CreateDirectory also creates any
        /// missing parent directories.
        /// </summary>
        static public string CreatePath(string path)
        {
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        static public DirectoryInfo CreatePath(DirectoryInfo dir, string path)
        {
            // FullName and path are joined with no separator added, so path must start with one.
            // "C:\data" plus "\logs" gives "C:\data\logs".
            return new DirectoryInfo(CreatePath(dir.FullName + path));
        }

        /// <summary>
        /// Copies a directory
        /// </summary>
        /// <param name="source"></param>
        /// <param name="target"></param>
		static public void CopyAll(DirectoryInfo source, DirectoryInfo target, string[] pvExcludeDirNames, bool pvStopOnError)
        {
            // Existing target files are overwritten. A failed file copy is skipped unless
            // pvStopOnError is true.
            foreach (FileInfo fi in source.GetFiles())
            {
                try
                {
                    fi.CopyTo(Path.Combine(target.ToString(), fi.Name), true);
                }
                catch (Exception exc)
                {
                    if (pvStopOnError)
                        throw exc;
                }
            }

            foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
            {
                // A subdirectory that is the target itself (compared case-insensitively) is
                // skipped. This keeps a copy into a folder inside the source from recursing into
                // its own output.
                bool lvExclude = (diSourceSubDir.FullName.ToLower() == target.FullName.ToLower());
                foreach (string lvDirName in pvExcludeDirNames)
                {
                    if (lvDirName.ToLower() == diSourceSubDir.Name.ToLower())
                        lvExclude = true;
                }
                if (!lvExclude)
                {
                    DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
                    // Passes an empty exclusion list, so pvExcludeDirNames only filters the first
                    // level of subdirectories.
                    CopyAll(diSourceSubDir, nextTargetSubDir, new string[] { }, pvStopOnError);
                }
            }
        }

        /// <summary>
        /// Removes everything inside pvDir but not pvDir itself. A subdirectory that fails to
        /// delete is skipped silently.
        /// </summary>
        static public void DeleteAll(DirectoryInfo pvDir)
        {
            DeleteAllFiles(pvDir);

            if (!pvDir.Exists)
                return;

            foreach (DirectoryInfo diSourceSubDir in pvDir.GetDirectories())
            {
                try
                {
                    // The attributes are cleared so that a read-only flag does not block the
                    // recursive delete.
                    diSourceSubDir.Attributes = FileAttributes.Normal;
                    DeleteAll(diSourceSubDir);
                    diSourceSubDir.Delete(true);
               }
                catch { }
            }
        }

		static public void CopyAll(string sourceDirectory, string targetDirectory, string[] pvExcludeDirNames, bool pvStopOnError)
		{
            try
            {
                // The target is created first so that the DirectoryInfo overload can copy files
                // straight into it.
                CreatePath(targetDirectory);
                DirectoryInfo diSource = new DirectoryInfo(sourceDirectory);
                DirectoryInfo diTarget = new DirectoryInfo(targetDirectory);
                CopyAll(diSource, diTarget, pvExcludeDirNames, pvStopOnError);
            }
            catch (Exception e)
            {
                if (pvStopOnError)
                    throw e;
            }
		}

        static public bool Copy(string srcfile, string dstfile)
        {
            try
            {
                // The destination is removed before the source is checked. A missing source
                // therefore still deletes dstfile and then returns false.
                Delete(dstfile);
                if (!File.Exists(srcfile)) return false;
                File.Copy(srcfile, dstfile);
                return true;
            }
            catch { }
            return false;
        }

		static public bool Move(string srcfile, string dstfile, bool overwrite)
		{
			try
			{
                // Paths that are exactly the same string count as a successful move. Without
                // overwrite, an existing destination makes File.Move throw, and the method returns
                // false.
                if (srcfile == dstfile) return true;
                if (!File.Exists(srcfile)) return false;
				if (overwrite && File.Exists(dstfile))
					Delete(dstfile);
				File.Move(srcfile, dstfile);
				return true;
			}
			catch {}
			return false;
		}

        static public bool Delete(string file)
        {
            try
            {
                // A file that is already absent counts as deleted. False is returned only when the
                // delete itself throws.
                if (!File.Exists(file))
                    return true;
                File.Delete(file);
                return true;
            }
            catch { }
            return false;
        }

        static private void DeleteAllFiles(DirectoryInfo pvDir)
        {
            if (!pvDir.Exists)
                return;

            foreach (FileInfo fi in pvDir.GetFiles())
            {
                try
                {
                    // Attributes are reset to Normal so read-only files can be deleted. Failures
                    // on single files are ignored.
                    fi.Attributes = FileAttributes.Normal;
                    fi.Delete();
                }
                catch { }
            }
        }

        /// <summary>
        /// Returning false from the handler stops ParseIni, which then returns false.
        /// </summary>
        public delegate bool IniLineHandler(string section, string arg, string par, object tag);

        /// <summary>
        /// Lines before any header fall under section "main", and blank lines are skipped. Returns
        /// false for a null, empty or missing file, a rejecting handler, or any exception, and true
        /// once every line has been handled.
        /// </summary>
        public static bool ParseIni(string file, IniLineHandler handler, object tag)
        {
            if (file == null) return false;
            if (file.Length == 0) return false;
            if (!File.Exists(file)) return false;
            try
            {
                string[] arrtxt = File.ReadAllLines(file);
                string section = "main";
                string[] args;
                foreach (string line in arrtxt)
                {
                    string ln = line.Trim();
                    if (ln.Length > 0)
                    {
                        if (ln.StartsWith("["))
                        {
                            if (ln.EndsWith("]"))
                            { 
                                // "[net]" gives section "net". The name is neither trimmed nor
                                // lower-cased. A line that starts with "[" but lacks "]" is
                                // skipped and keeps the previous section.
                                section = ln.Substring(1, ln.Length - 2);
                            }
                            continue;
                        }
                        // Only the first "=" separates key from value; any later "=" stays in the
                        // value, e.g. "a=b=c" gives value "b=c". The key is lower-cased but not
                        // trimmed, so "Key = v" yields key "key ".
                        args = ln.Split(new char[] { '=' }, 2);
                        ln = args[0].ToLower();
                        // Quotes and spaces are trimmed from both ends of the value, so "\"x y\" "
                        // gives x y. A line without "=" passes an empty value.
                        string val = ((args.Length > 1) ? args[1].Trim(new char[] { '\'', '"', ' ' }) : "");
                        if (!handler(section, ln, val, tag))
                            return false;
                    }
                }
                return true;
            }
            catch (Exception ) { }
            return false;
        }
    }
}
