/*
 * Evaluates script expressions by reading characters from a PteScript cursor and building IPWValue
 * results in a single recursive descent pass. The public Evaluate stores the script and starting
 * context. The private Evaluate then alternates between parsing a primary value (variable, string,
 * number, array, parenthesised group or word) and handing the next operator to EvaluateOperator.
 * EvaluateOperator recurses back into Evaluate for the right side and calls Operate to combine or
 * assign values. Function calls and indirect methods parse their arguments through the same
 * Evaluate and look functions up on the shared PteParser. The script cursor, the recursion counter
 * and the stored context are shared by every nested call, so the public Evaluate must run before
 * any argument helper that reads the stored context.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
    public class PteExpression
    {
        /// <summary>
        /// Depth of nested private Evaluate calls. It is raised on entry and lowered in the finally
        /// block, so the 101st nested level throws "Stack overflow" while returns and exceptions
        /// keep the count balanced.
        /// </summary>
        private int _recursionCount;
        /// <summary>
        /// Cursor over the script text. Every parsing step advances it, so each nested call
        /// continues exactly where the previous one stopped.
        /// </summary>
        private PteScript _script;
        private PteParser _parser;
        /// <summary>
        /// Context given to the public Evaluate. Expect1Arg and ExpectArgs parse their arguments
        /// against it, not against the value currently being built.
        /// </summary>
        private IPWValue _context;
        /// <summary>
        /// Consulted for lowercased words that are neither static values nor constructors. A
        /// non-null return is boxed and takes precedence over the true, false, null and undefined
        /// keywords and over registered functions.
        /// </summary>
        public event PteParser.CustomWordHandler ParseCustomWord;

        /// <summary>
        /// The handler argument becomes the event's whole invocation list; null leaves custom words
        /// unhandled.
        /// </summary>
        public PteExpression(PteParser parser, PteParser.CustomWordHandler wordHandler)
        {
            _parser = parser;
            ParseCustomWord = wordHandler;
        }

        public PteParser Parser
        {
            get { return _parser; }
        }

        public PteScript Script
        {
            get { return _script; }
        }

        public IPWValue CurrentContext
        {
            get { return _context; }
        }

        /// <summary>
        /// Stores the script and context for the argument helpers, then parses from the script's
        /// current position until a delimiter, the end of line or the end of block.
        /// </summary>
        public IPWValue Evaluate(IPWValue ctx, PteScript prog)
        {
            _script = prog; _context = ctx;
            return Evaluate(ctx);
        }

        /// <summary>
        /// Parses one expression in a loop that either applies an operator to the value built so
        /// far or parses a primary, repeating while the cursor rests on an operator character. It
        /// stops without consuming ')', ',', ';', ']', '}' or ':', so the caller can check its own
        /// delimiter.
        /// </summary>
        private IPWValue Evaluate(IPWValue context)
        {
            // The incoming context is kept in result, so every primary and every right-hand
            // operand is evaluated against the caller's context rather than against the value
            // built so far.
            IPWValue result = context;

            try
            {
                // Checked first so that the matching decrement in finally also covers the early
                // returns below.
                if (++_recursionCount > 100) throw new PteException("Stack overflow");
                // An empty remainder or a comment yields undefined rather than an error.
                if (_script.EOB) return new PWUndefined();
                if (_script.IsComment) return new PWUndefined();
                if (context == null) context = new PWUndefined();
                // Starts as undefined so that an operator at the very start, as in -5 or !x,
                // reaches Operate with no left operand and is handled as unary.
                IPWValue tmpContext = new PWUndefined();
                _script.Trim();
                do
                {
                    // Only work on a copy while evaluating to keep the state
                    // of the current context both for processing and error messages
                    context = context.Base;
                    // The '.' operator sets a format name. Clearing it on every pass means it
                    // survives only when a member access is the last step of the expression.
                    _parser.FormatName = null;	// Make sure we have no obsolete format info
                    // EvaluateOperator returns false when no assigner or operator can be read, or
                    // when a comment block cannot be skipped; parsing then falls through to a
                    // primary value.
                    if (!_script.IsOperatorChar || !EvaluateOperator(ref context, result, ref tmpContext))
                    {
                        // At end of line, the value built so far is the result.
                        if (_script.EOLN) return tmpContext;
                        context = result;
                        switch (_script.CurrentChar)
                        {
                            case '$':
                                // After $name, a '(' turns the variable into the target of an
                                // indirect method call.
                                tmpContext = GetVariable(context);
                                // Check for environment method, like $(method)(arg ...)
                                if (_script.CurrentChar == '(') tmpContext = ExecuteIndirectCustomMethod(context, tmpContext);
                                break;
                            case '"':
                            case '\'':
                                tmpContext = new PWString(_script.NextString);
                                break;
                            case '(':
                                // The nested Evaluate stops at ')' without consuming it, so Expect
                                // checks and skips it here.
                                _script.SkipChar();
                                tmpContext = Evaluate(context);
                                _script.Expect(')');
                                break;
                            case ')':   // Closing of a sub-expression
                            case ',':
                            case ';':
                            case ']':
                            case '}':
                            case ':':   // Used to distinguish different ifs
                                // These delimiters end the expression without being consumed; the
                                // caller that opened the group, list or condition expects them.
                                return tmpContext;
                            case '{':
                                tmpContext = EvaluateArray(context);
                                break;
                            default:
                                if (Char.IsNumber(_script.CurrentChar))
                                {
                                    // Every number becomes a PWFloat, including hexadecimal
                                    // literals.
                                    tmpContext = EvaluateNumber();
                                }
                                else if (Char.IsLetter(_script.CurrentChar))
                                {
                                    // Words are matched case-insensitively and tried in a fixed
                                    // order: static values, then a constructor when '(' follows,
                                    // then the custom word handler, then the literal keywords, and
                                    // finally registered functions.
                                    string name = _script.NextWord.ToLower();
                                    IPWValue result2 = PWStatic.Parse(this, name);
                                    if (result2 == null && _script.CurrentChar == '(')
                                    {
                                        result2 = PWObject.Construct(this, name);
                                    }
                                    if (result2 == null)
                                    {
                                        object custom = ParseCustomWord == null ? null : ParseCustomWord(this, name);
                                        if (custom != null)
                                        {
                                            result2 = PWObject.Box(custom);
                                        }
                                        else
                                        {
                                            switch (name)
                                            {
                                                case "true":
                                                    result2 = new PWBool(true);
                                                    break;
                                                case "false":
                                                    result2 = new PWBool(false);
                                                    break;
                                                case "null":
                                                    result2 = new PWNull();
                                                    break;
                                                case "undefined":
                                                    result2 = new PWUndefined();
                                                    break;
                                                default:
                                                    PWFunction fct;
                                                    // A registered function name followed by '(' is
                                                    // called. Without parentheses, the function object
                                                    // itself becomes the value.
                                                    if (_parser._functions.TryGetValue(name, out fct))
                                                    {
                                                        if (_script.CurrentChar == '(')
                                                            result2 = EvaluateFunction(context, name);
                                                        else result2 = fct;
                                                    }
                                                    else throw new PteException("Unknown class, function or keyword: '{0}'", name);
                                                    break;
                                            }
                                        }
                                    }
                                    tmpContext = result2;
                                }
                                else throw new PteException("Unexpected symbol: '{0}'", _script.CurrentChar.ToString());
                                break;
                        }
                        // The new value becomes the left operand for the next operator in the
                        // loop.
                        context = tmpContext;
                    }
                }
                while (_script.IsOperatorChar);
                return tmpContext;
            }
            catch (PteExit exit)
            {
                // PteExit and PteException pass up unchanged, so exits and already-positioned
                // errors are not rewrapped at each nesting level.
                throw exit;
            }
            catch (PteException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any other exception from a value or library call becomes a PteException carrying
                // the script position and the original message.
                throw new PteException(_script, e.Message);
            }
            finally
            {
                _recursionCount--;
            }
        }
        /// <summary>
        /// Handles $var("name", args...). The first argument must be a string naming the method,
        /// and the call is resolved as the variable's type name, a dot and the lowercased name,
        /// with the count of the remaining arguments selecting the overload. For example, a value
        /// whose type name is T used as $v("Trim", 1) looks up "T.trim" with one argument.
        /// </summary>
        private IPWValue ExecuteIndirectCustomMethod(IPWValue context, IPWValue result)
        {
            _script.SkipChar();
            List<IPWValue> args = new List<IPWValue>();
            string name = null;
            while (_script.CurrentChar != ')')
            {
                // Each argument is a full nested expression that stops at ',' or ')'.
                IPWValue argument = Evaluate(context);
                if (_script.CurrentChar == ',') _script.SkipChar();
                // The first argument is taken as the method name. Later assignable arguments are
                // cloned so the callee cannot change the variable they came from, while arrays and
                // custom objects are passed as the same instance.
                if (name == null)
                {
                    if (!(argument is PWString)) throw new PteException(_script, "{0}: Argument of type 'String' expected.", result.Info.TypeName);
                    name = argument.Value.ToString().ToLower();
                }
                else args.Add(argument.Info.IsAssignable && !(argument is PWArray) && !(argument is PWCustom) ? argument.Clone() : argument);
            }
            _script.Expect(')');
            name = string.Format("{0}.{1}", result.Info.TypeName, name);
            PWFunction type = Parser.GetFunction(name, -1);
            PWFunction member = Parser.CheckFunction(name, args.Count);
            // With no further arguments and no matching overload, the result of the -1 lookup is
            // returned as a value instead of being executed.
            if (args.Count == 0 && member == null) return type;
            if (member == null) throw new PteException(_script, "There is no known function '{0}.{1}' with {2} arguments.", result.Info.TypeName, name, args.Count);
            result = member.Execute(this, context, args);
            return result;
        }
        /// <summary>
        /// A second character of x or X marks a hexadecimal literal. The whole word is read and its
        /// two-character prefix dropped before parsing, so 0x1F becomes 31. When that parse fails,
        /// control falls through to the decimal number reader.
        /// </summary>
        private IPWValue EvaluateNumber()
        {
            try
            {
                if (_script.PeekChar == 'x' || _script.PeekChar == 'X')
                {
                    int hexadecimal;
                    string hex = _script.NextWord;
                    if (int.TryParse(hex.Substring(2), NumberStyles.HexNumber, PWFloat.NFI, out hexadecimal))
                    {
                        return new PWFloat(hexadecimal);
                    }
                }
                return new PWFloat(_script.NextNumber);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        /// <summary>
        /// Builds an array from {a, b, ...}. Each element is a nested expression, and undefined
        /// results are dropped, so {} and a trailing comma add nothing. PWElement results are
        /// stored under their own index key instead of being appended.
        /// </summary>
        private IPWValue EvaluateArray(IPWValue context)
        {
            IPWValue result;
            PWArray array = new PWArray();
            do
            {
                _script.SkipChar();	// The '{' and ',' can both be skipped
                _script.Trim(false);
                IPWValue tmp = Evaluate(context);
                if (!(tmp is PWUndefined))
                    if (tmp is PWElement)
                        array[((PWElement)tmp).Element.IndexKey] = tmp.Base;
                    else array.Add(tmp);
            }
            while (_script.CurrentChar == ',');
            _script.Trim(false);
            _script.Expect('}');
            result = array;
            return result;
        }
        /// <summary>
        /// Reads and applies one operator and returns true if it did. context receives the value to
        /// continue from, and startcontext is the caller's original context for right-hand
        /// operands. result holds the left operand on entry and the outcome on exit.
        /// </summary>
        private bool EvaluateOperator(ref IPWValue context, IPWValue startcontext, ref IPWValue result)
        {
            object tmpResult;
            IPWValue tmpCtx;
            string name;

            // Assigners are tried before ordinary operators; an empty string means the cursor is
            // not on one.
            string op = _script.NextAssigner;
            if (op.Length > 0)
            {
                context = startcontext;
                tmpCtx = Evaluate(context);
                // For ++ and -- the evaluated operand becomes the target and the right side
                // becomes undefined. Operate then passes the undefined operand on to the target's
                // own Operate.
                if (op == "++" || op == "--")
                {
                    result = tmpCtx;
                    tmpCtx = new PWUndefined();
                }

                // Only a left side marked assignable can receive an assignment.
                if (!result.Info.IsAssignable) throw new PteException(_script, "Can not assign to a value: '{0}({1})'", tmpCtx.Info.TypeName, tmpCtx.ToString());
                IPWValue clone = Operate(result, tmpCtx, op).Clone();
                result = clone;
                context = result;
                return true;
            }
            op = _script.NextOperator;
            if (op.Length == 0) return false;
            switch (op)
            {
                case "/*":
                    // When SkipCommentBlock reports failure, false is returned and Evaluate parses
                    // a primary at the cursor.
                    if (_script.SkipCommentBlock())
                        return EvaluateOperator(ref context, startcontext, ref result);
                    return false;
                case ".":
                    name = _script.NextWord;
                    // Member lookup uses the lowercased name, so it is case-insensitive. The
                    // spelling as written is kept for the error message and the format name.
                    tmpResult = context.Member(this, name.ToLower());
                    if (tmpResult is PWObjectType.UnknownMember) throw new PteException(_script, "Unknown member '{0}' for type '{1}'", name, context.Info.TypeName);
                    _parser.SetFormatName(context, name);
                    result = PWObject.Box(tmpResult);
                    context = result;
                    break;
                case "[":
                    // Array indexing can be an assignable
                    if (context is PWUndefined || context is PWNull) throw new PteException(_script, "Illegal operator '{0}' for type '{1}'", op, context.Info.TypeName);
                    // Empty brackets pass a null index to Operate. Otherwise the index expression
                    // is evaluated with the indexed value as its context and reduced to its Base.
                    tmpCtx = _script.CurrentChar == ']' ? null : Evaluate(context).Base;
                    result = Operate(context, tmpCtx, op);
                    _script.Expect(']');
                    context = result;
                    break;
                case "?":	// Conditional operator
                    // The condition must already be a PWBool; no other value counts as true or
                    // false.
                    if (!(context is PWBool)) throw new PteException(_script, "Boolean expected for '?' operator.");
                    // Only the chosen branch is evaluated. On true, the cursor then skips the else
                    // branch up to ';' or the end of input. On false, it first skips to ':' and
                    // then evaluates the else branch.
                    if (((PWBool)context).Bool)
                    {
                        result = Evaluate(context);
                        _script.Expect(':');
                        _script.FindEndOfExpression('\0', ';');
                    }
                    else
                    {
                        _script.FindEndOfExpression('\0', ':');
                        _script.Expect(':');
                        result = Evaluate(context);
                    }
                    context = result;
                    break;
                default:
                    // For binary operators, an assignable left operand is cloned so the variable
                    // itself is not changed. The right operand is a full nested Evaluate call that
                    // absorbs every following operator, so there is no precedence: 2*3+1 computes
                    // 3+1 first and gives 8.
                    context = startcontext;
                    if (result.Info.IsAssignable) result = result.Clone();
                    tmpCtx = Evaluate(context).Base;
                    result = Operate(result, tmpCtx, op);
                    context = result;
                    break;
            }
            return true;
        }

        /// <summary>
        /// Compares the exact runtime type, so a subclass of the expected type is rejected.
        /// </summary>
        public IPWValue Expect(IPWValue val, Type type, string typename)
        {
            if (val.GetType() != type) throw new PteException(_script, "Variable of type '{0}' expected, found '{1}'", typename, (val.Info.TypeName));
            return val;
        }

        /// <summary>
        /// Skips the '$' and reads the following word as the variable name. Its case is kept as
        /// written, unlike function and member names.
        /// </summary>
        private IPWValue GetVariable(IPWValue context)
        {
            _script.SkipChar();
            string name = _script.NextWord;
            return _parser.Get(name);
        }

        /// <summary>
        /// Combines two values for an operator. A non-assignable undefined left side means a unary
        /// operator: - and + on numbers, ! on booleans. An undefined or null right side is handled
        /// separately. '=' on an assignable left side writes through Parser.Set, other cases go to
        /// the left value's own Operate, and a null outcome raises an error.
        /// </summary>
        public IPWValue Operate(IPWValue obj, IPWValue obj2, string oper)
        {
            object result;
            if (obj is PWUndefined && !obj.Info.IsAssignable)
            {
                if (obj2 is PWFloat)
                {
                    switch (oper)
                    {
                        case "-": return new PWFloat(-(double)obj2.Value);
                        case "+": return new PWFloat(obj2);
                    }
                }
                if (obj2 is PWBool)
                {
                    switch (oper)
                    {
                        case "!": return new PWBool(!(bool)obj2.Value);
                    }
                }
            }

            // With undefined or null on the right, == and != compare only runtime types. The left
            // side equals the right only when it has the very same type, so an undefined value
            // does not equal null.
            if (obj2 is PWUndefined || obj2 is PWNull)
            {
                switch (oper)
                {
                    case "==": result = obj.GetType() == obj2.GetType(); break;
                    case "!=": result = obj.GetType() != obj2.GetType(); break;
                    case "=":
                        result = obj2.Clone();
                        // Assigning null or undefined stores a clone under the variable's name.
                        // Array elements and unnamed values go to their own Operate instead.
                        if (obj.Info.Name != null && obj.Info.IsAssignable && !(obj is PWElement)) Parser.Set(obj.Info.Name, result);
                        else result = obj.Operate(this, oper, obj2);
                        break;
                    default:
                        result = obj.Operate(this, oper, obj2);
                        if (result == null) throw new PteException(_script, "Invalid operator '{0}' for types {1} and {2}", oper, obj.Info.TypeName, obj2.Info.TypeName);
                        break;
                }
                if (result != null) return PWObject.Box(result);
                else throw new PteException(_script, "Right operand can not be a '{0}' for operator '{1}'", obj.Info.TypeName, oper);
            }

            // Do NOT do a clone here, because we need a direct reference!
            switch (oper)
            {
                case "=":
                    // Assigning to a missing array slot: the undefined value carries the pending
                    // element, which joins its owner array only at this point. Value types are
                    // stored as their boxed raw value; other values are stored as the operand
                    // itself.
                    if (obj is PWUndefined && ((PWUndefined)obj).CouldBeValue is PWArrayElement)
                    {
                        PWArrayElement parent = (PWArrayElement)((PWUndefined)obj).CouldBeValue;
                        parent.Owner.Add(parent);
                        parent.Value = obj2.IsValueType ? PWObject.Box(obj2.Value) : obj2;
                        obj = new PWElement(parent);
                        result = obj2;
                    }
                    else if (obj.Info.IsAssignable && !(obj is PWElement))
                    {
                        // For a plain variable, value types are stored by value, and a named array
                        // is cloned so that two variables do not share it. Other values are stored
                        // through Reference().
                        if (obj2.IsValueType)
                        {
                            if (obj2.Value is PWArray && ((PWArray)obj2.Value).Info.Name != null) Parser.Set(obj.Info.UsedName, result = ((PWArray)obj2.Value).Clone());
                            else Parser.Set(obj.Info.UsedName, result = obj2.Value);
                        }
                        else Parser.Set(obj.Info.UsedName, result = obj2.Reference());
                    }
                    else result = obj.Operate(this, oper, obj2);
                    break;
                default: result = obj.Operate(this, oper, obj2); break;
            }
            if (result == null) throw new PteException(_script, "Illegal operator '{0}' for types '{1}' and '{2}'", oper, obj.Info.TypeName, obj2.Info.TypeName);
            return PWObject.Box(result);
        }

        /// <summary>
        /// Parses a parenthesised, comma-separated list; () gives an empty array.
        /// </summary>
        private PWArray ParseArguments(IPWValue ctx)
        {
            PWArray args = new PWArray();
            _script.Expect('(');
            if (_script.CurrentChar != ')')
                do
                {
                    IPWValue val = Evaluate(ctx);
                    args.Add(val);
                }
                while (_script.ExpectOptional(','));
            _script.Expect(')');
            return args;
        }

        public PWArray ParseArguments(IPWValue ctx, string caller, int min, int max)
        {
            PWArray args = ParseArguments(ctx);
            if (args.Count < min) throw new PteException(_script, "{0}: Not enough arguments: expected {1}", caller, min.ToString());
            if (args.Count > max) throw new PteException(_script, "{0}: Too many arguments: expected {1}", caller, max.ToString());
            return args;
        }

        /// <summary>
        /// A null type accepts any argument, and an argument whose Base is PWNull passes any type
        /// check. An element wrapper passes when its base has the type, and then the base is
        /// returned instead of the wrapper.
        /// </summary>
        public IPWValue ExpectArg(string caller, PWArray args, int index, Type type)
        {
            if (index >= args.Count) throw new PteException(_script, "{0}: Not enough arguments: expected {1}", caller, index.ToString());
            IPWValue result = args[index];
            if (result == null || type != null && !(result.Base is PWNull) && result.GetType() != type)
            {
                if (result is PWElement && ((result as PWElement).Base.GetType() == type)) return args[index].Base;
                throw new PteException(_script, "{0}: Argument of type '{1}' expected, found '{2}'.", caller, PWObjectType.GetTypeName(type), PWObjectType.GetTypeName(result.GetType()));
            }
            return args[index];
        }

        public IPWValue Expect1Arg(string caller)
        {
            return Expect1Arg(caller, null);
        }

        public IPWValue Expect1Arg(string caller, Type type)
        {
            // Parses against the context stored by the public Evaluate, so this is meaningful only
            // during an evaluation.
            PWArray args = ParseArguments(_context, caller, 1, 1);
            return (ExpectArg(caller, args, 0, type));
        }

        /// <summary>
        /// Accepts between minimum and types.Length arguments and checks each present one against
        /// the type at its position. For types {String, Float} with minimum 1, either one or two
        /// arguments are accepted.
        /// </summary>
        public PWArray ExpectArgs(string caller, Type[] types, int minimum)
        {
            PWArray args = ParseArguments(_context, caller, minimum, types.Length);
            PWArray ret = new PWArray(args.Count);
            for (int i = 0; i < args.Count; i++)
            {
                ret[i] = ExpectArg(caller, args, i, types[i]);
            }
            return ret;
        }

        public PWArray ExpectArgs(string caller, params Type[] types)
        {
            return ExpectArgs(caller, types, types.Length);
        }

        /// <summary>
        /// Functions are looked up under the lowercased name, an underscore and the argument count,
        /// so max(1, 2) looks up "max_2". Each argument count therefore needs its own registered
        /// entry.
        /// </summary>
        internal IPWValue EvaluateFunction(IPWValue context, string name)
        {
            List<IPWValue> arguments = new List<IPWValue>();
            bool hasargs = false;
            if (_script.CurrentChar == '(')
            {
                hasargs = true;
                _script.SkipChar();
                while (_script.CurrentChar != ')')
                {
                    IPWValue arg = Evaluate(context);
                    if (_script.CurrentChar == ',') _script.SkipChar();
                    arguments.Add(arg.Info.IsAssignable && !(arg is PWArray) && !(arg is PWCustom) ? arg.Clone() : arg);
                }
                _script.Expect(')');
            }
            string syntax = string.Format("{0}_{1}", name.ToLower(), arguments.Count);
            PWFunction fct;
            if (!_parser._functions.TryGetValue(syntax, out fct)) throw new PteException(_script, "There is no known function '{0}' with {1} arguments.", name, arguments.Count);
            // Without parentheses, the zero-argument entry is returned as a function value instead
            // of being executed.
            if (!hasargs) return fct;
            return fct.Execute(this, context, arguments);
        }
    }
}
