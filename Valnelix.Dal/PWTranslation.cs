/*
 * Looks up and edits translated texts stored in a table with one row per form namespace and code,
 * and one column per language. Objects are loaded by ID, by exact namespace and code, or all at
 * once in order. GetListByForm reads one language column of a form into a code-to-word map,
 * GetSupportedLanguages works out the languages from the column names, and Export turns the
 * current row into an INSERT statement. Init has to run first, because it sets the table name and
 * the root instance that the static members use.
 */
using System;
using Valnelix.Util;
using System.Data;
using System.Collections;
using System.Collections.Generic;

namespace Valnelix.Dal {

	/// <summary>
	/// Summary description for Translation.
    /// This class is not locked, because it is seldomly user and it does not impact the daemons
	/// </summary>
	public class PWTranslation: PWClassObject 
	{
        internal static PWTranslation _instance;
		internal static string _tablename;

        protected string _nspace, _code;

        public static PWClassObject Root { get { return _instance; } }
		
		/// <summary>
		/// Each id costs its own lookup; objects whose Id is not positive are dropped.
		/// </summary>
		public static IList<PWTranslation> ToList(List<int> ids) {
			List<PWTranslation> list = new List<PWTranslation>(ids.Count);
			foreach (int id in ids) {
				PWTranslation dt = new PWTranslation(id);
				if (dt.Id>0) list.Add(dt);
			}
			return list;
		}

		public override string TableName{get{return _tablename;}}
		public override void Init() {
			if (_instance!=null) return;
			_tablename = PWDataObject.GetTableName(GetType());
			_instance = new PWTranslation(0);
			DoNotUsetAutoId(GetType());
		}

        public PWTranslation() : base()
        {
            _code = "";
        }

        public PWTranslation(Hashtable row) : base(row) { }

        public PWTranslation(int id) : base(id) { }

        /// <summary>
        /// A null namespace becomes "MainForm". The query compares case-sensitively, and the loop
        /// checks exact equality again in C#. The first matching row becomes data and sets ID; with
        /// no match, the object stays in its id-0 state with no pending changes.
        /// </summary>
        public PWTranslation(string nspace, string code) : base(0)
        {
            updatedData.Clear();
            _nspace = nspace == null ? "MainForm" : nspace;
            _code = code;
            // SQLite compares text case-sensitively with '=' already.
            string whr = string.Format(PWDBObject.IsSqlite ? "[Form]='{0}' AND [Code]='{1}'" : "STRCOMP([Form],'{0}')=0 AND STRCOMP([Code],'{1}')=0", PWDBObject.Escape(_nspace), PWDBObject.Escape(_code));
            string query = "SELECT * FROM [" + _tablename + "] WHERE " + whr;
            List<Hashtable> rows = PWDBObject.FetchList(query);
            foreach (Hashtable row in rows)
            {
                if (row!=null && 
                    row["Form"].ToString() == _nspace &&
                    row["Code"].ToString() == code)
                {
                    data = row;
                    ID = (int)row["ID"];
                    break;
                }
            }
        }

        public static IList<PWTranslation> List
        {
            // Loads every row, sorted by Form and then Code.
            get { return ToList(_instance.FetchIds(null, "[Form],[Code]",0)); }
        }

        /// <summary>
        /// The language is used as a column name, so closing brackets are doubled to keep it inside
        /// the bracket quoting. Stored "\n" sequences become real newlines, and when a code appears
        /// twice the later row wins.
        /// </summary>
        public static Dictionary<string,string> GetListByForm(string form, string language)
        {
            string column = language == null ? language : language.Replace("]", "]]");
            string query = "SELECT [Code],[" + column + "] AS [Word] FROM [" + _tablename + "] WHERE [Form]='"+PWDBObject.Escape(form)+"' ORDER BY [" + column + "], [Code]";
            
            IDataReader reader = PWDBObject.ReadQuery(query);
            Dictionary<string,string> list = new Dictionary<string,string>();
            int idx=0;
            Hashtable row;
            while ((row = PWDBObject.FetchRow(reader)) != null){
                list[row["Code"].ToString()]=row["Word"].ToString().Replace("\\n","\n");
                idx++;
            }
            reader.Close();
            reader.Dispose();
            return list;
        }

        public static IList<string> GetSupportedLanguages()
        {
            List<string> cols = GetColumnNames(_tablename);
            List<string> lans = new List<string>();
            foreach (string col in cols)
            {
                // A column counts as a language when it has two letters other than "ID", or is at
                // least five characters long with a hyphen third, e.g. "de" or "en-US", which
                // becomes "en-us".
                if ((col.Length==2 && col!="ID") || (col.Length>=5 && col[2]=='-'))
                {
                    lans.Add(col.ToLower());
                }
            }

            return lans;
        }

        public static IList<string> GetNameSpaces()
        {
            string query = "SELECT DISTINCT [Form] FROM [" + _tablename + "] ORDER BY FORM";
            List<Hashtable> rows = PWDBObject.FetchList(query);
            List<string> nspaces = new List<string>(rows.Count);
            foreach (Hashtable row in rows)
            {
                string nsp = row["Form"].ToString().Trim();
                // Forms that are blank once trimmed are skipped, but the value kept is the
                // untrimmed one.
                if (nsp.Length > 0) nspaces.Add(row["Form"].ToString());
            }
            return nspaces;
        }

        public string NameSpace { get { return this["Form"].ToString(); } }
        public string Code { get { return this["Code"].ToString(); } }
        /// <summary>
        /// Reads and writes the column named by _language. A missing column reads as "", and
        /// setting a value stores the row at once.
        /// </summary>
        public string Value
        {
            get
            {
                if (!data.ContainsKey(_language))
                    return "";
                return data[_language].ToString();
            }
            set{
                Set(_language, value);
                Store();
            }
        }

        /// <summary>
        /// Puts the string and DateTime columns first and all other columns after them, then builds
        /// an INSERT of the current row for this type's table.
        /// </summary>
        public string Export()
        {
            List<string> colorder = new List<string>();
            foreach (DictionaryEntry de in Row)
            {
                Type t = de.Value.GetType();
                if (t == typeof(string) || t == typeof(DateTime))
                {
                    colorder.Add(de.Key.ToString());
                }
            }
            foreach (DictionaryEntry de in Row)
            {
                Type t = de.Value.GetType();
                if (t != typeof(string) && t != typeof(DateTime))
                {
                    colorder.Add(de.Key.ToString());
                }
            }

            return PWDBObject.BuildInsert(PWDataObject.GetTableName(GetType()), Row, null, colorder);
        }
	}
}
