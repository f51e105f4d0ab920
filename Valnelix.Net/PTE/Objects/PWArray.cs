using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using System.Globalization;

using Valnelix.Net.PTE.Parser;



namespace Valnelix.Net.PTE.Objects {
	/// <summary>
	/// Ordered script array. Each element lives in _elements, which fixes order and numeric
	/// position, and named elements are also kept in _sortedelements under their lower-cased key,
	/// so that lookup by name ignores case.
	/// </summary>
	public class PWArray : PWObject, IEnumerator, IEnumerable
	{
		/// <summary>
		/// Initialisation function. Must be called to setup the Array class
		/// </summary>
		public static void Init() {
		}


		#region Constructors
		/// <summary>
		/// Create an empty array
		/// </summary>
		public PWArray() {
			_elements = new List<PWArrayElement>(10);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
		}

		/// <summary>
		/// Creae an empty array with a specidied size
		/// </summary>
		/// <remarks>This will defined the initial capacity of the backing storage, but the array
		/// will grow as needed</remarks>
		public PWArray(int size) {
			_elements = new List<PWArrayElement>(size);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
		}

		/// <summary>
		/// Create an array and copy the data from a collection
		/// </summary>
		public PWArray(ICollection col) {
			_elements = new List<PWArrayElement>(col.Count);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
			foreach (object a in col) {
				Add(Box(a));
			}
			_Reindex();
		}

		/// <summary>
		/// Create an array by coping the data of another array instance
		/// </summary>
		public PWArray(PWArray arr) {
			_elements = new List<PWArrayElement>(arr.Count);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
			foreach (PWArrayElement elmt in arr) {
				if (elmt == null) continue;
				// Nested arrays are copied element by element, so changing the copy never reaches
				// the source's sub-arrays.
				new PWArrayElement(this, elmt.IndexKey, elmt.Value is PWArray ? new PWArray(elmt.Value as PWArray) : elmt.Value);
				Add(elmt.IndexKey, elmt.Value is PWArray ? new PWArray(elmt.Value as PWArray) : elmt.Value);
			}
			_Reindex();
		}

		/// <summary>
		/// Trap global conversion fo reference type to this Value class
		/// </summary>
		public PWArray(IPWValue val) {
			throw new PteException("Invalid cast from type '{0}' to type '{1}'", val.GetType().Name, this.GetType().Name);
		}

		/// <summary>
		/// Create an array from a generic IDictonary collection
		/// </summary>
		public PWArray(IDictionary arr) {
			_elements = new List<PWArrayElement>(arr.Count);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
			foreach (DictionaryEntry kvp in arr) {
				this[kvp.Key.ToString()] = Box(kvp.Value);
			}
			_Reindex();
		}

		/// <summary>
		/// Create an array from a NamevalueCollection
		/// </summary>
		public PWArray(NameValueCollection arr) {
			_elements = new List<PWArrayElement>(arr.Count);
			_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
			_value = _elements;
			for (int i = 0; i < arr.Count; i++) {
				object key = arr.GetKey(i);
				// Entries with no name are stored by their position in the collection.
				if (key == null) key = i;
				this[key] = Box(arr.Get(i));
			}
			_Reindex();
		}
		#endregion


		#region Internal Methods
		public bool NeverFail { get; set; }
		

		/// <summary>
		/// Writes each element's current list position into its Index. Adds, removes, reverse and
		/// sort only set _needsReindexing, and the indexes are refreshed here before a numeric
		/// lookup or enumeration.
		/// </summary>
		protected void _Reindex() {
			lock (_elements) {
				for (int i = _elements.Count - 1; i >= 0; i--) {
					_elements[i].Index = i;
				}
			}
		}

		/// <summary>
		/// Get the element from the array by index or name
		/// </summary>
		/// <param name="indexkey">The index or the name of the element to get. Names are looked up
		/// case insensitive.</param>
		/// <returns>The element instance, or null if it can not be found</returns>
		protected PWArrayElement _Get(object indexkey) {
			// Any failure, such as a null key or a negative number that the list rejects, is
			// swallowed and reported as "not found" (null).
			try {
				lock (_elements) {
					if (indexkey == null) throw new PteException("Index or key can not be NULL");
					// An int is a position in _elements. Any other key is matched by name,
					// lower-cased, so "Name" and "NAME" find the same element.
					if (indexkey is int) {
						if (_needsReindexing) _Reindex();
						if ((int)indexkey >= _elements.Count) return null;
						return _elements[(int)indexkey];
					}
					PWArrayElement elmt;
					return _sortedelements.TryGetValue(indexkey.ToString().ToLower(), out elmt) ? elmt : null;
				}
			} catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// Set the named element in thearray to the value specificed. If the array element does not exist
		/// one will be created.
		/// </summary>
		/// <param name="indexkey">The index or name of the element to set. This name is case insensitve, but the
		/// first instance of it that is set will be used as its case.</param>
		/// <param name="value">The value to assign to the element</param>
		/// <returns>The element that was set, or null if it could not be set</returns>
		protected PWArrayElement _Set(object indexkey, IPWValue value) {
			try {
				lock(_elements) {
					PWArrayElement elmt = _Get(indexkey);
					// A missing element is appended at the end. Its key is registered lower-cased,
					// while the element keeps the spelling it was first set with.
					if (elmt == null) {
						elmt = new PWArrayElement(this, indexkey, value);
						lock (_elements) {
							_elements.Add(elmt);
							if (elmt.Key != null) _sortedelements.Add(elmt.LowerKey, elmt);
						}
					} else {
						elmt.Value = value;
					}
					// mark the array as needing reindexing to take this new element into account
					_needsReindexing = true;
					return elmt;
				}
            }
			catch (Exception) {
			}
			return null;
		}

		protected PWArrayElement _Set(PWArrayElement elmt) {
			try {
				lock (_elements) {
					// make sure this element isn't already in the list
					if(_elements.Contains(elmt)) return elmt;

					// does it already exist
					lock (_elements) {
						// An element with the same key is dropped first, so a merged element
						// replaces the existing one and moves to the end of the list.
						Remove(elmt.Key);
						// A fresh element owned by this array is added, which leaves the incoming
						// element in its own array.
						elmt = new PWArrayElement(this, elmt.IndexKey, elmt.Value);
						_elements.Add(elmt);
						if(elmt.Key != null) _sortedelements.Add(elmt.LowerKey, elmt);
					}
					// mark the array as needing reindexing to take this new element into account
					_needsReindexing = true;
					return elmt;
				}
            }
			catch (Exception) {
			}
			return null;
		}

		/// <summary>
		/// Remove the array element at the requested position
		/// </summary>
		protected bool _Remove(PWArrayElement elmt) {
			bool result;
			lock (_elements) {
				result = _elements.Remove(elmt);
				if (elmt.Key != null) _sortedelements.Remove(elmt.LowerKey);
            }
			// mark the array as needing reindexing to take this new element into account
			_needsReindexing = true;
			return result;
		}

		/// <summary>
		/// Search for an element in the array by value
		/// </summary>
		/// <param name="value">The value to search for</param>
		/// <returns>The array element containing the value, or null if not found</returns>
		protected PWArrayElement _Find(IPWValue value) {
			lock (_elements) {
				foreach (PWArrayElement elmt in _elements) {
					if (elmt.Value.Equals(value)) return elmt;
				}
			}
			return null;
		}
		#endregion

		#region Public Methods

		public int Count {
			get { return _elements.Count; }
		}


		/// <summary>
		/// Get the value of the array element at the index or key passed, or null if it does not exist.
		/// </summary>
		public IPWValue Get(object indexkey) {
			PWArrayElement elmt = _Get(PWArrayElement.ToIndex(indexkey));
			return elmt != null ? elmt.Value : null;
		}


		/// <summary>
		/// Set the array element at the index or key specified to the value. If the element does not
		/// exist it will be created.
		/// </summary>
		/// <param name="indexkey"></param>
		/// <param name="value"></param>
		/// <returns>The index of the element</returns>
		public int Set(object indexkey, IPWValue value) {
			indexkey = PWArrayElement.ToIndex(indexkey);
			PWArrayElement elmt = _Set(indexkey, value);
			return elmt.Index;
		}
		public int Set(object indexkey, object obj) {
			return Set(indexkey, Box(obj));
		}

		// indexer to handle both numbers and strings as keys to the array collection
		public IPWValue this[object indexkey] {
			get { return Get(indexkey); }
			set { Set(indexkey, value); }
		}


		/// <summary>
		/// Append a element to the end of the array.
		/// </summary>
		/// <returns>The index for the new element that was added in the array</returns>
		public int Add(IPWValue val) {
			int key = _elements.Count;
			Set(key, val);
			return key;
		}
		public int Add(object obj) {
			int index = _elements.Count;
			return Set(index, Box(obj));
		}
		public int Add(object indexkey, object obj) {
			return Set(indexkey, Box(obj));
		}
		internal int Add(PWArrayElement elmt) {
			// remove the element from the list it's currently in
			if (elmt.Owner != null) elmt.Owner._elements.Remove(elmt);
			_elements.Add(elmt);
			if(elmt.Key != null) _sortedelements.Add(elmt.LowerKey, elmt);
			_needsReindexing = true;
			return elmt.Index;
		}



		public bool Remove(object indexkey) {
			if (indexkey == null) return false;
			return _Remove(new PWArrayElement(null, indexkey, null));
		}

		public bool RemoveAt(int index) {
			return Remove(index);
		}


		public bool RemoveByValue(IPWValue value) {
			PWArrayElement elmt = _Find(value);
			bool found = elmt != null;
			// Every element holding the value is removed, not only the first. The result says
			// whether at least one was found.
			while (elmt!=null) {
				_Remove(elmt);
				elmt = _Find(value);
			}
			return found;
		}


		
		/// <summary>
		/// Merges two arrays
		/// </summary>
		/// <remarks> If the incoming array has items the same as these in the array the values of
		/// the incoming array will replace the array items.</remarks>
		public void Merge(PWArray a2) {
			foreach (PWArrayElement elmt in a2) {
				_Set(elmt);
			}
		}


		/// <summary>
		/// Removes ALL matching keys from the array (like the intersection function - but destructive)
		/// </summary>
		public void Remove(PWArray a2) {
			foreach (PWArrayElement elmt in a2) {
				// Removal by key is tried first. Only when no element has that key are elements
				// with an equal value removed.
				if(!Remove(elmt.Key)) RemoveByValue(elmt.Value);
			}
		}


		/// <summary>
		/// Reset the object, discarding all resource objects allocated
		/// </summary>
		public void Clear() {
			_elements.Clear();
			_sortedelements.Clear();
		}
		#endregion

		#region Indexing functions
		/// <summary>
		/// Get a collection of all the indexes in this array
		/// </summary>
		/// <returns>An Collection interface instance containing the indexes and keys</returns>
		public ICollection Keys {
			get {
				List<object> coll = new List<object>(_elements.Count);
				foreach (PWArrayElement elmt in _elements) {
					coll.Add(elmt.IndexKey);
				}
				return coll;
			}
		}


		/// <summary>
		/// Return a collection of all the values in this array
		/// </summary>
		public ICollection Values {
			get { 
				List<IPWValue> coll = new List<IPWValue>(_elements.Count);
				foreach (PWArrayElement elmt in _elements) {
					coll.Add(elmt.Value);
				}
				return coll;
			}
		}


		/// <summary>
		/// Returns the offset at which the given value exists.
		/// </summary>
		/// <param name="value">The value to search for</param>
		/// <returns>the offset of the value specified, or -1 if the value can not be found</returns>
		public int IndexOf(IPWValue value) {
			PWArrayElement elmt = _Find(value);
			return elmt != null ? elmt.Index : -1;
		}


		/// <summary>
		/// True if the value is inside the array (a reverse lookup), otherwise false
		/// </summary>
		public bool Contains(IPWValue value) {
			return _Find(value) != null;
		}
		public bool ContainsKey(object indexkey) {
			return _Get(indexkey) != null;
		}
		#endregion


		#region Manipulation helper functions
		/// <summary>
		/// Joins the array into a string that has all items concatenated with the seperator specified
		/// </summary>
		/// <param name="sep">The seperator</param>
		/// <returns>A string containing the contatenation of all the items in the array.</returns>
		/// This command will convert any non-String items in the array executing their ToString method
		public string Join(string sep) {
			// Each item is written after a separator, and then the first separator is cut off. For
			// example, with ", " and items a, b the buffer holds ", a, b", which gives "a, b". An
			// empty array gives "".
			StringBuilder sb = new StringBuilder(Count*2);
			foreach (PWArrayElement elmt in _elements) {
				sb.Append(sep);
				sb.Append(elmt.Value.ToString());
			}
			string result = sb.ToString();
			return result.Length > 0 ? result.Substring(sep.Length) : "";
		}


		/// <summary>
		/// Joins the array into a string that has all items concatenated with the seperator specified
		/// </summary>
		/// <param name="sep">The seperator</param>
		/// <param name="fmt">A format string to use for converting float values</param>
		/// <returns>A string containing the contatenation of all the items in the array.</returns>
		/// This command will convert any non-String items in the array executing their ToString method
		public string Join(string sep, string fmt) {
			StringBuilder sb = new StringBuilder(Count*2);
			foreach (PWArrayElement elmt in _elements) {
				sb.Append(sep);
				// Only float values use the format string. Every other value falls back to its own
				// ToString.
				if(elmt.Value is PWFloat)
					sb.Append(string.Format(fmt, (double)elmt.Value.Value));
				else
					sb.Append(elmt.Value.ToString());
			}
			string result = sb.ToString();
			return result.Length > 0 ? result.Substring(sep.Length) : "";
		}


		/// <summary>
		/// Removes a range of elements from the array
		/// </summary>
		/// <param name="start">The element index to start</param>
		/// <param name="count">The number of elements to remove</param>
		public void RemoveRange(int start, int count) {
			// Works from the highest position down, so removing one element never shifts the
			// positions still waiting to be removed.
			for (int i = start + count - 1; i >= start; i--) {
				Remove(i);
			}
		}


		/// <summary>
		/// Convert this array to a strings dictionary
		/// </summary>
		/// <param name="dic"></param>
		/// <returns></returns>
		public Dictionary<string, object> ConvertToDictionary(Dictionary<string, object> dic) {
			if (dic == null) dic = new Dictionary<string, object>();
			else dic.Clear();
			foreach (PWArrayElement elmt in this) {
				// Nested arrays become nested dictionaries. Keys are stringified, so numeric keys
				// appear as "0", "1" and so on.
				dic[elmt.IndexKey.ToString()] = elmt.Value is PWArray ? (elmt.Value as PWArray).ConvertToDictionary(null) : elmt.Value;
			}
			return dic;
		}
		#endregion



		#region IEnumerator and IEnumerator implementations
		/// <summary>
		/// Allow access to sub elements using the enumerator
		/// </summary>
		public IEnumerator GetEnumerator() {
			// The array is its own enumerator. Each foreach resets the single shared cursor, so
			// nested loops over the same instance move the same position.
			Reset();
			return this;
		}

		/// <summary>
		/// Get the current element pointed to by the enumerators internal pointer
		/// </summary>
		/// <returns></returns>
		public object Current {
			get {
				// Refreshes Index values first, so code reading elmt.Index during enumeration sees
				// current positions.
				if (_needsReindexing) _Reindex();
				if (_currentIndex >= 0 && _currentIndex < _elements.Count) {
					return _elements[_currentIndex];
				} else {
					return null;
				}
			}
		}


		/// <summary>
		/// Move the enumerator pointer to the next element in the array
		/// </summary>
		public bool MoveNext() {
			return ++_currentIndex < _elements.Count;
		}


		/// <summary>
		/// Reset the enumerator pointer
		/// </summary>
		public void Reset() {
			_currentIndex = -1;
		}
		#endregion



		#region PWValue Interface Members
		public override bool IsValueType
		{
			get { return false; }
		}


		public override int  GetHashCode() {
			return _elements.GetHashCode();
		}


		public override bool Equals(IPWValue val2) {
			if (!(val2 is PWArray)) return false;
			if (object.ReferenceEquals(Value, val2.Value)) return true;
			PWArray arr = (PWArray)val2;
			// Equal means the same number of elements and every value found in the other array,
			// checked both ways. Keys and order are ignored, so { 1, 2 } equals { 2, 1 }.
			if (arr._elements.Count != _elements.Count) return false;
			// compare all the values in the two arrays - they must be identical
			foreach (PWArrayElement eself in _elements) {
				if (arr._Find(eself.Value) == null) return false;
			}
			foreach (PWArrayElement eother in arr._elements) {
				if (_Find(eother.Value) == null) return false;
			}
			return true;
		}


		public override string ToString() {
			StringBuilder sb = new StringBuilder(_elements.Count*6);
			foreach (PWArrayElement e in _elements) {
				sb.Append(", ");
				if (e.Key != null) sb.Append("'").Append(e.Key).Append("'").Append("=>");
				sb.Append(e.Value is PWString ? "'" + e.Value.ToString() + "'" : e.Value.ToString());
			}
			// Substring(1) removes only the leading comma and keeps its space. For example,
			// elements 1 and 2 give "{ 1, 2 }".
			return sb.Length > 0 ? "{" + sb.ToString().Substring(1) + " }" : "{}";
		}


		public override IPWValue Clone() {
			return new PWArray(this);
		}


		/// <summary>
		/// The result shares this array's element lists, so changes made through either one show up
		/// in both.
		/// </summary>
		public override IPWValue Reference() {
			PWArray aResult = new PWArray();
			aResult._elements = _elements;
			aResult._sortedelements = _sortedelements;
			aResult._value = _elements;
			return aResult;
		}


		public override object Operate(PteExpression exp, string oper, IPWValue obj2) {
			try {
				#region null object2 operations
				if (obj2 == null) {
					if (oper == "[") {
						// array extension
						PWArrayElement elmtadd = new PWArrayElement(null, _elements.Count, new PWString(""));
						elmtadd.Value.Info.IsAssignable = true;
						Add(elmtadd);
						return elmtadd;
					} else {
						return null;
					}
				}
				#endregion
				if (oper == "[") {
					#region array index operator
					object index = PWArrayElement.ToIndex(obj2);
					PWArrayElement val = _Get(index);
					try {
						if (val == null) {
							// With EmptyArrayElement on, a missing index is created at once so it
							// can be assigned. Otherwise an assignable undefined value is
							// returned, whose CouldBeValue describes the element that an
							// assignment would create.
							if (exp.Parser.EmptyArrayElement) {
								// we auto add this index to the array and return it - we want to set this missing element, not retrieve it
								val = new PWArrayElement(this, index, new PWString(""));
								lock (_elements) {
									_elements.Add(val);
									if (val.Key != null) _sortedelements[val.LowerKey] = val;
								}
							} else {
								PWUndefined aResult = new PWUndefined();
								aResult.Info.IsAssignable = true;
								aResult.CouldBeValue = new PWArrayElement(this, index, aResult);
								return aResult;
							}
						}
						val.Value.Info.IsAssignable = true;
					} catch (Exception) {
					}
					return val;
					#endregion
				}
				#region array operators
				// everything from here down expects the right object to be an array type
				if (!(obj2 is PWArray)) throw new PteException("Array expected: {0}", obj2.ToString());
				PWArray arr2 = (PWArray)obj2;
				switch (oper) {
					case "=":
						// This is an assignement operator.
						if(!Info.IsAssignable) return null;
						// reassign the array to arr2 - discarding arr1
						arr2._Reindex();
						List<PWArrayElement> src = arr2._elements;
						_elements = new List<PWArrayElement>(src.Count);
						_sortedelements = new SortedList<object, PWArrayElement>(_elements.Capacity);
						_value = _elements;
						foreach (PWArrayElement srcElmt in src) Add(srcElmt.IndexKey, srcElmt.Value);
						_Reindex();
						return this;

					case "==":
						// return true if the two operands are the same
						return Equals(arr2);

					case "!=":
						// return false for the same check
						return !Equals(arr2);

					case "+":
					case "+=":
						Merge(arr2);
						return this;

					case "-":
					case "-=":
						Remove(arr2);
						return this;

					case "&":
					case "&=":
						// Intersection in two steps. The clone minus arr2 leaves the elements not
						// in arr2, and removing those from this array keeps only the common ones.
						PWArray diff = (PWArray)Clone();
						diff.Remove(arr2);
						Remove(diff);
						return this;

					case "|":
					case "|=":
						// union the values in the second array in to the first (non-destructive)
						foreach (PWArrayElement elmt2 in arr2) {
							// An element from arr2 is added when either of the two tests
							// holds: a new key, or a value not yet present.
							if ((elmt2.Key != null && !ContainsKey(elmt2.Key)) || !Contains(elmt2.Value)) _Set(elmt2);
						}
						return this;
					
					case "^":	// doing a bitwise ^ on arrays performs a unique add/remove merge
					case "^=":
						Clone();
						foreach (PWArrayElement elmt2 in arr2) {
							// Elements that pass the same test are added. All others are removed
							// by key, or by value when the key does not match.
							if ((elmt2.Key != null && !ContainsKey(elmt2.Key)) ^ !Contains(elmt2.Value)) _Set(elmt2);
							else if(!Remove(elmt2.Key)) RemoveByValue(elmt2.Value);
						}
						return this;

					default:
						// unsupported operator
						return base.Operate(exp, oper, obj2);
				}
				#endregion
			} catch (Exception) {
			}
			// Any exception thrown by an operator ends here and produces false.
			return false;
		}


		/// <summary>
		/// Execute Array support functions
		/// </summary>
		public override object Member(PteExpression expr, string name) {
			double result = 0;
			int count = 0;
			switch(name) {
				case "pop":
					expr.ExpectArgs(_type.Name + "." + name);
					// Returns undefined on an empty array instead of failing.
					if (Count == 0) return new PWUndefined();
					IPWValue popped = this[Count - 1];
					RemoveAt(Count - 1);
					return popped;

				case "shift":
					expr.ExpectArgs(_type.Name + "." + name);
					if (Count == 0) return new PWUndefined();
					IPWValue shifted = this[0];
					RemoveAt(0);
					return shifted;

				case "avg":
					expr.ExpectArgs(_type.Name + "." + name);
					foreach (PWArrayElement elmt in _elements) {
						if (elmt.Value is PWFloat) { result += ((PWFloat)elmt.Value).Float; count++; }
						else if (elmt.Value is PWString && double.TryParse(((PWString)elmt.Value).String, NumberStyles.Any, PWFloat.NFI, out double dr)) { result += dr; count++; }
					}
					return count == 0 ? new PWNull() : (object)Math.Round(result/count, 4);

				case "containskey":
					string sKey = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString)).ToString();
					return ContainsKey(sKey);

				case "containsvalue":
					IPWValue matchvalue = expr.Expect1Arg(_type.Name + "." + name);
					return Contains(matchvalue);

				case "count":
					return Count;

				case "fill":
					PWArray aArg = expr.ExpectArgs(_type.Name + "." + name, new Type[] { null, typeof(PWFloat) }, 2);
					Clear();
					IPWValue fillval = Box(aArg[0].Value);
					// Clear runs first, so fill replaces the contents. The count is truncated to
					// an int, and each slot gets its own clone so the elements never share one
					// value object.
					int fillcount = (int)(double)Unbox(aArg[1].Value);
					for (int i = 0; i < fillcount; this[i] = fillval.Clone(), i++) ;
					return this;

				case "filter":
					aArg = expr.ExpectArgs(_type.Name + "." + name, new Type[2], 1);
					if(aArg[0] is PWFunction) {
						// The callback is looked up with the arity of the script arguments plus
						// one. It receives the key, the value and then the extra arguments.
						PWFunction aFunction = expr.Parser.GetFunction((aArg[0] as PWFunction).BaseName, aArg.Count+ 1);
						return FilterByCallback(expr.Parser, aFunction, aArg);
					}
					return FilterByExpression(expr.Parser, aArg[0].ToString());

				case "first":
					return this[0];

				case "getunique":
					expr.ParseArguments(expr.CurrentContext, _type.Name + "." + name, 0, 0);
					PWArray aRes = new PWArray();
					foreach(PWArrayElement aElmt in _elements) {
						if(!aRes.Contains(aElmt.Value)) aRes[aElmt.IndexKey] = aElmt.Value;
					}
					return aRes;

				case "indexof":
					IPWValue searchvalue = expr.Expect1Arg(_type.Name + "." + name);
					return IndexOf(searchvalue);

				case "join":
					aArg = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWString), typeof(PWString) }, 1);
					string sSep = aArg[0].Value.ToString();
					return (aArg.Count == 1) ? Join(sSep) : Join(sSep, aArg[1].Value.ToString());

				case "keys":
					return Keys;

				case "last":
					return this[Count-1];

				case "max":
					expr.ExpectArgs(_type.Name + "." + name);
					// Only float values take part. With no float present, null is returned instead
					// of the starting sentinel.
					double dSelected = double.MinValue;
					foreach (PWArrayElement elmt in _elements) {
						if(elmt.Value is PWFloat) { 
							if(((PWFloat)elmt.Value).Float > dSelected) dSelected = ((PWFloat)elmt.Value).Float;
							count++; }
					}
					return count == 0 ? new PWNull() : dSelected;

				case "min":
					expr.ExpectArgs(_type.Name + "." + name);
					double dSelected2 = double.MaxValue;
					foreach (PWArrayElement elmt in _elements) {
						if(elmt.Value is PWFloat) {
						if(((PWFloat)elmt.Value).Float < dSelected2) dSelected2 = ((PWFloat)elmt.Value).Float;
						count++;
					}
				}
					return count == 0 ? new PWNull() : dSelected2;

				case "remove":
					IPWValue val = expr.Expect1Arg(_type.Name + "." + name);
					while (true) {
						PWArrayElement elmt = _Find(val);
						if (elmt == null) break;
						_Remove(elmt);
					}
					return this;
				
				case "removeat":
					val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWFloat));
					int index = ((PWFloat)val).Int;
					if (index >=0 && index < _elements.Count) _Remove(_elements[index]);
					return this;

				case "removebykey":
					val = expr.Expect1Arg(_type.Name + "." + name, typeof(PWString));
					PWArrayElement elmt2 = _Get(val.Value.ToString());
					if (elmt2 != null)  _Remove(elmt2);
					return this;

				case "removenulls":
					expr.ExpectArgs(_type.Name + "." + name);
					List<PWArrayElement> lstRemove = new List<PWArrayElement>();
					lock (_elements) {
						foreach (PWArrayElement elmt in _elements) {
							// Both null and undefined values are dropped.
							if(elmt.Value is PWNull || elmt.Value is PWUndefined) lstRemove.Add(elmt);
						}
						foreach (PWArrayElement eRemove in lstRemove) {
							_Remove(eRemove);
						}
					}
					return this;

				case "reverse":
					expr.ExpectArgs(_type.Name + "." + name);
					_elements.Reverse();
					_needsReindexing = true;
					return this;

				case "sort":
					PWArray arg = expr.ExpectArgs(_type.Name + "." + name, new Type[1], 0);
					if (arg.Count > 0) {
						if (arg[0] is PWFunction) {
							// A sort callback must take two arguments and return a number that is
							// negative, zero or positive.
							PWFunction f = expr.Parser.GetFunction((arg[0] as PWFunction).BaseName, 2);
							SortByCallback(expr.Parser, f);
						} else {
						SortBySubValue(arg[0].Value);
					}
					} else {
						SortByValue();
					}
					return this;

				case "sortbykey":
					expr.ExpectArgs(_type.Name + "." + name);
					SortByKey();
					return this;

				case "sum":
					expr.ExpectArgs(_type.Name + "." + name);
					foreach (PWArrayElement elmt in _elements) {
						if (elmt.Value is PWFloat) { result += ((PWFloat)elmt.Value).Float; count++; }
					}
					return count == 0 ? new PWNull() : (object)result;

				case "toxml":
					aArg = expr.ExpectArgs(_type.Name + "." + name, new Type[] { typeof(PWString), typeof(PWString), typeof(PWString) }, 1);
					string xmltag = aArg[0].ToString();
					string equals = aArg.Count > 1 ? aArg[1].ToString() : "=";
					// The default separator between sub-array pairs is ";". Substring(1) below
					// cuts exactly one character, the leading separator.
					string quote = aArg.Count > 2 ? aArg[2].ToString() : ";";
					StringBuilder sbpar = new StringBuilder(Count);
					StringBuilder sbsub = new StringBuilder();
					foreach (PWArrayElement elmt in this) {
						// Sub-arrays become child elements holding key/value pairs. Other values
						// become attributes of the outer tag.
						if (elmt.Value is PWArray) {
							StringBuilder sb2 = new StringBuilder(((PWArray)elmt.Value).Count);
							foreach (PWArrayElement subelmt in (PWArray)elmt.Value) {
								sb2.AppendFormat("{0}{1}{2}{3}", quote, subelmt.Key, equals, subelmt.Value);
							}
							sbsub.AppendFormat("<{0}>{1}</{0}>\n", elmt.Key, sb2.Length > 0 ? sb2.ToString().Substring(1) : "");
						} else {
							sbpar.AppendFormat(" {0}=\"{1}\"", elmt.Key, elmt.Value.Value);
						}
					}
					// Without child elements the tag is written self-closing.
					if(sbsub.Length <= 0) {
						return string.Format("<{0} {1} />\n", xmltag, sbpar.ToString());
					}
					return string.Format("<{0}{1}>\n{2}</{0}>\n", xmltag, sbpar.ToString(), sbsub.ToString());

				case "values":
					return Values;
			}
			// see if this name matches the name of a elmt - it's a match then return the value
			PWArrayElement elmt3 = _Get(name);
			if (elmt3 != null) return elmt3.Value;
			// base members - length
			return base.Member(expr, name);
		}


		public void SortByKey() {
			KeyComparer c = new KeyComparer();
			_elements.Sort(c);
			_Reindex();
		}

		public void SortByValue() {
			ValueComparer c = new ValueComparer();
			_elements.Sort(c);
			_Reindex();
		}

		public void SortBySubValue(object subkey) {
			SubValueComparer c = new SubValueComparer(subkey) ;
			_elements.Sort(c);
			_Reindex();
		}

		public void SortByCallback(PteParser parser, PWFunction callback) {
			CallbackComparer c = new CallbackComparer(parser, callback);
			_elements.Sort(c);
			_Reindex();
		}

		public PWArray FilterByCallback(PteParser parser, PWFunction callback, PWArray extra) {
			PWArray aResult = new PWArray(Count);
			// Slots 0 and 1 are reserved for key and value. Extra script arguments, from position
			// 1 on, follow as clones.
			List<IPWValue> aArgs = new List <IPWValue>(new IPWValue[2]);
			for (int i = 1; i < extra.Count; i++) aArgs.Add(extra[i].Clone());
			foreach(PWArrayElement aElmt in this) {
				aArgs[0] = Box(aElmt.IndexKey);
				aArgs[1] = aElmt.Value;
				IPWValue aEval = callback.Execute(parser, aArgs, this);
				// A boolean result keeps or drops the element. Any other result replaces the value
				// under the same key, so filter also works as a map.
				if (aEval is PWBool) {
					if ((aEval as PWBool).Bool) aResult.Add(aElmt.IndexKey, aElmt.Value);
				} else {
					aResult.Add(aElmt.IndexKey, aEval);
				}
			}
			aResult._Reindex();
			return aResult;
		}

		public PWArray FilterByExpression(PteParser parser, string expression) {
			// reserve the _key and _value variables in the expression parser so external variables can not interfere
			IPWValue vkey = parser.Get("_key");
			parser.Push(vkey);
			IPWValue vvalue = parser.Get("_value");
			parser.Push(vvalue);
			PWArray aResult = new PWArray(Count);
			foreach (PWArrayElement elmt in this) {
				parser.Set("_key", elmt.IndexKey);
				parser.Set("_value", elmt.Value);
				IPWValue aEval = parser.Evaluate(0, expression);
				if (aEval is PWBool) {
					if ((aEval as PWBool).Bool) aResult.Add(elmt.IndexKey, elmt.Value);
				} else {
					aResult.Add(elmt.IndexKey, aEval);
				}
			}
			aResult._Reindex();
			parser.Pop();
			parser.Pop();
			return aResult;
		}
		#endregion
	

		#region Internal Variables
		private List<PWArrayElement>				_elements;
		private SortedList<object, PWArrayElement>	_sortedelements;
		private int									_currentIndex = -1;
		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWArray), "Array");
		private bool _needsReindexing = true;			// Set if the index goes out of sync because of an raw add or delete was done
		#endregion


		#region Internal Comparers
		class KeyComparer : IComparer<PWArrayElement> {
			public int Compare(PWArrayElement x, PWArrayElement y) {
				if (x == null) { if (y == null) return 0; else return -1; }
				if (y == null) return 1;
				// Elements without a name sort before named ones and keep their positional order
				// among themselves.
				if (x.Key == null) { if (y.Key == null) return x.Index.CompareTo(y.Index); else return -1; }
				return x.Key.CompareTo(y.Key);
			}
		}

		class ValueComparer : IComparer<PWArrayElement> {
			public int Compare(PWArrayElement x, PWArrayElement y) {
				// Null elements or values sort first.
				if (x == null || x.Value == null) { if (y == null || y.Value == null) return 0; else return -1; }
				if (y == null || y.Value == null) return 1;
				return x.Value.CompareTo(y.Value);
			}
		}

		class SubValueComparer : IComparer<PWArrayElement> {
			public SubValueComparer(object subkeyindex) {
				keyindex = subkeyindex;
			}
			public int Compare(PWArrayElement x, PWArrayElement y) {
				if (x == null || x.Value == null) { if (y == null || y.Value == null) return 0; else return -1; }
				if (y == null || y.Value == null) return 1;
				// Array values are compared by their sub-element at keyindex. Plain values are
				// compared directly, and missing sub-values sort first.
				IPWValue l = x.Value is PWArray ? ((PWArray)x.Value)[keyindex] : x.Value;
				IPWValue r = y.Value is PWArray ? ((PWArray)y.Value)[keyindex] : y.Value;
				if (l == null || l.Value == null) { if (r == null || r.Value == null) return 0; else return -1; }
				if (r == null || r.Value == null) return 1;
				return l.CompareTo(r);
			}
			// Index or key of the sub value to compare.
			private object keyindex;
		}

		class CallbackComparer : IComparer<PWArrayElement> {
			public CallbackComparer(PteParser parser, PWFunction callback) {
				_parser = parser;
				_callback = callback;
			}
			public int Compare(PWArrayElement x, PWArrayElement y) {
				_args[0] = x.Value;
				_args[1] = y.Value;
				IPWValue aFlt = _callback.Execute(_parser, _args, null);
				// A non-numeric callback result counts as equal. The number is truncated to an
				// int.
				if (!(aFlt is PWFloat)) return 0;
				return ((PWFloat)aFlt).Int;
			}
			private PteParser _parser;
			private PWFunction _callback;
			private List<IPWValue> _args = new List<IPWValue>(new IPWValue[2]);
		}

		#endregion
	}
}
