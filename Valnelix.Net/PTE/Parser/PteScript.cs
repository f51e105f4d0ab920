using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Valnelix.Net.PTE;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser {
    public class PteScript {
        /// <summary>
        /// The ^ anchor holds the match at _pointer, because the Match(input, start, length)
        /// overload used by NextMatch treats that range as the whole input. [^\S\n]* eats trailing
        /// spaces and tabs but never a newline, so the line break stays for EOLN checks.
        /// </summary>
        internal static Regex reWord = new Regex(@"^(\w+)[^\S\n]*", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Accepts "3.14" and ".5"; on "5." it takes only "5" and leaves the dot unread.
        /// </summary>
        private static Regex reNumber = new Regex(@"^(\d*\.?\d+)[^\S\n]*", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        private static Regex reSpace = new Regex(@"\S+", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Two-character operators come before their one-character prefixes, so "==" is not read as
        /// "=". The (?!&gt;) lookahead refuses an operator right before '&gt;', so the "%" of
        /// "%&gt;" is never taken as an operator.
        /// </summary>
        private static Regex reOperator = new Regex(@"^(\+\+|\-\-|\^|%|==|\!=|>=|<=|=>|\/\*|<|>|\+|\-|\*|\/|&&|\|\||&|\||\[|\.|\?|\!)(?!>)[^\S\n]*", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// (?!=|&gt;) stops a plain "=" from matching the start of "==" or "=&gt;", leaving those
        /// to NextOperator.
        /// </summary>
        private static Regex reAssigner = new Regex(@"^(\+=|\-=|\*=|\|=|&=|\|\|=|&&=|%=|\^=|\+\+|--|=)(?!=|>)[^\S\n]*", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
        /// <summary>
        /// Consumes the rest of the line, its newline and all whitespace after it, blank lines
        /// included.
        /// </summary>
        private static Regex reEOLN = new Regex(@"[^\n]*(\n)?\s*", RegexOptions.Compiled | RegexOptions.Multiline);
        private static Regex reEOB = new Regex(@"^\s*%>", RegexOptions.Compiled | RegexOptions.Singleline);
        /// <summary>
        /// Unanchored: finds the next "%&gt;" anywhere ahead, together with any whitespace before
        /// it.
        /// </summary>
        private static Regex reNextEOB = new Regex(@"\s*(%>)", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Paired by index with _escapedValues, so both must keep the same order.
        /// </summary>
        private static string[] _escapedChars = {
			@"\f", // equal to 'formfeed' (\u000C) character
			@"\n", // equal to 'newline' (\u000A) character
			@"\r", // equal to 'return' (\u000D) character
			@"\t", // equal to 'horizontal tab' (\u0009) character
			@"\\", // equal to 'backslash' (\u005C) character
			@"\'", // equal to 'single-quote' (\u0027) character
			@"\""", // equal to 'double-quote' (\u0022) character
			@"\a", // equal to 'alert' (\u0007) character
		};
        private static string _escapedValues = "\f\n\r\t\\'\"\a";

        private string _source;
        /// <summary>
        /// Sorted offsets that GetLineNumber walks to find the current line.
        /// </summary>
        private  List<int> _linestarts;
        /// <summary>
        /// Added to every nonzero line number GetLineNumber returns.
        /// </summary>
        private int _startline;
        private int _linecount;
        private int _pointer = 0;
        private int _length;
        /// <summary>
        /// _stack and _userstack are pushed and popped together by Save, Restore and Pop, so their
        /// entries stay paired.
        /// </summary>
        private Stack<int> _stack;
        private Stack<object> _userstack;
        /// <summary>
        /// Set by the EOB getter to the character at _pointer and read by EOLN.
        /// </summary>
        private char _lastchar = '\x0';
        internal  IPWValue _resultvalue = new PWUndefined();
        public int prepointer = 0;
        public int skipifcount = 0;
        public int ifcount = 0;
        public int skiploopcount = 0;
        public int loopcount = 0;
        /// <summary>
        /// Sticky end flag, set by SetEOB or the EOB setter and cleared only by ClearEOB.
        /// </summary>
        private  bool _EOB = false;
        private char[] _specialChars = { '\\', '\'' };

        public PteScript(int startline, string source) {
            _source = source;
            _startline = startline;
            _linestarts = new List<int>();
            _linecount = 0;
            int nwlPointer = 0;
            _length = source.Length;
            // When the source starts with "//", digits and a newline, no line table is built, so
            // GetLineNumber gives 0 for the whole script.
            Match m = (new Regex("^//(\\d*)\\n")).Match(source);
            if (!m.Success) {
                _linestarts.Add(0);  // Remember 1st line in script
                // Stored entries are character offsets, not line counts; newlines at offsets 5
                // and 12 give entries 0, 5, 12.
                while (nwlPointer < _length && (nwlPointer = _source.IndexOf('\n', nwlPointer + 1)) >= 0) {
                    _linestarts.Add(nwlPointer);
                }
            }
            _linecount = _linestarts.Count;
            _pointer = 0;
            _stack = new Stack<int>();
            _userstack = new Stack<object>();
            _resultvalue = new PWUndefined();
        }

        public int GetLineNumber() {
            int index = 0;
            while (index < _linestarts.Count && _pointer > _linestarts[index]) { index++; }
            return (index > 0 ? index + _startline : 0);
        }

        public override string ToString() {
            int n = GetLineNumber();
            // Shows up to 100 characters from _pointer and omits the line number when it is 0.
            return (n > 0 ? String.Format("{0} Just before line {1}: {2}", GetType().Name, GetLineNumber(), _source.Substring(_pointer, Math.Min(100, _length - _pointer))) :
                String.Format("{0} Just before line: {1}", GetType().Name, _source.Substring(_pointer, Math.Min(100, _length - _pointer))));
        }

        public string[] Dump() {
            int l, u;
            try {
                // An exception from the index arithmetic, such as a negative start when _pointer
                // is under 10, is caught and gives an empty array.
                l = Math.Max(0, _source.LastIndexOfAny(new char[] {';', '\n'}, _pointer - 10));
                u = Math.Max(_length, _source.IndexOfAny(new char[] {';', '\n'}, Math.Min(_length, _pointer + 10)));
                return new string[] {
                        _source.Substring(l, _pointer - l), _source.Substring(_pointer, u - _pointer)
                    };
            } catch {}
            return new string[0];
        }

        public bool EOB {
            get {
                // The getter also records the current character into _lastchar, which EOLN depends
                // on. It then looks past whitespace, newlines included, for "%>".
                if (_EOB || _pointer >= _length) { return true; }
                _lastchar = _source[_pointer];
                int k;
                for (k = _pointer; k < _length - 1 && Char.IsWhiteSpace(_source[k]); k++) { }
                return _source[k] == '%' && _source[k + 1] == '>';
            }
            set {
                // The assigned value is not read. Any assignment moves past the next "%>", or to
                // the end when none is left, and sets the flag.
                if (!NextMatch(reNextEOB).Success) { _pointer = _length; }
                _EOB = true;
            }
        }

        public void SetEOB() {
            _EOB = true;
        }

        public void ClearEOB() {
            _EOB = false;
        }

        /// <summary>
        /// Reports the offset of the next "%&gt;", or -1, without moving the pointer.
        /// </summary>
        public int ToNextEOB() {
            for (int l = _pointer; l < _length - 1; l++) {
                if (_source[l] == '%' && _source[l + 1] == '>') { return l; }
            }
            return -1;
        }

        /// <summary>
        /// Returns the offset of the next newline or "%&gt;", or the source length when the text
        /// runs out first; the pointer does not move. On "a=1 %&gt;" from 0 it returns 4.
        /// </summary>
        public int ToNextEOLN() {
            for (int k = _pointer; k < _length; k++) {
                char c = _source[k];
                if (c == '\n') { return k; }
                if (k + 1 == _length) { return k + 1; }
                char c2 = _source[k + 1];
                if (c == '%' && c2 == '>') { return k; }
            }
            return _length - 1;
        }

        public bool EOLN {
            // True at a block end, or when the character EOB last recorded is ';' or a newline.
            // Assigning true jumps to ToNextEOLN; assigning false does nothing.
            get { return EOB || _lastchar == ';' || _lastchar == '\n'; }
            set {
                if (value) { _pointer = ToNextEOLN(); }
            }
        }

        public bool NextEOLN() {
            // Moves past the rest of the current line and any whitespace that follows.
            return NextMatch(reEOLN).Success;
        }



        public int Pointer {
            get { return _pointer; }
        }

        public int Length {
            get{ return _source.Length;}
        }

        /// <summary>
        /// Every Save must be matched by one Restore or Pop, or the stacks grow; popping an empty
        /// stack throws InvalidOperationException.
        /// </summary>
        public int Save(object obj) {
            _stack.Push(_pointer);
            _userstack.Push(obj);
            return _pointer;
        }

        public object Restore() {
            _pointer = _stack.Pop();
            return _userstack.Pop();
        }

        /// <summary>
        /// Drops the saved offset but keeps the current position, and returns the saved object.
        /// </summary>
        public object Pop() {
            _stack.Pop();
            return _userstack.Pop();
        }

        /// <summary>
        /// Returns the old offset so a caller can jump back.
        /// </summary>
        public int Goto(int ip) {
            int p = _pointer;
            _pointer = ip;
            return p;
        }

        public char CurrentChar {
            // Past the end of the source it gives '\0'.
            get { return (_pointer < _length || !EOB ? _source[_pointer] : '\0'); }
        }

        public char NextChar {
            get {
                // Advances first and then reads, so it returns the character after the old
                // position.
                _pointer++;
                return CurrentChar;
            }
        }

        public void SkipChar() {
            _pointer++;
        }

        public char PeekChar {
            get {
                return (_pointer + 1 >= _length ? '\0' : _source[_pointer + 1]);
            }
        }

        public string NextString {
            get {
                char quote = CurrentChar;
                if (quote == '\'' || quote == '"') {
                    int next;
                    string s = "";
                    _specialChars[1] = quote;
                    int start = _pointer + 1;
                    do {
                        // A quote counts as escaped, and the search goes on, when a backslash
                        // comes right before it and that backslash is not itself escaped. So
                        // 'it\'s' ends at its last quote, while "a\\" ends at its second quote.
                        next = _source.IndexOf(quote, _pointer + 1);
                        if (next < 0) { throw new PteException(this, "Matching quoted ({0}) missing:", quote); }
                        _pointer = next;
                    } while (next + 1 < _length && _source[next - 1] == '\\' && (next > 1 && _source[next - 2] != '\\'));
                    // The text between the quotes, still escaped; Expect then consumes the closing
                    // quote.
                    s = _source.Substring(start, _pointer - start);
                    Expect(quote);
                    // Other backslashes stay literal here, so 'a\n' yields a, backslash, n.
                    if (quote == '\'') {
                        s = s.Replace("\\'", "'"); // With single-quote ' we only replace the escape-char before ' 
                    } else {
                        next = s.IndexOf('\\');
                        // Each known two-character escape becomes one character, and unknown ones
                        // such as \q stay as written. The search resumes after the produced
                        // character, so "\\n" yields a backslash followed by n, not a newline.
                        while (next >= 0 && next < s.Length - 1) {
                            string ss = s.Substring(next, 2);
                            for (int k = 0; k < _escapedChars.Length; k++) {
                                if (ss == _escapedChars[k]) {
                                    s = s.Substring(0, next) + _escapedValues[k] + s.Substring(next + 2);
                                    break;
                                }
                            }
                            next = s.IndexOf('\\', next + 1);
                        }
                    }
                    Trim();
                    return s;
                } else {
                    throw new PteException(this, "Quoted string expected");
                }
            }
        }

        /// <summary>
        /// Moves the pointer to the end of the current expression. It stops on, not past, an
        /// unnested endchar, a top-level ',' or ')', or a line end. Quoted strings are skipped
        /// whole, and bracket pairs are skipped through recursive calls. On "f(x), y" it stops on
        /// the ','.
        /// </summary>
        public void FindEndOfExpression(char startchar, char endchar) {
            int nest = 0;
            while (!(CurrentChar == endchar && nest == 0) & !EOLN) {
                if (CurrentChar == startchar) {
                    nest++;
                } else if (CurrentChar == endchar) {
                    if (nest-- == 0) { return; }
                } else {
                    if (nest == 0 && CurrentChar == ',') { break; }
                    if (nest == 0 && CurrentChar == ')') { return; }
                    switch (CurrentChar) {
                        case '"':
                        case '\'':
                            // NextString already leaves the pointer after the string, so continue
                            // skips the SkipChar below.
                            string x = NextString; continue;  // To skip single string
                        case '[':
                            SkipChar(); FindEndOfExpression('[', ']'); break;  // To skip parenthesized expression
                        case '(':
                            SkipChar(); FindEndOfExpression('(', ')'); break;  // To skip parenthesized expression
                        case '{':
                            SkipChar(); FindEndOfExpression('{', '}'); break;  // To skip parenthesized expression
                    }
                }
                SkipChar();
                Trim();
            }
        }

        /// <summary>
        /// With testEOLN, spaces are skipped but a newline stops the scan, keeping the statement
        /// end visible. That scan stops before the last character, and if nothing qualifies the
        /// pointer stays put. Without testEOLN, all whitespace, newlines included, is skipped.
        /// </summary>
        public void Trim(bool testEOLN) {
            int c = -1;
            if (testEOLN) {
                for (int i = _pointer; i < _length - 1; i++) {
                    char cc = _source[i];
                    if (cc == '\n' || !Char.IsWhiteSpace(cc)) { c = i; break; }
                }
            } else {
                c = _pointer;
                while (c < _length && Char.IsWhiteSpace(_source[c])) { c++; }
            }
            if (c >= 0) { _pointer = c; }
            // A "//" comment is jumped to its line end; in the mode that skips newlines the trim
            // repeats to pass that newline as well.
            if (_pointer + 1 < _length && _source[_pointer] == '/' && _source[_pointer + 1] == '/') {
                EOLN = true;
                if (!testEOLN) { Trim(false); }
            }
        }

        /// <summary>
        /// The default stops on newlines.
        /// </summary>
        public void Trim() {
            Trim(true);
        }

        public Match NextMatch(Regex re) {
            // On success the pointer moves to the end of the match. For unanchored patterns, any
            // text between the old pointer and the match is skipped with it.
            Match m = re.Match(_source, _pointer, _length - _pointer);
            if (m.Success) { _pointer = m.Index + m.Length; }
            return m;
        }

        public Match PeekMatch(Regex re) {
            // Uses the Save stack, so the pointer is left where it was.
            Save(null);
            Match m = NextMatch(re);
            Restore();
            return m;
        }

        public Match NextMatch(Regex re, out string skipped) {
            Match m = re.Match(_source, _pointer, _length - _pointer);
            if (m.Success) {
                // skipped holds the text jumped over before the match. On failure it is the whole
                // rest of the source, and the pointer stays.
                skipped = (m.Index > 0 ? _source.Substring(_pointer, m.Index - _pointer) : "");
                _pointer = m.Index + m.Length;
            } else {
                skipped = _source.Substring(_pointer);
            }
            return m;
        }

        public string NextWord {
            get {
                if (EOB) { return ""; }
                char c = _source[_pointer];
                // Returns "" without moving when the current character cannot start a word; \w
                // also lets words begin with a digit.
                if (c != '_' && !Char.IsLetterOrDigit(c)) { return ""; }
                Match m = NextMatch(reWord);
                if (!m.Success) { return ""; }
                return (m.Groups[1].Value);
            }
        }

        public string PeekWord {
            get {
                Save(null);
                // Unlike NextWord, there is no EOB or first-character test here; the regex alone
                // decides.
                Match m = NextMatch(reWord);
                Restore();
                return (m.Success ? m.Groups[1].Value : "");
            }
        }

        public string NextNumber {
            get {
                // Requires a leading digit, so ".5" is not read here.
                if (EOB || !Char.IsDigit(_source[_pointer])) { return ""; }
                Match m = NextMatch(reNumber);
                return (m.Success ? m.Groups[1].Value : "");
            }
        }

        public string NextOperator {
            get {
                Match m = NextMatch(reOperator);
                return (m.Success ? m.Groups[1].Value : "");
            }
        }

        public string NextAssigner {
            get {
                Match m = NextMatch(reAssigner);
                return (m.Success ? m.Groups[1].Value : "");
            }
        }

        public void Expect(char c) {
            if (CurrentChar != c) { throw new PteException(this, "Unexpected symbol '{0}', expected '{1}'", CurrentChar, c); }
            _pointer++;
            Trim();
        }

        public bool ExpectOptional(char c) {
            if (CurrentChar != c) { return false; }
            _pointer++;
            Trim();
            return true;
        }

        public void ExpectWord(string w) {
            // The word comparison is case-sensitive.
            if (NextWord != w) { throw new PteException(this, "Unexpected symbol '{0}', expected '{1}'", CurrentChar, w); }
            Trim();
        }

        public void ExpectNext(char c) {
            // Checks the character after the current one and then steps past it: at "(x",
            // ExpectNext('x') leaves the pointer after the x.
            if (NextChar != c) { throw new PteException(this, "Unexpected symbol '{0}', expected '{1}'", CurrentChar, c); }
            _pointer++;
            Trim();
        }

        public bool IsOperatorChar {
            get {
                if (_pointer >= _length) { return false; }
                char c = _source[_pointer];
                switch (c) {
                    case '/':
                        // A "//" comment moves the pointer to its line end as a side effect and
                        // counts as no operator. "%>" is likewise refused, so the block end stays
                        // in place.
                        if (_pointer < _length - 1 && _source[_pointer + 1] == '/') { EOLN = true; return false; }
                        return true;
                    case '%':
                        if (_pointer < _length - 1 && _source[_pointer + 1] == '>') { return false; }
                        return true;
                    case '+':
                    case '-':
                    case '*':
                    case '&':
                    case '|':
                    case '>':
                    case '<':
                        return true;
                    case '.':
                    case '=':
                    case '!':
                    case '?':
                    case '^':
                    case '[':
                        return true;
                    default:
                        return false;
                }
            }
        }

        public bool IsComment {
            get {
                if (_pointer < _length - 1 && _source[_pointer] == '/') {
                    char c = _source[_pointer + 1];
                    switch (c) {
                        case '/':
                            EOLN = true;
                            return true;
                        case '*':
                            SkipCommentBlock();
                            return IsComment;
                    }
                }
                return false;
            }
        }

        public bool SkipCommentBlock() {
            int i = _source.IndexOf("*/", _pointer);
            // An unclosed block sends the pointer past the next "%>", or to the end, and reports
            // true.
            if (i < 0) { EOB = true; return true; }
            _pointer = i + 2;
            // The result tells whether an operator character follows the comment.
            Trim(); return IsOperatorChar;
        }

        public IPWValue ResultValue {
            get { return _resultvalue; }
            set { _resultvalue = value; }
        }
    }
}
