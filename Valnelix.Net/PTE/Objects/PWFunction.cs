using System;
using System.Collections.Generic;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    /// <summary>
    /// A script function declared with FUNCTION ... /FUNCTION. Each declaration registers itself
    /// in the parser's function table under "name_argumentcount", so the number of arguments
    /// chooses the overload; the entry under the bare name (no argument list, no body) only marks
    /// the name as a function. A name "type.method" makes a method of that script type, which gets
    /// the value it is called on as $this.
    /// </summary>
    public class PWFunction : PWObject
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWFunction), "Function");

        public static void Init()
        {
        }

        private string _name;
        private List<string> _arguments;
        private string _body;

        public PWFunction(Dictionary<string, PWFunction> functions, string name, List<string> arguments, string body)
        {
            _name = name;
            _arguments = arguments;
            _body = body;
            _value = name;
            functions[arguments == null ? name : string.Format("{0}_{1}", name, arguments.Count)] = this;
        }

        public string BaseName
        {
            get { return _name; }
        }

        public IList<string> ArgumentNames
        {
            get { return _arguments ?? new List<string>(); }
        }

        public override bool IsValueType
        {
            get { return false; }
        }

        public override string ToString()
        {
            return _name + "()";
        }

        public override IPWValue Clone()
        {
            return this;
        }

        public override IPWValue Reference()
        {
            return this;
        }

        public IPWValue Execute(PteExpression exp, IPWValue context, List<IPWValue> args)
        {
            return Execute(exp.Parser, args, context);
        }

        /// <summary>
        /// Runs the body with the arguments as its own variables; the caller's variables, open
        /// IF/WHILE/FOREACH blocks and loop variables are out of sight until it returns. Returns
        /// the value of RETURN, or undefined.
        /// </summary>
        public IPWValue Execute(PteParser parser, IList<IPWValue> args, IPWValue context)
        {
            if (_arguments == null)
                throw new PteException("Function '{0}()' is called without its argument list.", _name);
            if (args.Count != _arguments.Count)
                throw new PteException("Function '{0}()' expects {1} arguments, found {2}.", _name, _arguments.Count, args.Count);

            Stack<PteCompound> compounds = parser._compoundStack;
            PteLoop loop = compounds.Count > 0 ? compounds.Peek()._loop : null;
            parser.PushTrace(new object[] { this, args });
            if (loop != null)
                parser.ClearLoopContext();
            parser._compoundStack = new Stack<PteCompound>();
            parser.PushVariableStack();
            parser._functiondepth++;
            try
            {
                for (int i = 0; i < _arguments.Count; i++)
                {
                    parser.Set(_arguments[i], args[i]);
                }
                if (context != null && !(context is PWUndefined))
                    parser.Set("this", context);
                return parser.ParseFast(_body);
            }
            finally
            {
                parser._functiondepth--;
                parser.PopVariableStack();
                // A RETURN inside a FOREACH leaves that loop's variables in sight.
                bool inloop = parser._compoundStack.Count > 0 && parser._compoundStack.Peek()._loop != null;
                parser._compoundStack = compounds;
                if (loop != null)
                    parser.SetLoopContext(loop);
                else if (inloop)
                    parser.ClearLoopContext();
                parser.PopTrace();
            }
        }
    }
}
