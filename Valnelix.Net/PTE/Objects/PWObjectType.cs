/*
 * Registry linking CLR types to script type names. Value classes add themselves through
 * RegisterType in a static field initializer. Lookup by Type throws PteException for an
 * unregistered type, while lookup by name ignores case and returns null. RunCustomMethod resolves
 * "TypeName.member" as a script function for values of this type.
 */
using System;
using System.Collections.Generic;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    public class PWObjectType
    {
        private Type _type;
        private string _name;
        private static Dictionary<Type, PWObjectType> _typelist = new Dictionary<Type, PWObjectType>();

        /// <summary>
        /// Registering a Type again returns the first entry, and the first name is kept.
        /// </summary>
        public static PWObjectType RegisterType(Type type, string name)
        {
            PWObjectType t;

            if (!_typelist.TryGetValue(type, out t))
            {
                t = new PWObjectType(type, name);
                _typelist.Add(type, t);
            }
            return t;
        }

        public static string GetTypeName(Type type)
        {

            PWObjectType t;

            if (!_typelist.TryGetValue(type, out t))
            {
                throw new PteException("Unregistered type: '{0}'", type.Name);
            }
            return t.Name;

        }

        public static PWObjectType GetType(Type type)
        {
            PWObjectType t;

            if (!_typelist.TryGetValue(type, out t))
            {
                throw new PteException("Unregistered type: '{0}'", type.Name);
            }
            return t;
        }

        /// <summary>
        /// A linear scan that lowercases both sides, so "regex" finds the type registered as
        /// "RegEx".
        /// </summary>
        public static PWObjectType GetType(string name)
        {
            name = name.ToLower();

            foreach (KeyValuePair<Type, PWObjectType> kv in _typelist)
            {
                if (kv.Value.Name.ToLower() == name)
                {
                    return kv.Value;
                }
            }
            return null;
        }

        public static void Clear()
        {
        }

        public PWObjectType(Type tp, string name)
        {
            _type = tp;
            _name = name;
        }

        public Type ObjectType
        {
            get { return _type; }
        }

        public string Name
        {
            get { return _name; }
        }

        public class UnknownMember
        {
            public override string ToString()
            {
                return base.ToString();
            }
        }
        /// <summary>
        /// Builds, for example, "RegEx.foo" and checks with the parser that such a function exists.
        /// If it does, the function is evaluated with the subject; if not, an UnknownMember
        /// instance is returned instead of null.
        /// </summary>
        public Object RunCustomMethod(PteExpression expr,IPWValue subject,string name)
        {
            string funcname = string.Format("{0}.{1}", Name,name);
            if (expr.Parser.CheckFunction(funcname, -1) != null)
            {
                return expr.EvaluateFunction(subject,funcname);
            }
            return new UnknownMember();
        }
    }
}
