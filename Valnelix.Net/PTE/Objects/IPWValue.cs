/*
 * Contract for values in the PTE engine: equality, copy versus reference, formatting, operator and
 * member dispatch through a PteExpression, ordering, and metadata.
 */
using System;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    public interface IPWValue
    {
        bool Equals(IPWValue val2);
        IPWValue Clone();
        IPWValue Reference();
        string ToString();
        string ToString(string format);
        Object Operate(PteExpression exp, String oper, IPWValue obj2);
        Object Member(PteExpression exp, String name);
        int CompareTo(Object y);

        PWValueInfo Info { get; }
        Object Value { get; }
        IPWValue Base { get; }
        bool IsValueType { get; }
    }
}
