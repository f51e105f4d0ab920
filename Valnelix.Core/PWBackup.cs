/*
 * Creates and restores .plu backup archives of the database file together with the XML files in
 * the ModBus configuration folder. SaveBackup collects its inputs into static fields and runs
 * compression on one background thread. The zip comment holds a description, the number 1 and the
 * database version as hex Unix seconds, and the password is built from that same version value.
 * RestoreBackup reads the comment back to check the version, reuses the stored hex field as the
 * password, moves the current database aside, extracts, and routes each file by extension.
 * Progress from the zip library is forwarded to subscribers of onProgress.
 */
using System;
using System.Collections.Generic;
using System.IO;

using System.Threading;

using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.Util;

namespace Valnelix.Core
{
    public class PWBackup
    {
        public static string SYTERIO_FILE_DESCRIPTION;
        public static string SYTERIO_FILE_EXTENTION = ".plu";

        public static void Init()
        {
            // CreateBackupComment calls this every time, so the description always uses the
            // current translation.
            SYTERIO_FILE_DESCRIPTION = PWTranslate.T("{Valnelix Source - Backup File}");
        }

        /// <summary>
        /// Converts the timestamp to Unix seconds and returns it as hex text, which serves as the
        /// zip password.
        /// </summary>
        internal static string CreatePass(DateTime timestamp)
        {
            return PWBin.UInt32ToHexString((uint)PWFormat.UtcDateTimeToUnixDateSeconds(timestamp));
        }
        internal static string CreateBackupComment()
        {
            Init();
            // Layout: the description and local time, then the separator \n\r\n\r, then two hex
            // fields (1, then the database version in Unix seconds). CheckBackup reads these
            // fields back as 8 characters each.
            string comment = string.Format("{0}: {1:yyyy.MM.dd_HHmm}", SYTERIO_FILE_DESCRIPTION, DateTime.Now);
            comment += "\n\r\n\r";
            comment += PWBin.UInt32ToHexString(1);
            comment += PWBin.UInt32ToHexString((uint)PWFormat.UtcDateTimeToUnixDateSeconds(PWSettings.DatabaseVersion));
            return comment;
        }
        /// <summary>
        /// Validates a backup file and returns its 8-character version field. RestoreBackup passes
        /// that field on as the zip password.
        /// </summary>
        internal static string CheckBackup(string plufilename)
        {
            if (File.Exists(plufilename) == false)
            {
                throw new PWException(PWTranslate.T("{The file is not a valid Valnelix Source backup file}"));
            }
            string comment = PWZip.ReadZipComment(plufilename);
            // A comment that begins with the separator carries no description and is rejected.
            if (comment.IndexOf("\n\r\n\r") == 0)
            {
                throw new PWException(PWTranslate.T("{The file is not a valid Valnelix Source backup file}"));
            }
            comment = comment.Substring(comment.IndexOf("\n\r\n\r") + 4);
            uint a = PWBin.HexStringToUInt32(comment.Substring(0, 8));
            string sdt = comment.Substring(8, 8);
            DateTime dt = PWBin.HexStringToTimeStampDateTime(sdt).Value;
            // A backup whose version is later than the installed database version is refused. An
            // equal or older version passes.
            if (PWSettings.DatabaseVersion.CompareTo(dt) < 0)
            {
                throw new PWException(PWTranslate.T("{The backup was created with a newer version than the installed version of Valnelix Source.}"));
            }
            return sdt;
        }

        #region backup restore

        public static string CreateFilename(string name)
        {
            // Produces name_yyyyMMdd_HHmm.plu in local time, so two backups in the same minute get
            // the same name.
            return string.Format(@"{0}_{1:yyyyMMdd_HHmm}{2}", name, DateTime.Now, SYTERIO_FILE_EXTENTION);
        }

        public static string CreateFilename()
        {
            return string.Format(@"{0:yyyyMMdd_HHmm}{1}", DateTime.Now, SYTERIO_FILE_EXTENTION);
        }

        /// <summary>
        /// State handed from SaveBackup to the compression thread. A new SaveBackup aborts any
        /// running one, so these fields describe one backup at a time.
        /// </summary>
        static string _infile;
        static string _outfile;
        static string _errmessage;

        static bool _copyFirst = false;

        static Thread _zipThread;
        static List<string> _infiles = new List<string>();

        /// <summary>
        /// Runs on the background thread. It can first snapshot the database to a temp file, then
        /// writes the zip. Failures are recorded for LastError instead of being thrown. Subscribers
        /// get a final call at 100 percent whether the backup succeeded or not.
        /// </summary>
        private static void compressThread()
        {
            _errmessage = "";
            if (_progressHandlers != null)
            {
                // The zip progress is hooked only when someone listens. The finally block removes
                // an equal delegate, which matches because delegates to the same static method
                // compare equal.
                PWZip.onProgress += new PWZip.ProgressHandler(PWZip_onProgress);
            }
            try
            {
                try
                {
                    if (_copyFirst)
                    {
                        // Create temp file first
                        string tempfile = PWApplication.Paths.TempPathName;

                        // The data source is flushed, followed by a two-second pause, before the
                        // database file is copied.
                        PWDBObject.FlushDataSource();
                        Thread.Sleep(2000);

                        PWFile.Copy(_infile, tempfile);
                        _infile = tempfile;
                        // The database is always the first entry of the list, so replacing index 0
                        // swaps in the copy.
                        _infiles[0] = tempfile;
                    }

                    string pass = CreatePass(PWSettings.DatabaseVersion);
                    PWZip.CreateNewZipFile(_outfile, _infiles, CreateBackupComment(), pass);
                }
                catch (ThreadAbortException)
                {
                    // An abort from CancelBackup or a new SaveBackup ends up here. The runtime
                    // rethrows the abort after this block, but the finally block still runs.
                    _errmessage = "aborted";
                }
                catch (Exception ex)
                {
                    _errmessage = ex.Message;
                }
            }
            finally
            {
                if (_progressHandlers != null)
                {
                    PWZip.onProgress -= new PWZip.ProgressHandler(PWZip_onProgress);
                    // Final notice: length 0, progress 0, 100 percent.
                    _progressHandlers(0, 0, 100);
                }
            }
        }

        public static string LastError
        {
            get
            {
                return _errmessage;
            }
        }

        public static void CancelBackup()
        {
            if (_zipThread != null && _zipThread.IsAlive)
            {
                _zipThread.Abort();
            }
        }

        /// <summary>
        /// Sets the copy-first flag, so the database is flushed and copied to a temp file before
        /// zipping.
        /// </summary>
        public static Thread CopyAndSaveBackup( string dbfilename, string plufilename)
        {
            _copyFirst = true;
            return SaveBackup(dbfilename, plufilename);
        }

        /// <summary>
        /// Aborts any running backup and gathers the database plus every .xml file in the ModBus
        /// folder. It then starts compression on a background thread and returns that thread.
        /// Errors show up in LastError after the thread ends.
        /// </summary>
        public static Thread SaveBackup( string dbfilename, string plufilename)
        {
            if (_zipThread != null && _zipThread.IsAlive)
            {
                _zipThread.Abort();
            }
            _infile = dbfilename;
            _infiles = new List<string>();
            _infiles.Add(dbfilename);
            try
            {
                foreach (string file in Directory.GetFiles(PWSettings.ModBusConfigFolder))
                {
                    if (Path.GetExtension(file).ToLower() == ".xml")
                    {
                        _infiles.Add(Path.Combine(PWSettings.ModBusConfigFolder, file));
                    }
                }
            }
            catch (Exception)
            {

            }
            _outfile = plufilename;
            _zipThread = new Thread(new ThreadStart(compressThread));
            _zipThread.IsBackground = true;
            _zipThread.Start();
            return _zipThread;
        }

        /// <summary>
        /// Blocks by polling every 100 ms until the compression thread has ended.
        /// </summary>
        public static void SaveBackupAndWait( string dbfilename, string plufilename)
        {
            SaveBackup(dbfilename, plufilename);
            while (_zipThread != null && _zipThread.IsAlive)
            {
                Thread.Sleep(100);
            }
        }

        public delegate bool ProgressHandler(int length, int progress, int pct);
        /// <summary>
        /// Add and remove swap the handler chain with a compare-and-exchange loop, which retries if
        /// another thread changed it in between. This way concurrent subscriptions are not lost.
        /// </summary>
        public static event ProgressHandler onProgress
        {
            add
            {
                ProgressHandler expected;
                ProgressHandler curr = _progressHandlers;
                do
                {
                    expected =  curr;
                    ProgressHandler updated = (ProgressHandler)System.Delegate.Combine(expected, value);
                    curr = System.Threading.Interlocked.CompareExchange<ProgressHandler>(ref _progressHandlers, updated, expected);
                } while ((object)curr != (object)expected);
            }
            remove
            {
                ProgressHandler expected;
                ProgressHandler curr = _progressHandlers;
                do
                {
                    expected = curr;
                    ProgressHandler updated = (ProgressHandler)System.Delegate.Remove(expected, value);
                    curr = System.Threading.Interlocked.CompareExchange<ProgressHandler>(ref _progressHandlers, updated, expected);
                } while ((object)curr != (object)expected);
            }
        }
        private static ProgressHandler _progressHandlers;
        /// <summary>
        /// The zip library passes progress before length. They are swapped here to match
        /// ProgressHandler's (length, progress, pct) order.
        /// </summary>
        private static void PWZip_onProgress(int progress, int length, int pct)
        {
            if (_progressHandlers != null)
            {
                _progressHandlers(length, progress, pct);
            }
        }
        #endregion
        #region restore

        /// <summary>
        /// Restores the database and its related files from a backup and returns the database path.
        /// The current database is first moved to a temp path. It is put back if extraction throws
        /// or returns no file list, and deleted after a successful extraction.
        /// </summary>
        public static string RestoreBackup(string plufilename, string dbfilename)
        {
            // 1st stage: check plufilename,
            string pass = CheckBackup(plufilename);

            // 3rd stage: overwrite dbfilename with dbfile from backup
            FileInfo dat = new FileInfo(dbfilename);
            string saved = null;
            if (dat.Exists)
            {
                // Clearing attributes such as read-only lets the move go ahead.
                dat.Attributes = FileAttributes.Normal;
                saved = PWApplication.Paths.TempPathName;
                PWFile.Move(dbfilename, saved, true);
            }

            FileInfo dbf = new FileInfo(dbfilename);
            List<string> flist;
            try
            {
                // Extracts into the database's folder, using the version field from the comment as
                // the password.
                flist = PWZip.ExtractZipFile(new FileInfo(plufilename), dbf.Directory, false, pass);
            }
            catch (Exception ex)
            {
                if (saved != null)
                {
                    PWFile.Move(saved, dbfilename, true);
                }
                throw ex;
            }
            if (flist != null)
            {
                foreach (string file in flist)
                {
                    switch (Path.GetExtension(file))
                    {
                        // Database files (Jet or SQLite) and temp copies (.tmp, from a copied
                        // backup) all become the target database file.
                        case ".mdb":
                        case ".db3":
                        case ".tmp":
                            {
                                PWFile.Move(file, dbfilename, true);
                                break;
                            }
                        // XML files go back to the ModBus configuration folder, and any other file
                        // goes to the database folder.
                        case ".xml":
                            {
                                PWFile.Move(file, Path.Combine(PWSettings.ModBusConfigFolder, Path.GetFileName(file)), true);
                                break;
                            }
                        default:
                            {
                                PWFile.Move(file, Path.Combine(PWSettings.DatabaseFolder, Path.GetFileName(file)), true);
                                break;
                            }
                    }
                }
            }
            if (saved != null)
            {
                if (flist != null)
                {
                    File.Delete(saved);
                }
                else
                {
                    PWFile.Move(saved, dbfilename, true);
                }
            }

            return dbfilename;
        }
        #endregion


    }

}
