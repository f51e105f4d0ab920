/*
 * Represents one personal-info record stored through PWClassObject, holding a type code, a value
 * text, a required flag and an order number. Init builds a single static root instance that
 * carries the table name. Get and GetByName load records through the base class by type, and
 * ToList turns fetched ids into loaded objects. Title lives only in a private field, outside the
 * row data the other properties read and write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Valnelix.Util;

namespace Valnelix.Dal
{
    public class PWPersonalInfo : PWClassObject
    {
        internal static new PWPersonalInfo _instance;
        internal static new string _tablename;
        private String _title = "";

        /// <summary>
        /// Keeps only ids whose loaded object has an Id above 0, dropping the rest and keeping
        /// input order.
        /// </summary>
        public static List<PWPersonalInfo> ToList(List<int> ids)
        {
            List<PWPersonalInfo> res = new List<PWPersonalInfo>(ids.Count);

            foreach (int id in ids)
            {
                PWPersonalInfo obj = PWPersonalInfo.Get(id);
                if (obj.Id > 0) res.Add(obj);
            }
            return res;
        }

        public static new PWClassObject Root
        {
            get { return _instance; }
        }

        public static List<PWPersonalInfo> List
        {
            // Passes null for both FetchIds arguments, where PWSetting.List passes a filter and a
            // sort column.
            get { return ToList(Root.FetchIds(null,null)); }
        }

        public override String TableName
        {
            get { return _tablename; }
        }

        public override void Init()
        {
            // Only the first call does anything; later calls keep the existing root and table
            // name.
            if (_instance != null) return;

            _tablename = GetTableName(GetType());
            _instance = new PWPersonalInfo(0);
        }

        /* static methods */

        public static new PWPersonalInfo Get(int id)
        {
            return (PWPersonalInfo)PWClassObject.Get(typeof(PWPersonalInfo), id);
        }

        public static new PWPersonalInfo GetByName(string name)
        {
            return (PWPersonalInfo)PWClassObject.GetByName(typeof(PWPersonalInfo), name);
        }

        public PWPersonalInfo()
        {
        }

        //constructor for Get
        public PWPersonalInfo(int id) : base(id)
        {
        }

        //constructor for List
        public PWPersonalInfo(Hashtable row) : base(row)
        {
        }

        public Boolean Bool
        {
            get
            {
                // True only for a "B" record whose value reads "true" in any letter case; an
                // unsaved record gets "False" from Value and so returns false.
                if(this.Type != "B" || this.Value.ToLower() != "true")
                    return false;

                return true;
            }
        }
        /* properties */
        public String Type
        {
            get { return this["Type"].ToString() ; }
            set { this["Type"] = value; }
        }

        public string Value
        {
            get { return ID == 0?"False":this["Value"].ToString() ; }
            set { this["Value"] = value ; }
        }

        public String Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public Boolean Required
        {
            // The unboxing cast throws if the stored value is not a bool.
            get { return (bool)this["Required"] ; }
            set { this["Required"] = value; }
        }

        public int XmlOrder
        {
            get { return (int)this["XmlOrder"]; }
        }

        public override void Delete()
        {
            // Routes Delete to HardDelete with false as its argument.
            HardDelete(false);
        }
    }
}
