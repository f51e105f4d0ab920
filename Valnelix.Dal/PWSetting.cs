/*
 * Stores named settings as a text Value plus a one-letter Type code, and offers typed access over
 * them. Each typed getter first calls MakeType, which saves an unsaved setting with that type and
 * an empty value, and returns a default when the stored type or text does not match. Each typed
 * setter overwrites both type and value and stores at once. The object-valued Value property sends
 * reads and writes to the typed members by type. GetString, GetInt and ToInt read without saving
 * anything and fall back to a default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWSetting : PWClassObject
    {
        internal static new PWSetting _instance;
        internal static new string _tablename;

        public static List<PWSetting> ToList(List<int> ids)
        {
            List<PWSetting> res = new List<PWSetting>(ids.Count);

            foreach (int id in ids)
            {
                PWSetting obj = PWSetting.Get(id);
                if (obj.Id > 0) res.Add(obj);
            }
            return res;
        }

        public static new PWClassObject Root
        {
            get { return _instance; }
        }

        public override String TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            if (_instance != null) return;

            _tablename = GetTableName(GetType());
            _instance = new PWSetting(0);
        }

        /* static methods */

        public static new PWSetting Get(int id)
        {
            return(PWSetting)PWClassObject.Get(typeof(PWSetting), id);
        }

        /// <summary>
        /// Unlike Get, returns null when no setting has that id instead of an object with Id 0 or
        /// below.
        /// </summary>
        public static new PWSetting Find(int id)
        {
            PWClassObject res = PWSetting.Get(id);
            if (res.Id <= 0) return null;
            return (PWSetting)res;
        }

        public static new PWSetting GetByName(string name)
        {
            return (PWSetting)PWClassObject.GetByName(typeof(PWSetting), name);
        }

        /// <summary>
        /// These numbers are the enum's own; the stored codes are the letters read by the Type
        /// property.
        /// </summary>
        public enum TYPE : int { NONE = 0, STRING = 1, INTEGER = 2, DATE = 3, FLOAT=4, BOOLEAN=5 };

        public PWSetting()
        {
        }

        //constructor for Get
        public PWSetting(int id): base(id)
        {
        }

        //constructor for List
        public PWSetting(Hashtable row): base(row)
        {
        }

        public static new IList<PWSetting> List
        {
            get
            {
                // Lists settings that are not deleted, or were deleted before they were created,
                // with Status 0 or more, sorted by Name.
                return ToList(_instance.FetchIds("([DeletedDate] IS NULL OR [DeletedDate]<[CreatedDate]) AND [Status]>=0", "Name"));
            }
            
        }

        /// <summary>
        /// Only an unsaved setting (ID 0 or less) is written, so the first typed read of a new
        /// setting stores it with that getter's type.
        /// </summary>
        private void MakeType(string type)
        {
            if (ID > 0) return;
            this["Type"] = type;
            this["Value"] = "";
            this.Store();
        }

        public TYPE Type
        {
            get
            {
                // A missing Type key and any unknown code both read as BOOLEAN; "T" and "S" both
                // mean STRING.
                if (!(data.ContainsKey("Type")))
                    return TYPE.BOOLEAN;

                switch ((string)this["Type"])
                {
                    case "T":
                    case "S":
                        return TYPE.STRING;
                    case "I":
                        return TYPE.INTEGER;
                    case "D":
                        return TYPE.DATE;
                    case "F":
                        return TYPE.FLOAT;
                    default: // "B"
                        return TYPE.BOOLEAN;
                }
            }
        }

        public Object Value
        {
            get
            {
                // An unsaved setting returns null here, without creating a row the way the typed
                // getters do.
                if (ID == 0)
                    return null;

                switch (Type)
                {

                    case TYPE.INTEGER:
                        return Int;

                    case TYPE.BOOLEAN:
                        return Bool;

                    case TYPE.DATE:
                        return Date;

                    case TYPE.FLOAT:
                        return Float;

                    default:
                        return String;
                }

            }
            set
            {
                // Any other type, float and long included, is stored as its ToString text under
                // type "T".
                if (value is int)
                    Int = (int)value;
                else if (value is bool)
                    Bool = (bool)value;
                else if (value is double)
                    Float = (double)value;
                else if (value is DateTime)
                    Date = (DateTime)value;
                else
                    String = value.ToString();
            }
        }

        public string String
        {
            get
            {
                MakeType("T");

                // A setting of another type gives null; an "I" setting read through String returns
                // null, not its digits.
                if (Type != TYPE.STRING)
                    return null;

                return this["Value"].ToString();
            }
            set
            {
                this["Type"] = "T";
                this["Value"] = value;
                this.Store();
            }
        }

        public string GetString(string deflt)
        {
            try
            {
                // Does not call MakeType, so nothing is stored; an unsaved or non-string setting
                // returns deflt.
                return (Id > 0 && Type == TYPE.STRING ? this["Value"].ToString() : deflt);
            }
            catch { }

            return deflt;
        }

        public int GetInt(int deflt)
        {
            try
            {
                int res;
                // Parses regardless of Type, so a "T" setting holding "42" gives 42, while Int
                // gives 0 for it. Only a leading sign is allowed, so " 5" or "1,000" falls back to
                // deflt.
                return (Id > 0 && int.TryParse(this["Value"].ToString(), NumberStyles.AllowLeadingSign, PWDBObject.NFI, out res)?res:deflt);
            }
            catch { }

            return deflt;

        }

        public int ToInt
        {
            get
            {
                try
                {
                    int res;
                    // Same rules as GetInt with a default of 0.
                    if (Id > 0 && int.TryParse(this["Value"].ToString(), NumberStyles.AllowLeadingSign, PWDBObject.NFI, out res))
                        return res;
                }
                catch { }

                return 0;
            }
        }

        public int Int
        {
            get
            {
                MakeType("I");

                try
                {
                    int res;

                    // Requires type "I"; both a type mismatch and text that does not parse give 0.
                    if (Type == TYPE.INTEGER && int.TryParse(this["Value"].ToString(), NumberStyles.AllowLeadingSign, PWDBObject.NFI, out res))
                        return res;
                }
                catch { }

                return 0;
            }
            set
            {
                this["Type"] = "I";
                // Written with PWDBObject.NFI, the same format the getters parse with, so the
                // value reads back the same.
                this["Value"] = value.ToString(PWDBObject.NFI);
                this.Store();
            }
        }

        public double Float
        {
            get
            {
                MakeType("F");

                double res;

                // NumberStyles.Float takes a sign, a decimal point, an exponent and surrounding
                // spaces, so "1.5e3" reads as 1500.
                if (Type == TYPE.FLOAT && double.TryParse(this["Value"].ToString(), NumberStyles.Float, PWDBObject.NFI, out res))
                    return res;

                return 0;
            }
            set
            {
                this["Type"] = "F";
                this["Value"] = value.ToString(PWDBObject.NFI);
                this.Store();
            }
        }

        public bool Bool
        {
            get
            {
                /* create a default setting */
                MakeType("B");

                bool res;

                // bool.TryParse ignores letter case, so a stored "True" or "true" both read as
                // true.
                if (Type == TYPE.BOOLEAN && bool.TryParse(this["Value"].ToString(), out res))
                    return res;

                return false;
            }
            set
            {
                this["Type"] = "B";
                this["Value"] = value.ToString(PWDBObject.NFI);
                this.Store();
            }
        }

        public DateTime? Date
        {
            get
            {
                MakeType("D");

                DateTime res;

                if (Type == TYPE.DATE && DateTime.TryParse(this["Value"].ToString(), PWDBObject.NFI, DateTimeStyles.None, out res))
                    return res;

                // Text that does not parse returns Constant.VALNELIX_MINDATE instead of null.
                return Constant.VALNELIX_MINDATE;
            }
            set
            {
                this["Type"] = "D";
                // A null date is stored as empty text; that does not parse, so it reads back as
                // VALNELIX_MINDATE.
                this["Value"] = (value != null? PWDBObject.ToDateString((DateTime)value): "");
                this.Store();
            }
        }

    }

}
