/*
 * Reads an INI file into a flat Hashtable keyed by lowercased "section.key".
 */
using System;
using System.Collections;
using System.IO;

namespace Valnelix.Net
{
	public class Util
	{
		public static Hashtable ReadIni(string inifile)
		{
			Hashtable hashfile = new Hashtable();

			string[] lines = File.ReadAllLines(inifile);
			string sec = "";
			foreach (string ll in lines)
			{
				string l = ll.Trim();
				if (l.Length==0 || l[0]==';')
					continue;
				if (l[0]=='[')
				{
					sec = l.Substring(1).Split(']')[0].ToLower()+".";
				}
				else
				{
					string[] v = l.Split(new char[]{'='},2);
					string id = sec+v[0].Trim().ToLower();
					string val = v.Length>1 ? v[1].Trim() : "";
					int n;
					// Values that parse as integers are stored as int and others as trimmed
					// strings, so [Net] followed by Port = 80 gives net.port = 80. A repeated key
					// keeps its last value.
					if (Int32.TryParse(val, out n))
						hashfile[id] = n;
				  else
						hashfile[id] = val;
				}
			}
			return hashfile;
		}
	}
}
