/*
 * Reads an INI file into a flat Hashtable keyed "section.key" in lower case. Values that parse as
 * Int32 are stored as int and all others as trimmed strings.
 */
using System;
using System.IO;
using System.Collections;

namespace Valnelix.Util
{
	public class PWIni
	{
		public static System.Collections.Hashtable ReadIni(string inifile)
		{
			Hashtable res = new Hashtable();

			string[] lines = System.IO.File.ReadAllLines(inifile);

			string section="";
			foreach(string line1 in lines)
			{
				string line = line1.Trim();
				if(line.Length == 0)
					continue;
				
				switch(line[0])
				{
					case ';':
						break;
					case '[':
						// The text up to the first ']' becomes the prefix, so [Main] followed by
						// Port = 80 yields res["main.port"] = 80. Keys that come before any header
						// get no prefix.
						section = line.Substring(1).Split(new char[]{']'})[0].ToLower()+".";
						break;
					default:
						// Splits on the first '=' only. A line without one stores an empty string,
						// and a repeated key keeps its last value.
						string[] kv = line.Split(new char[]{'='},2);
						string key = section + kv[0].Trim().ToLower();
						string strvalue = kv.Length > 1 ? kv[1].Trim() : "";
						
						int intvalue;
						if(Int32.TryParse(strvalue, out intvalue))
							res[key] = intvalue;
						else
							res[key] = strvalue;
						break;
				}
			}

			return res;
		}
	}
}
