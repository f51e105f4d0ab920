/*
 * Each constructor only writes a log line: the current time, the given name, and the name of the
 * method that called the constructor, taken from stack frame 1.
 */
using System.Threading;
using System.Runtime.CompilerServices;
using System.Diagnostics;
using System.IO;

namespace Valnelix.Util
{
	public class ThreadWrapper
	{
		private void WriteLog(string msg)
		{
			// AppendAllText creates the file when it is missing but throws if its folder does not
			// exist.
			System.IO.File.AppendAllText("c:\\temp\\threads.log", msg);
		}
		
		public ThreadWrapper(string name)
		{
			StackTrace st = new StackTrace();
			WriteLog(PWFormat.ISODateTimeString(System.DateTime.Now) + ": " + name + "," + st.GetFrame(1).GetMethod().Name);
		}

		public ThreadWrapper(string name, ParameterizedThreadStart start)
		{
			StackTrace st = new StackTrace();
			WriteLog(PWFormat.ISODateTimeString(System.DateTime.Now) + ": " + name + "," + st.GetFrame(1).GetMethod().Name);
		}

		public ThreadWrapper(string name, ThreadStart start)
		{
			StackTrace st = new StackTrace();
			WriteLog(PWFormat.ISODateTimeString(System.DateTime.Now) + ": " + name + "," + st.GetFrame(1).GetMethod().Name);
		}
	}
}
