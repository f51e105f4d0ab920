/*
 * Describes a type as a code and title held by `PWItem`, plus an image name, built from a data row
 * or given values.
 */
using System.Collections;

using Valnelix.Util;

namespace Valnelix.Dal {
	public class PWType:Valnelix.Util.PWItem {
		public string ImageName;

		public static void Init() {
		}

		public PWType(Hashtable row)
			:base(row["Code"].ToString(), row["Title"].ToString()) {
			ImageName=row["Image"].ToString();
		}
		
		public PWType(string code, string title, string image)
			:base(code, title) {
			ImageName=image;
		}
		
	}
}
