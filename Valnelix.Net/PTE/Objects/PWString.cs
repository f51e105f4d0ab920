/*
 * Wraps a text value for the PTE script engine. The constructors take raw text, another PWString
 * or any IPWValue, Operate applies script operators, and Member answers method-style calls such as
 * split or substring. The operators =, +, -, * and their compound forms overwrite the stored value
 * in place and return this same object. Indexing, comparisons and '=>' return new results instead.
 * Equality and comparisons ignore case by lowercasing both sides.
 */
using System;
using System.Text;
using Valnelix.Net.PTE.Parser;

using Valnelix.Util;

namespace Valnelix.Net.PTE.Objects {
    public class PWString: PWObject {
        /// <summary>
        /// Registered as "String" when the static part initializes; its Name gives Member the
        /// prefix it puts in error messages.
        /// </summary>
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWString), "String");

        public static void Init() { //To force the initialization of the static part
        }

        public PWString(string s) {
            _value = s;
        }

        public PWString(PWString s) {
            _value = s._value;
        }

        /// <summary>
        /// A null value becomes the literal text "NULL", not an empty string.
        /// </summary>
        public PWString(IPWValue var) {
            _value = (var == null ? "NULL" : var.ToString());
        }

        public PWString(IPWValue var, string format) {
            _value = (var == null ? "NULL" : var.ToString(format));
        }

        /// <summary>
        /// Any non-PWString, null included, compares as less (-1). Two strings compare ignoring
        /// case, so "abc" against "ABC" gives 0.
        /// </summary>
        public override int CompareTo(object y) {
            PWString s = y as PWString;
            return s == null ? -1 : String.Compare(String, s.String, true);
        }

        /// <summary>
        /// Any IPWValue whose ToString lowercases to the same text counts as equal.
        /// </summary>
        public override bool Equals(IPWValue val2) {
            return String.ToLower() == val2.ToString().ToLower();
        }

        public override string ToString() {
            return _value.ToString();
        }

        public override IPWValue Clone() {
            return new PWString(String);
        }

        public string String {
            get { return _value.ToString(); }
        }

        public override object Operate(PteExpression exp, string oper, IPWValue obj2) {
            // A null right operand yields null for every operator, before any case is tried.
            if (obj2 == null) { return null; }
            string ss;
            switch (oper) {
                case "=":
                    // Stores the operand object itself; String and ToString read it back through
                    // ToString.
                    _value = obj2;
                    break;
                case "[":
                    ss = String;
                    // Negative indexes count from the end: "abc"[-1] becomes index 2, giving "c".
                    // An index still out of range returns "" rather than throwing.
                    int index = PWFloat.ToInt(obj2);
                    if (index < 0) { index = ss.Length + index; }
                    return (index >= 0 && index < ss.Length ? ss[index].ToString() : "");
                case "+":
                case "+=":
                    // Both forms append the operand's text to this object and return it, so "a" +
                    // "b" also changes the left operand.
                    _value = _value + obj2.ToString();
                    break;
                case "-":
                case "-=":
                    // Removes every occurrence of the operand's text: "banana" - "an" gives "ba".
                    ss = obj2.ToString();
                    _value = String.Replace(ss, "");
                    break;
                case "*":
                case "*=":
                    exp.Expect(obj2, typeof(PWFloat), "Float");
                    // The count is rounded half away from zero, so "ab" * 2.5 repeats 3 times,
                    // giving "ababab". A zero or negative count leaves an empty string, and
                    // Math.Max keeps the builder capacity from going negative.
                    int repeat = (int)Math.Round((double)obj2.Value, MidpointRounding.AwayFromZero);
                    StringBuilder sb = new StringBuilder(Math.Max(0, repeat));
                    while (repeat-- > 0) { sb.Append(Value); }
                    _value = sb.ToString();
                    break;
                case "==":
                case "!=":
                case ">":
                case ">=":
                case "<":
                case "<=":
                    // All six comparisons lowercase both sides first and return a bool, not this
                    // object; ordering uses string.CompareTo on the lowered texts.
                    ss = obj2.ToString();
                    switch (oper) {
                        case "==": return String.ToLower() == ss.ToLower();
                        case "!=": return String.ToLower() != ss.ToLower();
                        case ">":  return String.ToLower().CompareTo(ss.ToLower()) > 0;
                        case ">=":  return String.ToLower().CompareTo(ss.ToLower()) >= 0;
                        case "<":  return String.ToLower().CompareTo(ss.ToLower()) < 0;
                        case "<=":  return String.ToLower().CompareTo(ss.ToLower()) <= 0;
                    }
                    break;
                case "=>":
                    // Builds a PWArrayElement from this string's value and the right operand; this
                    // object is left unchanged.
                    return new PWArrayElement(null, _value, obj2);
                default:
                    return base.Operate(exp, oper, obj2);
            }
            return (this);
        }

        public override object Member(PteExpression expr, string name) {
            // objName, e.g. "String.replace", names the member in argument errors.
            string objName = _type.Name + "." + name;
            string f, s;
            PWArray arr;
            switch (name) {
                case "indexof":
                    s = String;
                    f = expr.Expect1Arg(objName, typeof(PWString)).ToString();
                    // Returns -1 when the text is not found.
                    return s.IndexOf(f);
                case "lastindexof":
                    s = String;
                    f = expr.Expect1Arg(objName, typeof(PWString)).ToString();
                    return s.LastIndexOf(f);
                case "length":
                    return String.Length;
                case "lower":
                    return String.ToLower();
                case "md5":
                    return s = PWBin.MD5(String);
                case "replace":
                    s = String;
                    // The first slot has no fixed type, because the code below accepts either an
                    // Array or a String there.
                    arr = expr.ExpectArgs(objName, new Type[] {null, typeof(PWString)}, 1);
                    if (arr[0] is PWArray) {
                        PWArray replaces = arr[0] as PWArray;
                        // Each key is replaced by its value in turn, in the order Keys yields
                        // them, so later pairs see earlier output. For example, {"a":"b","b":"c"}
                        // turns "ab" into "bb" and then into "cc".
                        foreach (string k in replaces.Keys) {
                            s = s.Replace(k, replaces[k].ToString());
                        }
                    } else if (arr[0] is PWString) {
                        // The String form needs both the search text and the replacement text.
                        if (arr.Count != 2) { throw new PteException(expr.Script, "{0}: Argument of type 'String' expected.", objName); }
                        f = arr[0].ToString();
                        return s.Replace(f, arr[1].ToString());
                    } else {
                        throw new PteException(expr.Script, "{0}: Argument of type 'String' or 'Array' expected.", objName);
                    }
                    return s;
                case "split":
                    s = String;
                    arr = expr.ExpectArgs(objName, new Type[] {typeof(PWString), typeof(PWFloat)}, 1);
                    f = arr[0].ToString();
                    // A count caps the number of parts, and the last part keeps the rest: "a,b,c"
                    // split on "," with 2 gives "a" and "b,c".
                    if (arr.Count > 1) { return s.Split(new string[]{f}, PWFloat.ToInt(arr[1]), StringSplitOptions.None); }
                    return s.Split(new string[]{f}, StringSplitOptions.None);
                case "substring":
                    s = String;
                    arr = expr.ExpectArgs(objName, new Type[] {typeof(PWFloat), typeof(PWFloat)}, 1);
                    int index = PWFloat.ToInt(arr[0]);
                    // A negative start counts from the end and is clamped at 0, and any start is
                    // clamped to the length. For example, "abcdef" with -2 starts at 4, giving
                    // "ef".
                    if (index < 0) { index = Math.Max(0, s.Length + index); }
                    index = Math.Min(s.Length, index);
                    if (arr.Count == 1) { return s.Substring(index); }
                    int length = PWFloat.ToInt(arr[1]);
                    // A negative length marks where to stop, counted back from the end. On
                    // "abcdef" with start 1 and length -2 the length is 6 + (-2 - 1) = 3, giving
                    // "bcd"; results below zero become 0.
                    if (length < 0) { length = Math.Max(0, s.Length + (length - index)); }
                    // Lengths past the end are cut to what remains: start 4 with length 10 on
                    // "abcdef" gives "ef".
                    length = Math.Min(length, s.Length - index);
                    return s.Substring(index, length);
                case "trim":
                    s = String;
                    // Checks the call's arguments against an empty type list before trimming.
                    arr = expr.ExpectArgs(objName, new Type[] {  }, 0);
                    return s.Trim();
                case "upper":
                    return String.ToUpper();
                case "urldecode":
                    s = String;
                    arr = expr.ExpectArgs(objName, new Type[] { }, 0);
                    return s = Http.UrlDecode(s);
                case "urlencode":
                    s = String;
                    arr = expr.ExpectArgs(objName, new Type[] { }, 0);
                    return s = Http.UrlEncode(s);
            }
            // Names not handled here go to the base object's members.
            return base.Member(expr, name);
        }

    }
}
