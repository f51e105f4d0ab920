using System;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
    /// <summary>
    /// One open IF, WHILE or FOREACH of a script, kept on the parser's compound stack until its
    /// closing /IF, /WHILE or /FOREACH. While skipType is not NONE the parser skips statements and
    /// text: a false condition, a branch after the one taken, an empty array, or the rest of a
    /// loop body after BREAK or CONTINUE. A loop runs again by moving the script back: WHILE to its
    /// keyword, so the condition is evaluated anew, FOREACH to the start of its body.
    /// </summary>
    public class PteCompound
    {
        public enum TYPE
        {
            NONE = 0,
            IF,
            ELSEIF,
            ELSE,
            WHILE,
            FOREACH,
            CONTINUE,
            BREAK
        }

        internal TYPE type;
        internal TYPE skipType;
        /// <summary>
        /// The FOREACH loop whose variables are visible here, or null.
        /// </summary>
        internal PteLoop _loop;

        private PteScript _script;
        private int _start;
        private bool _ownLoop;
        /// <summary>
        /// IF: a branch has been taken, so every later ELSEIF and ELSE is skipped.
        /// </summary>
        private bool _taken;

        private PteCompound(TYPE tp, PteScript prog, PteCompound parent)
        {
            type = tp;
            skipType = TYPE.NONE;
            _script = prog;
            _start = prog.prepointer;
            _loop = parent != null ? parent._loop : null;
        }

        /// <summary>
        /// Opens an IF, WHILE or FOREACH, or moves an open IF on to its ELSEIF or ELSE. Inside a
        /// skipped part the header is passed over unevaluated.
        /// </summary>
        public static void Save(PteParser parser, PteScript prog, TYPE type)
        {
            PteCompound current = parser.CurrentCompound;

            if (type == TYPE.ELSEIF || type == TYPE.ELSE)
            {
                if (current == null || current.type != TYPE.IF)
                    throw new PteException(prog, "{0} without IF", type);
                if (current._taken || current.skipType == TYPE.BREAK || current.skipType == TYPE.CONTINUE)
                {
                    if (current.skipType == TYPE.NONE)
                        current.skipType = type;
                    if (type == TYPE.ELSEIF)
                        prog.EOLN = true;
                    return;
                }
                current._taken = type == TYPE.ELSE || parser.EvaluateBool(prog, "ELSEIF");
                current.skipType = current._taken ? TYPE.NONE : type;
                return;
            }

            PteCompound c = new PteCompound(type, prog, current);
            if (parser.SkipType > 0)
            {
                c.skipType = type;
                c._taken = true;
                prog.EOLN = true;
            }
            else
            {
                switch (type)
                {
                    case TYPE.IF:
                        c._taken = parser.EvaluateBool(prog, "IF");
                        if (!c._taken)
                            c.skipType = TYPE.IF;
                        break;
                    case TYPE.WHILE:
                        if (!parser.EvaluateBool(prog, "WHILE"))
                            c.skipType = TYPE.WHILE;
                        break;
                    case TYPE.FOREACH:
                        PWArray array = parser.EvaluateArray(prog, "FOREACH");
                        string valuename = null;
                        if (prog.PeekWord.ToLower() == "as")
                        {
                            string word = prog.NextWord;
                            prog.Expect('$');
                            valuename = prog.NextWord;
                            if (valuename.Length == 0)
                                throw new PteException(prog, "FOREACH: Variable name expected after AS");
                        }
                        c._start = prog.Pointer;
                        PteLoop loop = new PteLoop(array, valuename, c._loop);
                        if (loop.MoveNext())
                        {
                            c._loop = loop;
                            c._ownLoop = true;
                            parser.SetLoopContext(loop);
                        }
                        else
                            c.skipType = TYPE.FOREACH;
                        break;
                }
            }
            parser._compoundStack.Push(c);
        }

        /// <summary>
        /// Closes an IF, ends or repeats a loop, or handles BREAK and CONTINUE: these skip the rest
        /// of the innermost loop's body, after which /WHILE or /FOREACH ends or repeats the loop.
        /// </summary>
        public static void Restore(PteParser parser, TYPE type)
        {
            PteCompound c = parser.CurrentCompound;
            switch (type)
            {
                case TYPE.BREAK:
                case TYPE.CONTINUE:
                    if (parser.SkipType > 0)
                        return;
                    // The stack enumerates from the innermost compound outwards.
                    foreach (PteCompound open in parser._compoundStack)
                    {
                        open.skipType = type;
                        if (open.type == TYPE.WHILE || open.type == TYPE.FOREACH)
                            return;
                    }
                    throw new PteException("{0} outside WHILE or FOREACH", type);

                case TYPE.IF:
                    if (c == null || c.type != TYPE.IF)
                        throw new PteException("/IF without IF");
                    parser._compoundStack.Pop();
                    return;

                case TYPE.WHILE:
                case TYPE.FOREACH:
                    if (c == null || c.type != type)
                        throw new PteException("/{0} without {0}", type);
                    bool again = c.skipType == TYPE.NONE || c.skipType == TYPE.CONTINUE;
                    if (type == TYPE.FOREACH && again && c._loop.MoveNext())
                    {
                        c.skipType = TYPE.NONE;
                        parser.SetLoopContext(c._loop);
                        c._script.Goto(c._start);
                        return;
                    }
                    parser._compoundStack.Pop();
                    if (type == TYPE.WHILE && again)
                        c._script.Goto(c._start);
                    else if (c._ownLoop)
                        parser.SetLoopContext(null);
                    return;
            }
        }
    }
}
