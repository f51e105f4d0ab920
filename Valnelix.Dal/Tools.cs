using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Valnelix.Dal
{
    public class Tools
    {
        /// <summary>
        /// Compact the ms database
        /// </summary>
        /// <param name="mdbfilename">database name</param>
        /// <param name="tmpfilename">temporary database name</param>
        public static void CompactDB(string mdbfilename, string tmpfilename)
        {
            try
            {
                // SQLite compacts in place with VACUUM and then closes the data source; a SQLite
                // file (.db3) not open yet is opened for it. tmpfilename is unused in this branch.
                if (PWDBObject.IsSqlite || mdbfilename.EndsWith(".db3"))
                {
                    if (!PWDBObject.isOpen) PWDBObject.SetSqliteDataSource(mdbfilename);
                    PWDBObject.ForceQuery("VACUUM");
                    PWDBObject.CloseDataSource();
                }
                else if (CompactDBCopy(mdbfilename, tmpfilename) && File.Exists(tmpfilename))
                {
                    File.Delete(mdbfilename);
                    File.Move(tmpfilename, mdbfilename);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Compact a ms database
        /// </summary>
        /// <param name="mdbfilename">Source DB</param>
        /// <param name="tmpfilename">Destination DB</param>
        /// <returns>success state</returns>
        public static bool CompactDBCopy(string mdbfilename, string tmpfilename)
        {
            object[] oParams;
            object objJRO = null;
            string connect;

            try
            {
                // Engine Type 5 is the Jet 4.0 format; the copy is written in that format.
                connect = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbfilename + ";Jet OLEDB:Engine Type=5";
                // CompactDatabase fails if the destination file exists, so an old temp file is
                // removed first.
                if (File.Exists(tmpfilename))
                    File.Delete(tmpfilename);
                objJRO = Activator.CreateInstance(System.Type.GetTypeFromProgID("JRO.JetEngine"));
                oParams = new Object[2]{
                   connect,
                   "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + tmpfilename + ";Jet OLEDB:Engine Type=5"};

                objJRO.GetType().InvokeMember("CompactDatabase",
                                                BindingFlags.InvokeMethod,
                                                null,
                                                objJRO, oParams);
                return true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (objJRO != null)
                {
                    // Releases the COM object even on failure.
                    Marshal.ReleaseComObject(objJRO);
                    objJRO = null;
                }
            }
            return false;
        }
    }
}
