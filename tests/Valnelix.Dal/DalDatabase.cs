using System;
using System.IO;
using Valnelix.Dal;
using Xunit;

namespace Valnelix.Tests.Dal
{
    /// <summary>
    /// Opens a temporary copy of the built template DB/empty.db3 the way the program sets the Dal
    /// up (PWValnelix.PreinitClasses, then InitClasses). The Dal keeps one static connection, so
    /// every Dal test runs in this one collection, one at a time.
    /// </summary>
    [CollectionDefinition("Valnelix.Dal", DisableParallelization = true)]
    public class DalCollection { }

    internal static class DalDatabase
    {
        /// <summary>The template the Valnelix.Dal build writes to bin/&lt;Configuration&gt;/DB/empty.db3.</summary>
        public static string Template
        {
            get
            {
                string bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
                foreach (string conf in new[] { "Debug", "Release" })
                {
                    string path = Path.Combine(bin, conf, "DB", "empty.db3");
                    if (File.Exists(path)) return path;
                }
                throw new FileNotFoundException("DB/empty.db3 not built", bin);
            }
        }

        public static string Copy()
        {
            string file = Path.Combine(Path.GetTempPath(), "valnelix-dal-" + Guid.NewGuid().ToString("N") + ".db3");
            File.Copy(Template, file);
            return file;
        }

        /// <summary>Opens the file as the program does and returns the version PreinitClasses read.</summary>
        public static string Open(string file)
        {
            string version = PWValnelix.PreinitClasses(file, "en", null);
            PWValnelix.InitClasses((cnt, msg) => 0);
            PWApplianceLog.ClearCache(); // day logs of another test's file
            return version;
        }

        public static void Close()
        {
            PWClassObject.CloseDataSource();
        }

        /// <summary>Closes the data source and removes the test's files.</summary>
        public static void Close(params string[] files)
        {
            Close();
            foreach (string f in files)
                File.Delete(f);
        }
    }
}
