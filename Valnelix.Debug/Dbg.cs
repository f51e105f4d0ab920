/*
 * Static entry points that start and stop file capture through DebugFile. The parameterless Init
 * starts nothing and returns false.
 */
using System.Diagnostics;

namespace Valnelix.Debug
{
    public class Dbg
    {
        public static bool Init()
        {
            return false;
        }

        public static bool Init(string filename)
        {
            DebugFile.Init(filename);
            return true;
        }

        public static void Exit()
        {
            DebugFile.Exit();
        }
    }
}
