using System;
using System.Collections.Generic;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
    /// <summary>
    /// One FOREACH run: the keys and values of the array as they were when the loop began, the
    /// current position, and the variables first set inside the loop. A loop inside another one
    /// sees the outer loop's variables.
    /// </summary>
    public class PteLoop
    {
        private List<object> _keys = new List<object>();
        private List<IPWValue> _values = new List<IPWValue>();
        private PWArray _variables = new PWArray();
        private PteLoop _parent;
        private int _index = -1;

        /// <summary>
        /// The name given after AS, or null; it holds the current value beside _Value.
        /// </summary>
        internal string _valuename;

        public PteLoop(PWArray array, string valuename, PteLoop parent)
        {
            foreach (object key in array.Keys)
            {
                _keys.Add(key);
            }
            foreach (IPWValue val in array.Values)
            {
                _values.Add(val);
            }
            _valuename = valuename;
            _parent = parent;
        }

        public int Index
        {
            get { return _index; }
        }

        public object CurrentKey
        {
            get { return _keys[_index]; }
        }

        /// <summary>
        /// Value types are handed out as a copy, so changing the loop variable leaves the array as
        /// it was.
        /// </summary>
        public IPWValue CurrentValue
        {
            get
            {
                IPWValue val = _values[_index];
                return val.IsValueType ? val.Clone() : val;
            }
        }

        /// <summary>
        /// Steps to the next element; false when there is none left.
        /// </summary>
        public bool MoveNext()
        {
            return ++_index < _values.Count;
        }

        public IPWValue Get(string name)
        {
            IPWValue val = _variables[name];
            if (val == null && _parent != null)
            {
                val = _parent.Get(name);
            }
            return val;
        }

        /// <summary>
        /// A variable of an outer loop is set there; the loop's own names (_Key, _Value, _Index and
        /// the AS name) and new variables belong to this loop.
        /// </summary>
        public void Set(string name, object obj)
        {
            if (IsOuter(name) && _parent.Get(name) != null)
            {
                _parent.Set(name, obj);
                return;
            }
            IPWValue pwval = PWObject.Box(obj);
            if (pwval.Info.Name == null) pwval.Info.Name = name;
            pwval.Info.UsedName = name;
            _variables[name] = pwval;
        }

        public void Unset(string name)
        {
            if (IsOuter(name))
            {
                _parent.Unset(name);
                return;
            }
            _variables.Remove(name);
        }

        private bool IsOuter(string name)
        {
            if (_parent == null || _variables[name] != null)
                return false;
            foreach (string own in new[] { "_Key", "_Value", "_Index", _valuename })
            {
                if (string.Equals(own, name, StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            return true;
        }
    }
}
