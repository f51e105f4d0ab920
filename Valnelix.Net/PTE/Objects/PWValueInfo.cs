/*
 * Metadata for one script value: its CLR type, the registered PWObjectType looked up at
 * construction, a name, the name used, and flags for assignable, static and trash. Constructing it
 * for an unregistered type throws PteException.
 */
using System;
using Valnelix.Util;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    public class PWValueInfo
    {
        private Type _type;
        private PWObjectType _objecttype;
        private string _name;
        private string _usedName;
        private bool _assignable;
        private bool _static;
        private bool _trash;

        public PWObjectType ObjectType { get { return _objecttype; } }
        public string TypeName { get { return _objecttype.Name; } }

        /// <summary>
        /// Setting Name also resets UsedName, so UsedName differs only if it is set after Name.
        /// </summary>
        public string Name { get { return _name; } set { _name = _usedName = value; } }
        public string UsedName { get { return _usedName; } set { _usedName = value; } }

        public bool IsAssignable { get { return _assignable; } set { _assignable = value; } }
        public bool IsStatic { get { return _static; } set { _static = value; } }
        public bool IsTrash { get { return _trash; } set { _trash = value; } }

        public PWValueInfo(Type type)
        {
            _type = type;
            _objecttype = PWObjectType.GetType(_type);
            _name = null;
            _assignable = false;
            _static = false;
        }
    }
}
