/*
 * Wraps an array element so that it acts as a value. Nearly every member reads the value currently
 * stored in the wrapped PWArrayElement at call time and forwards to it. The "=" operator replaces
 * that stored value, and every other operator is passed on to the stored value. The type is
 * registered under the name "Element".
 */
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects {
    /**
     * An 'element' is the place where a value is stored in an array or object.
     */
    public class PWElement : IPWValue, System.IEquatable<IPWValue> {

        public static void Init() { }
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWElement), "Element");

        public bool IsValueType { get { return true; } }
        public PWValueInfo _info;
        /// <summary>
        /// Type info comes from the stored value on each read, so it follows reassignment.
        /// </summary>
        public PWValueInfo Info { get { return _element.Value.Info; } }

        private PWArrayElement _element;
        public PWElement(PWArrayElement elmt) {
            this._element = elmt;
        }

        /// <summary>
        /// Any object that is not a PWElement, null included, gives -1.
        /// </summary>
        public int CompareTo(object y) {
            PWElement oth = y as PWElement;
            if (oth == null)
                return -1;
            return _element.CompareTo(oth.Element);
        }

        /// <summary>
        /// An element on the other side is unwrapped too, so two elements holding equal values are
        /// equal.
        /// </summary>
        public bool Equals(IPWValue val2) {
            IPWValue val1 = this._element.Value;
            if (val2 is PWElement) val2 = ((PWElement)val2).Element.Value;
            return val1.Equals(val2);
        }

        public object Value { get { return _element.Value; } }

        public override int GetHashCode() {
            return _element.Value.GetHashCode();
        }

        public override string ToString() {
            return _element.Value.ToString();
        }
        public virtual string ToString(string format) {
            return _element.Value.ToString(format);
        }

        public IPWValue Clone() {
            // Only the case where the stored value is this very wrapper is caught.
            if (_element.Value == this) throw new PteException("Array element is cyclic!");
            return _element.Value.Clone();
        }

        public IPWValue Reference() {
            if (_element.Value == this) throw new PteException("Array element is cyclic!");
            return _element.Value;
        }

        public IPWValue Base { get { return _element.Value; } }

        public PWArrayElement Element {
            get { return _element; }
        }

        public object Operate(PteExpression exp, string oper, IPWValue obj2) {
            switch (oper) {
                case "=":
                    // The assignment expression yields obj2, so the caller receives the newly
                    // stored value.
                    return _element.Value = obj2;
            }
            return _element.Value.Operate(exp, oper, obj2);
        }

        public object Member(PteExpression expr, string name) {
            switch (name) {
                // Any other name is looked up among the custom methods of the stored value's type,
                // with this wrapper as the target.
                case "classname": return this.Info.TypeName;
            }
            return this.Info.ObjectType.RunCustomMethod(expr, this, name);
        }
    }
}
