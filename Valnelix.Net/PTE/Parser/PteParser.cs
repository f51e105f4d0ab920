/*
 * Runs templates in which `<% ... %>` tags sit inside literal text, and sends both the literal
 * text and the statement results to the inherited output. Parse walks the tags. It hands plain
 * tags to ParseStatement, which splits keywords between PteCompound (control flow) and
 * ParseKeyword (everything else). Expressions go through Evaluate, which builds a PteExpression
 * over the current context. Variables live in `_variables`, or in the active loop when one is set.
 * User functions live in `_functions` under a lowercased name plus argument count. Scratch state
 * such as the context stack, formats and blocks is per-instance, and Clear resets it between runs.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;
using System.Net;
using Valnelix.Net.PTE.Objects;

namespace Valnelix.Net.PTE.Parser
{
  /// <summary>
  /// Instance state holds one run's variables, functions and stacks, while the static regexes and
  /// Init calls are shared by every parser.
  /// </summary>
  public class PteParser : Valnelix.Net.Parser
  {
    #region Statics

    /// <summary>
    /// Calls Init on every built-in value type so each can register what it provides before a
    /// script runs; the constructor calls it each time.
    /// </summary>
    public static void Init()
    {
      PWArray.Init();
      PWBool.Init();
      PWCustom.Init();
      PWDateTime.Init();
      PWElement.Init();
      PWFile.Init();
      PWFloat.Init();
      PWFunction.Init();
      PWHttp.Init();
      PWMath.Init();
      PWNull.Init();
      PWUndefined.Init();
      PWObject.Init();
      PWRegEx.Init();
      PWStatic.Init();
      PWString.Init();
      PWSystem.Init();
    }

    private static Dictionary<string, PWArray> _sessionVars = new Dictionary<string, PWArray>();

    /// <summary>
    /// Finds the next tag opener; group 1 holds block, /block, function, /function or "=" when the
    /// tag starts with one, and is empty for a plain statement tag.
    /// </summary>
    private static Regex reScript = new Regex(@"<%\s*(block|/block|function|/function|=)?\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Applied just after a BLOCK tag: group 1 is the name expression up to the closing `%&gt;`,
    /// group 2 the trimmed body up to `&lt;% /block %&gt;`.
    /// </summary>
    private static Regex reBlock = new Regex(@"\s*(.*?)\s*%>\s*(.*?)\s*<%\s*/block\s*%>\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Template form of a function: name(args), then `%&gt;`, then the body inside `&lt;% ...
    /// %&gt;`, then `&lt;% /function`; group 3 holds the body.
    /// </summary>
    private static Regex reFunction = new Regex(@"^\s*([\w.]*)\(([^)]*)\)\s*%>\s*<%\s*(.*?)%>\s*<%\s*/function\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    /// <summary>
    /// Script form, "function name(args) body /function", which must be preceded by whitespace;
    /// ParseFunctions runs it over a whole file.
    /// </summary>
    private static Regex reFastFunction = new Regex(@"\s+function\s+([\w.]*)\(([^)]*)\)\s*(.*?)/function\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.Singleline);
    /// <summary>
    /// Same shape as the script form but anchored at the start, for use once the FUNCTION keyword
    /// has already been consumed.
    /// </summary>
    private static Regex reFunctionAfterKeyword = new Regex(@"^\s*([\w.]*)\(([^)]*)\)\s*(.*?)/function\s*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.Singleline);
    /// <summary>
    /// Reads the leading keyword of a statement, which may carry a leading slash, skipping an
    /// optional `&lt;%` in front; a bare `%&gt;` also matches, so the end of a tag is seen as a
    /// keyword.
    /// </summary>
    private static Regex reKeyword = new Regex(@"^(?:<%)?\s*(\/?[a-z_]+\w*|%>)[^\S\n]*", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    #endregion

    #region Types

    /// <summary>
    /// Pairs a start position with a piece of block text wrapped as a PWString.
    /// </summary>
    internal class Block
    {
      private int _startindex;
      private PWString _block;

      internal Block( int index, string blk )
      {
        _startindex = index;
        _block = new PWString( blk );
      }
    }
    #endregion

    #region Events

    public delegate object CustomWordHandler( PteExpression expr, string name );
    /// <summary>
    /// Add and remove swap the handler with a compare-exchange loop: if another thread changed
    /// `_wordHandler` between the read and the exchange, the loop retries with the newer value, so
    /// no subscription is lost without a lock.
    /// </summary>
    public event CustomWordHandler ParseCustomWord
    {
      add
      {
        CustomWordHandler x = this._wordHandler;
        CustomWordHandler prev;
        do
        {
          prev = x;
          CustomWordHandler y = ( CustomWordHandler )Delegate.Combine( prev, value );
          x = System.Threading.Interlocked.CompareExchange<CustomWordHandler>( ref this._wordHandler, y, prev );
        }
        while( x != prev );
      }


      remove
      {
        CustomWordHandler x = this._wordHandler;
        CustomWordHandler prev;
        do
        {
          prev = x;
          CustomWordHandler y = ( CustomWordHandler )Delegate.Remove( prev, value );
          x = System.Threading.Interlocked.CompareExchange<CustomWordHandler>( ref this._wordHandler, y, prev );
        }
        while( x != prev );
      }
    }
    /// <summary>
    /// Passed to every PteExpression that Evaluate creates, so custom words resolve through
    /// whatever handlers are attached at that moment.
    /// </summary>
    private CustomWordHandler _wordHandler;
    #endregion

    #region Members

    /// <summary>
    /// Resolved paths of libraries already loaded; LIBRARY skips a path that is listed here.
    /// </summary>
    internal List<string> _libraries = new List<string>();
    /// <summary>
    /// Keys are either the lowercased bare name or "name_argcount", so overloads by argument count
    /// sit side by side.
    /// </summary>
    internal Dictionary<string, PWFunction> _functions = new Dictionary<string, PWFunction>();
    internal Dictionary<Type, Dictionary<string, PWFunction>> _custommethods = new Dictionary<Type, Dictionary<string, PWFunction>>();

    internal PWRequest _request;
    /// <summary>
    /// Open IF/ELSEIF/ELSE/FOREACH/WHILE compounds; the top entry decides whether text and
    /// statements are currently skipped.
    /// </summary>
    internal Stack<PteCompound> _compoundStack = new Stack<PteCompound>();
    /// <summary>
    /// Parse reports unclosed compounds only while this is zero.
    /// </summary>
    internal int _functiondepth;

    private PWArray _variables = new PWArray( 20 );
    /// <summary>
    /// Context values for expressions; `_stackPointer` remembers its depths so
    /// SaveStack/RestoreStack can drop whatever a nested evaluation left behind.
    /// </summary>
    private PWArray _contextStack = new PWArray();
    private Stack<int> _stackPointer = new Stack<int>();
    private Stack<PWArray> _stackVariables = new Stack<PWArray>();
    /// <summary>
    /// Holds either message strings or object[] pairs of {PWFunction, argument list}; GetTrace
    /// reads both shapes.
    /// </summary>
    private Stack<object> _stackTraceback = new Stack<object>();
    private PWArray _blocks = new PWArray();
    private PWArray _formats = new PWArray();

    internal PWArray _ptesessionvars;
    /// <summary>
    /// While set, Set, Unset and Get try this loop's own names before the global variables.
    /// </summary>
    private PteLoop _currentLoop;
    #endregion

    #region Instances

    /// <summary>
    /// The caller's word handler is stored directly, replacing any handler attached earlier through
    /// the event.
    /// </summary>
    public PteParser( HttpListenerContext ctx, string sessionid, string root, string scriptpath, CustomWordHandler wordHandler ) : base( ctx, sessionid, root, scriptpath )
    {
      Init();
      _request = new PWRequest( ctx );
      this.SessionId = sessionid;
      _wordHandler = wordHandler;
      // Each parser takes its own copy of the session variables under the lock; Exit writes the
      // copy back.
      lock( _sessionvars )
      {
        _ptesessionvars = new PWArray( _sessionvars );
      }
    }

    public override string ToString()
    {
      if( this.CurrentContext != null ) return GetType().Name + ": " + this.CurrentContext.ToString();
      return base.ToString();
    }

    /// <summary>
    /// Stack enumeration starts at the most recent entry, so the innermost function comes first. A
    /// function entry prints one "$name=value" line per declared argument, reading values by the
    /// same index.
    /// </summary>
    public override string GetTrace()
    {
      StringBuilder sb = new StringBuilder();
      foreach( object obj in _stackTraceback )
      {
        if( obj is string ) sb.AppendLine( obj.ToString() );
        else if( obj is object[] )
        {
          var o = obj as object[];
          var x = o[0];
          if( x is PWFunction )
          {
            PWFunction fn = o[0] as PWFunction;
            sb.AppendFormat( "Function: {0}()\n", fn.BaseName );
            var argvals = o[1] as IList<IPWValue>;
            for( int j = 0; j < fn.ArgumentNames.Count; j++ )
            {
              sb.AppendFormat( "          ${0}={1}\n", fn.ArgumentNames[j], argvals[j].ToString() );
            }
          }
        }
      }
      return sb.ToString();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Returns null when no compound is open.
    /// </summary>
    public PteCompound CurrentCompound
    {
      get
      {
        if( _compoundStack.Count > 0 ) return _compoundStack.Peek();
        return null;
      }
    }

    /// <summary>
    /// Returns NONE when no compound is open; Parse and ParseStatement compare it with zero to
    /// decide whether they are skipping.
    /// </summary>
    public PteCompound.TYPE SkipType
    {
      get
      {
        if( _compoundStack.Count > 0 ) return _compoundStack.Peek().skipType;
        return PteCompound.TYPE.NONE;
      }
    }

    public PteCompound.TYPE CompoundType
    {
      get
      {
        if( _compoundStack.Count > 0 ) return _compoundStack.Peek().type;
        return PteCompound.TYPE.NONE;
      }
    }

    public PWArray SessionVars
    {
      get
      {
        return _ptesessionvars;
      }
    }
    /// <summary>
    /// Only "emptyelement" is recognised, in any letter case; other flags are ignored.
    /// </summary>
    public override void SetCompatibilityFlag( string flag, bool on )
    {
      switch( flag.ToLower() )
      {
        case "emptyelement":
          this.EmptyArrayElement = on;
          break;
      }
    }
    public bool EmptyArrayElement
    {
      get;
      internal set;
    }
    #endregion

    #region Generic

    /// <summary>
    /// Stops the timeout, resets output, variables, blocks, functions, contexts, formats and
    /// registered object types, then restarts the timeout with TimedOut cleared.
    /// </summary>
    public void Clear()
    {
      _timeout.Stop();

      _output = new StringBuilder( 1000 );
      _variables.Clear();
      _blocks.Clear();

      _functions.Clear();
      _functiondepth = 0;
      _contextStack.Clear();
      _stackPointer.Clear();
      _formats.Clear();
      PWObjectType.Clear();

      this.TimedOut = false;
      _timeout.Start();
    }

    public static PWArray xGetSessionVars( string sessionid )
    {
      return _sessionVars[ sessionid ];
    }

    /// <summary>
    /// Returns true only when Parse produced a value; a script that times out or leaves a compound
    /// open yields null and so false, and EXIT (PteExit) also yields false.
    /// </summary>
    public override bool RunScript( string script )
    {
      PteException.TraceBack.Clear();
      try
      {
        string data = System.IO.File.ReadAllText( script );
        IPWValue ret = this.Parse( data );
        return ( ret != null );
      }
      catch( PteExit )
      {
      }
      return false;
    }

    internal Dictionary<string, object> PostVars()
    {
      return DecodePost();
    }

    /// <summary>
    /// After the base exit, the shared dictionary is cleared and refilled from this parser's copy,
    /// so the last parser to exit sets the session state.
    /// </summary>
    public override void Exit()
    {
      base.Exit();
      lock( _sessionvars )
      {
        _sessionvars.Clear();
        _ptesessionvars.ConvertToDictionary( _sessionvars );
      }
    }
    #endregion

    #region Contexts

    /// <summary>
    /// Records the current context depth; every call must be matched by RestoreStack.
    /// </summary>
    public void SaveStack()
    {
      _stackPointer.Push( _contextStack.Count );
    }

    /// <summary>
    /// Truncates the context stack back to the depth saved last, dropping everything pushed since.
    /// </summary>
    public void RestoreStack()
    {
      int ptr = _stackPointer.Pop();
      _contextStack.RemoveRange( ptr, _contextStack.Count - ptr );
    }

    /// <summary>
    /// Returns the count after adding, which is the position just above the new item; pass it to
    /// Pop(int) to unwind to and including this item.
    /// </summary>
    public int Push( IPWValue obj )
    {
      _contextStack.Add( obj );
      return _contextStack.Count;
    }

    /// <summary>
    /// Drops everything at or above ptr, then pops one more. Example: with 2 items, Push(x) returns
    /// 3; after two more pushes the count is 5; Pop(3) removes indices 3 and 4, then returns and
    /// removes x at index 2.
    /// </summary>
    public IPWValue Pop( int ptr )
    {
      _contextStack.RemoveRange( ptr, _contextStack.Count - ptr );
      return this.Pop();
    }

    /// <summary>
    /// Returns null on an empty stack instead of throwing.
    /// </summary>
    public IPWValue Pop()
    {
      int ptr;

      if( this._contextStack.Count == 0 ) return null;
      ptr = this._contextStack.Count - 1;
      IPWValue val = this._contextStack[ ptr ];
      this._contextStack.RemoveAt( ptr );
      return val;
    }

    /// <summary>
    /// Searches from the top down and matches the exact runtime type only, not subclasses.
    /// </summary>
    public IPWValue Peek( Type type )
    {
      for( int i = this._contextStack.Count - 1; i >= 0; i-- )
      {
        if( this._contextStack[ i ].GetType() == type ) return this._contextStack[ i ];
      }
      return null;
    }

    public IPWValue CurrentContext
    {
      get
      {
        if( this._contextStack.Count == 0 ) return null;
        return this._contextStack[ this._contextStack.Count - 1 ];
      }
    }

    #endregion

    #region Nameables

    /// <summary>
    /// A name goes to the current loop when the loop already holds it or when no global of that
    /// name exists; otherwise it becomes a global. A null value unsets the name instead of storing
    /// it.
    /// </summary>
    public void Set( string name, object obj )
    {
      if( _currentLoop != null && ( _currentLoop.Get( name ) != null || _variables[ name ] == null ) )
      {
        if( obj == null ) _currentLoop.Unset( name );
        else _currentLoop.Set( name, obj );
        return;
      }
      if( obj == null ) this.Unset( name );
      else
      {
        IPWValue pwval = PWObject.Box( obj );
        // Info.Name keeps the first name a value was stored under, while UsedName tracks the
        // latest one.
        if( pwval.Info.Name == null ) pwval.Info.Name = name;
        pwval.Info.UsedName = name;
        _variables[ name ] = pwval;
      }
    }

    /// <summary>
    /// Loop-local names are removed first. A global is marked as trash before removal, and Get
    /// treats any value marked this way as missing.
    /// </summary>
    public void Unset( string name )
    {
      if( _currentLoop != null && _currentLoop.Get( name ) != null )
      {
        _currentLoop.Unset( name );
        return;
      }
      IPWValue val = _variables[ name ];
      if( val != null )
      {
        val.Info.IsTrash = true;
        _variables.Remove( name );
      }
    }

    /// <summary>
    /// Never returns null. A missing or trashed name yields a new PWUndefined that carries the
    /// name, so a later assignment can target it, and every result is marked assignable.
    /// </summary>
    public IPWValue Get( string name )
    {
      IPWValue val = ( _currentLoop != null ) ? _currentLoop.Get( name ) : null;
      if( val == null )
      {
        val = _variables[ name ];
      }
      if( val != null && val.Info.IsTrash ) val = null;
      if( val == null )
      {
        val = new PWUndefined();
        val.Info.Name = name;
      }
      val.Info.IsAssignable = true;
      return val;
    }

    public PWString GetBlock( string name )
    {
      return ( PWString )_blocks[ name ];
    }

    public PWString GetFormat( string name )
    {
      return ( PWString )_formats[ name ];
    }

    public PWArray Blocks
    {
      get
      {
        return _blocks;
      }
    }

    public string FormatName
    {
      get;
      set;
    }

    /// <summary>
    /// An empty name gives just the type name; otherwise the result is "Type.name".
    /// </summary>
    public void SetFormatName( IPWValue obj, string name )
    {
      this.FormatName = obj.Info.TypeName + ( name.Length > 0 ? "." + name : "" );
    }

    public void SetFormatName( string obj, string name )
    {
      this.FormatName = obj + ( name.Length > 0 ? "." + name : "" );
    }
    #endregion

    #region Execution

    /// <summary>
    /// Chooses a format string in this order: "TypeName.Name" for named values, then FormatName,
    /// then the bare TypeName; these are registered by the FORMAT statement. With no match, or an
    /// empty format string, it falls back to ToString; any exception yields an inline error text
    /// instead of propagating.
    /// </summary>
    public string Format( IPWValue val )
    {
      string formatstr = "";
      string varname = "";
      try
      {
        PWString fmt = null;
        if( val.Info.Name != null ) fmt = this.GetFormat( string.Format( "{0}.{1}", val.Info.TypeName, val.Info.Name ) );
        if( fmt == null ) if( this.FormatName != null ) fmt = GetFormat( this.FormatName );
        if( fmt == null ) fmt = GetFormat( val.Info.TypeName );
        if( fmt == null ) return val.ToString();
        formatstr = fmt.ToString();
        return ( formatstr.Length > 0 ) ? string.Format( formatstr, PWObject.Unbox( val ) ) : val.ToString();
      }
      catch
      {
        return string.Format( "FORMAT error on '{0}'='{1}'", varname, formatstr );
      }
    }
    #endregion

    #region Expressions

    public IPWValue Evaluate( int startline, string source )
    {
      PteScript prog = new PteScript( startline, source );
      return this.Evaluate( prog );
    }

    /// <summary>
    /// The context stack is saved before the expression runs and restored in the finally block, so
    /// contexts pushed during evaluation are discarded even when it throws.
    /// </summary>
    public IPWValue Evaluate( PteScript prog )
    {
      PteExpression expression;

      try
      {
        SaveStack();

        expression = new PteExpression( this, _wordHandler );
        return expression.Evaluate( CurrentContext, prog );
      }
      finally
      {
        RestoreStack();
      }
    }

    /// <summary>
    /// A PWElement is unwrapped one level before the check, so an element holding a PWBool is
    /// accepted; any other result throws a PteException naming cmd.
    /// </summary>
    public bool EvaluateBool( PteScript prog, string cmd )
    {
      IPWValue val = this.Evaluate( prog );
      if( val is PWElement ) val = val.Value as IPWValue;
      if( !( val is PWBool ) ) throw new PteException( prog, "{0} requires a boolean", cmd );
      return ( ( PWBool )val ).Bool;
    }

    public PWArray EvaluateArray( PteScript prog, string cmd )
    {
      IPWValue val = this.Evaluate( prog );
      if( val is PWElement ) val = val.Value as IPWValue;
      if( !( val is PWArray ) ) throw new PteException( prog, "{0} requires an array", cmd );
      return ( PWArray )val;
    }
    #endregion

    #region Functions and Subs

    /// <summary>
    /// Arguments that are object[] are flattened one level, each item boxed separately. The key is
    /// the lowercased name plus the count, e.g. CallFunction("Foo", 1, new object[]{2, 3}) looks up
    /// "foo_3".
    /// </summary>
    public IPWValue CallFunction( string name, params object[] args )
    {
      PWFunction fn;
      List<IPWValue> argvals = new List<IPWValue>( args.Length );

      foreach( var arg in args )
      {
        if( arg is object[] ) foreach( var arg2 in arg as object[] ) argvals.Add( PWObject.Box( arg2 ) );
        else argvals.Add( PWObject.Box( arg ) );
      }

      string fname = string.Format( "{0}_{1}", name.ToLower(), argvals.Count );
      if( !_functions.TryGetValue( fname, out fn ) ) throw new PteException( "There is no known function '{0}()' with {1} arguments.", name, argvals.Count );

      return fn.Execute( this, argvals, null );
    }

    /// <summary>
    /// A negative argscnt looks up the bare lowercased name; otherwise it looks up "name_count".
    /// Returns null when no entry exists.
    /// </summary>
    public PWFunction CheckFunction( string name, int argscnt )
    {
      PWFunction fn;
      string fname = argscnt < 0 ? name.ToLower() : string.Format( "{0}_{1}", name.ToLower(), argscnt );
      if( !_functions.TryGetValue( fname, out fn ) ) return null;
      return fn;
    }

    public PWFunction GetFunction( string name, int argscnt )
    {
      PWFunction fn = CheckFunction( name, argscnt );
      if( fn == null ) throw argscnt < 0 ? new PteException( "There is no known function '{0}()'.", name ) : new PteException( "There is no known function '{0}()' with {1} arguments.", name, argscnt );
      return fn;
    }

    /// <summary>
    /// Starts an empty variable scope for a function body; PopVariableStack returns that scope and
    /// puts the outer one back, so the two calls must pair.
    /// </summary>
    public void PushVariableStack()
    {
      _stackVariables.Push( _variables );
      _variables = new PWArray();
    }

    public PWArray PopVariableStack()
    {
      PWArray vars = _variables;
      _variables = _stackVariables.Pop();
      return vars;
    }
    #endregion

    #region Traces

    public void PushTrace( string msg, params object[] args )
    {
      _stackTraceback.Push( string.Format( msg, args ) );
    }

    public void PushTrace( object obj )
    {
      _stackTraceback.Push( obj );
    }

    public void PopTrace()
    {
      _stackTraceback.Pop();
    }
    #endregion

    #region Loop functions

    /// <summary>
    /// Clears the current loop first, then removes the _Key, _Value, _Index and value-name entries
    /// from that loop under its lock.
    /// </summary>
    internal void ClearLoopContext()
    {
      var loop = _currentLoop;
      _currentLoop = null;
      lock( loop )
      {
        loop.Unset( "_Key" );
        loop.Unset( "_Value" );
        loop.Unset( "_Index" );
        if( loop._valuename != null ) loop.Unset( loop._valuename );
      }
    }

    /// <summary>
    /// With a null argument it falls back to the innermost compound's loop. It returns the loop
    /// that was current before, so the caller can restore it later.
    /// </summary>
    internal PteLoop SetLoopContext( PteLoop loop )
    {
      if( loop == null && this.CurrentCompound != null ) loop = this.CurrentCompound._loop;
      var lp = _currentLoop;
      _currentLoop = loop;
      // No loop remains, so the previous loop's automatic names are removed.
      if( loop == null )
      {
        lock( lp )
        {
          lp.Unset( "_Key" );
          lp.Unset( "_Value" );
          lp.Unset( "_Index" );
          if( lp._valuename != null ) lp.Unset( lp._valuename );
        }
      }
      else
      {
        lock( loop )
        {
          // Copies the loop's current key, value and index into _Key, _Value and _Index, plus the
          // value under the loop's own value name when it has one.
          var key = loop.CurrentKey;
          var val = loop.CurrentValue;
          var idx = loop.Index;
          loop.Set( "_Key", key );
          loop.Set( "_Value", val );
          loop.Set( "_Index", idx );
          if( loop._valuename != null ) loop.Set( loop._valuename, val );
        }
      }
      return lp;
    }
    #endregion

    #region Parser

    /// <summary>
    /// Alternates between literal text and tags until no tag remains or the run times out. While a
    /// compound is skipping, literal text is dropped and only plain tags are parsed, so control
    /// keywords can still close the skip.
    /// </summary>
    public IPWValue Parse( string source )
    {
      PteScript prog = new PteScript( 0, source );

      IPWValue ret = null;
      // Compound depth on entry; a higher depth at the end means this source opened compounds it
      // did not close.
      var stackcnt = _compoundStack.Count;
      string data;
      Match match;
      try
      {
        SaveStack();
        data = "";
        while( !this.TimedOut )
        {
          try
          {
            prog.ClearEOB();
            // The out value holds the literal text before the tag, which is written before the
            // tag's code runs.
            match = prog.NextMatch( reScript, out data );
            if( !match.Success ) break;
            string word = match.Groups[ 1 ].Value.ToLower();
            if( this.SkipType > 0 )
            {
              if( word.Length == 0 ) this.Write( this.ParseStatement( prog ) );
            }
            else
            {
              if( data.Length > 0 ) { this.Write( data ); data = ""; }
              switch( word )
              {
                case "":
                  this.Write( this.ParseStatement( prog ) );
                  break;
                // `<%= expr %>` writes the formatted value of a single expression.
                case "=":
                  ret = this.Evaluate( prog );
                  this.Write( this.Format( ret ) );
                  if( !prog.EOB ) break;
                  prog.EOB = true;
                  break;
                // BLOCK stores its body unevaluated under the name its expression yields; GetBlock
                // reads it back later.
                case "block":
                  match = prog.NextMatch( reBlock );
                  if( !match.Success ) throw new PteException( prog, "BLOCK: Missing name or matching /BLOCK statement" );
                  ret = this.Evaluate( prog.GetLineNumber(), match.Groups[ 1 ].Value );
                  _blocks[ ret.ToString() ] = new PWString( match.Groups[ 2 ].Value );
                  break;
                // The match is handed on so ParseStatement can treat FUNCTION as the first
                // keyword.
                case "function":
                  this.Write( this.ParseStatement( prog, match ) );
                  break;
              }
            }
          }
          catch( PteExit ) { throw; }
          catch( PteException ) { throw; }
          catch( Exception ex )
          {
            // Before the exception goes on, the first Dump line of each recorded trace entry is
            // written to the output, followed by the exception message.
            string trace = "";
            foreach( var s in PteException.TraceBack )
            {
              var details = s.Dump();
              trace += details[ 0 ] + "\n";
            }
            this.Write( trace + "\n<hr>\n" + ex.Message );
            throw ex;
          }
          prog.Trim();
        }
        if( data.Length > 0 && this.SkipType == 0 ) this.Write( data );
        if( this.TimedOut )
        {
          this.Write( "\n<hr>\nTimed out on script (120 seconds)" );
          return null;
        }
        // Only top-level parses report this; inside a function body the compound may legitimately
        // continue past this source.
        if( _compoundStack.Count > stackcnt && _functiondepth == 0 )
        {
          this.Write( "\n<hr>\nMissing closing /IF, /WHILE or /FOREACH" );
          return null;
        }
        return prog.ResultValue;
      }
      finally
      {
        this.RestoreStack();
      }
    }
    #endregion

    #region Parse statements

    /// <summary>
    /// Tries the template form first and falls back to the form that follows an already-read
    /// keyword. It then checks the arguments and, for a dotted name, that the class part names a
    /// known object type.
    /// </summary>
    private void DeclareFunction( PteScript prog )
    {
      Match match = prog.NextMatch( reFunction );
      if( !match.Success )
      {
        match = prog.NextMatch( reFunctionAfterKeyword );
        if( !match.Success ) throw new PteException( prog, "FUNCTION: Missing name or matching /FUNCTION statement" );
      }
      string name = match.Groups[ 1 ].Value.ToLower();
      List<string> list = new List<string>();
      if( match.Groups[ 2 ].Value.Length > 0 )
      {
        string[] args = match.Groups[ 2 ].Value.ToLower().Split( ',' );
        string arg;
        foreach( string s in args )
        {
          arg = s.Trim();
          // Each argument must be "$" plus a word; the "$" is stripped and names are lowercased,
          // so "$A, $b" gives ["a", "b"].
          if( ( arg.Length == 0 ) || ( arg[ 0 ] != '$' ) || !PteScript.reWord.Match( arg = arg.Substring( 1 ) ).Success ) throw new PteException( prog, "FUNCTION {0}: Argument name expected, found '{1}'", name, arg );
          if( list.Contains( arg ) ) throw new PteException( prog, "FUNCTION {0}: Duplicate argument name '{1}'", name, arg );
          list.Add( arg );
        }
      }
      if( name.Contains( "." ) )
      {
        string[] parts = name.Split( '.' );
        string cname = parts[ 0 ];
        var type = PWObjectType.GetType( cname );
        if( type == null ) throw new PteException( prog, "FUNCTION {1}: Unknown class name '{0}'", cname, name );
      }
      // A placeholder under the bare name is added only when absent, so a lookup with a negative
      // argument count finds the name whatever its overloads.
      if( !_functions.ContainsKey( name ) ) _functions[ name ] = new PWFunction( _functions, name, null, "" );
      PWFunction fn = new PWFunction( _functions, name, list, match.Groups[ 3 ].Value );
    }

    /// <summary>
    /// Loads only the function definitions from a plain script file; EXIT during loading (PteExit)
    /// makes it return false.
    /// </summary>
    public override bool ParseFastScript( string script )
    {
      PteException.TraceBack.Clear();
      try
      {
        string data = File.ReadAllText( script );
        this.ParseFunctions( data );
        return true;
      }
      catch( PteExit )
      {
      }
      return false;
    }

    public void ParseFunctions( string source )
    {
      // Text not already numbered gets a "//N" line before each source line, e.g. "a\nb" becomes
      // "//1\na\n//2\nb\n". This also puts whitespace before a FUNCTION on the first line, which
      // reFastFunction requires.
      if( !source.StartsWith( "//1\n" ) )
      {
        var arr = source.Split( new[] { "\n" }, StringSplitOptions.None );
        var sb = new StringBuilder( arr.Length );
        int lineno = 1;
        foreach( var s in arr )
        {
          sb.AppendFormat( "//{0}\n{1}\n", lineno, s );
          lineno++;
        }
        source = sb.ToString();
      }
      // Captured bodies keep the "//N" lines; when the bodies run, these are comment statements.
      MatchCollection matches = reFastFunction.Matches( source );
      foreach( Match match in matches )
      {
        string name = match.Groups[ 1 ].Value.ToLower();
        List<string> list = new List<string>();
        if( match.Groups[ 2 ].Value.Length > 0 )
        {
          string[] args = match.Groups[ 2 ].Value.ToLower().Split( ',' );
          string arg;
          foreach( string s in args )
          {
            arg = s.Trim();
            if( ( arg.Length == 0 ) || ( arg[ 0 ] != '$' ) || !PteScript.reWord.Match( arg = arg.Substring( 1 ) ).Success ) throw new PteException( "FUNCTION {0}: Argument name expected, found '{1}'", name, arg );
            if( list.Contains( arg ) ) throw new PteException( "FUNCTION {0}: Duplicate argument name '{1}'", name, arg );
            list.Add( arg );
          }
        }
        if( name.Contains( "." ) )
        {
          string[] parts = name.Split( '.' );
          string cname = parts[ 0 ];
          var type = PWObjectType.GetType( cname );
          if( type == null ) throw new PteException( "FUNCTION {1}: Unknown class name '{0}'", cname, name );
        }
        if( !_functions.ContainsKey( name ) ) _functions[ name ] = new PWFunction( _functions, name, null, "" );
        PWFunction fn = new PWFunction( _functions, name, list, match.Groups[ 3 ].Value.Trim() );
      }
    }

    /// <summary>
    /// Runs source as one statement sequence with no template text around it, returning its RETURN
    /// value.
    /// </summary>
    public IPWValue ParseFast( string source )
    {
      PteScript prog = new PteScript( 0, source );
      try
      {
        SaveStack();
        ParseStatement( prog );
        return prog.ResultValue;
      }
      finally
      {
        RestoreStack();
      }
    }

    public string ParseStatement( PteScript prog )
    {
      return this.ParseStatement( prog, null );
    }
    /// <summary>
    /// Runs statements until end of block or timeout, writing output directly; the returned string
    /// is always empty.
    /// </summary>
    public string ParseStatement( PteScript prog, Match statementmatch )
    {

      int length = _output.Length;
      try
      {
        while( !this.TimedOut && !prog.EOB )
        {
          prog.Trim( false );
          // Empty statements made of lone semicolons are skipped.
          if( prog.CurrentChar == ';' ) { prog.SkipChar(); continue; }
          string code = "";

          // Each statement starts without a format override.
          this.FormatName = null;

          // The keyword's start position is kept so the default case in ParseKeyword can rewind
          // and evaluate the whole statement as an expression.
          int keywrdstart = prog.Pointer;
          prog.prepointer = prog.Pointer;

          // A match passed in by the caller is used only for the first statement; it is cleared
          // once read.
          if( statementmatch == null ) statementmatch = prog.NextMatch( reKeyword );
          if( !statementmatch.Success )
          {
            statementmatch = null;
            // While skipping, the rest of the line is passed over without being evaluated.
            if( this.SkipType > 0 )
            {
              prog.EOLN = true;
              continue;
            }
            this.Evaluate( prog );
          }
          else
          {
            // Control keywords are handled before the skip check, so nesting stays balanced even
            // inside a branch that is not taken.
            string keyword = statementmatch.Groups[ 1 ].Value.ToLower();
            statementmatch = null;
            switch( keyword )
            {
              case "if":
                PteCompound.Save( this, prog, PteCompound.TYPE.IF );
                continue;

              case "elseif":
                PteCompound.Save( this, prog, PteCompound.TYPE.ELSEIF );
                continue;

              case "else":
                if( prog.NextWord == "if" ) PteCompound.Save( this, prog, PteCompound.TYPE.ELSEIF );
                else PteCompound.Save( this, prog, PteCompound.TYPE.ELSE );
                continue;

              case "/if":
                PteCompound.Restore( this, PteCompound.TYPE.IF );
                continue;

              case "foreach":
                PteCompound.Save( this, prog, PteCompound.TYPE.FOREACH );
                continue;

              case "continue":
                PteCompound.Restore( this, PteCompound.TYPE.CONTINUE );
                continue;

              case "break":
                PteCompound.Restore( this, PteCompound.TYPE.BREAK );
                continue;

              case "/foreach":
                PteCompound.Restore( this, PteCompound.TYPE.FOREACH );
                continue;

              case "while":
                PteCompound.Save( this, prog, PteCompound.TYPE.WHILE );
                continue;

              case "/while":
                PteCompound.Restore( this, PteCompound.TYPE.WHILE );
                continue;
              case "/function":
                prog.ResultValue = new PWUndefined();
                prog.EOB = true;
                break;
              case "function":
                this.DeclareFunction( prog );
                continue;
            }
            // Other keywords in a skipped branch are passed over to the end of the line.
            if( this.SkipType > 0 )
            {
              prog.EOLN = true;
              continue;
            }
            // False means the statement needs no terminator, as with a comment.
            if( !ParseKeyword( prog, keywrdstart, keyword ) ) continue;
          }
          if( code.Length > 0 ) { this.Write( code ); }
          prog.Trim( true );
          // A statement that reached end of line may leave out the semicolon; otherwise one is
          // required.
          if( prog.EOLN && ( prog.CurrentChar != ';' ) ) continue;
          prog.Expect( ';' );
        }
        if( prog.EOB ) prog.EOB = true;
        return "";
      }
      catch( PteEOB )
      {
        // A `%>` ends the statement block: the end-of-block state is recorded and control returns
        // to Parse.
        prog.SetEOB();
        return "";
      }
    }

    /// <summary>
    /// Returns false only for "//" comments, which consume the rest of the line; every other
    /// handled keyword returns true, and unknown words are evaluated as expressions.
    /// </summary>
    private bool ParseKeyword( PteScript prog, int keywrdstart, string keyword )
    {
      IPWValue val;

      switch( keyword )
      {
        case "%>":
          throw new PteEOB();
        case "//":
          prog.EOLN = true;
          return false;
        // The included file is parsed by this same parser, so it shares variables, functions and
        // output, with a trace entry around it.
        case "include":
          val = this.Evaluate( prog );
          if( !( val is PWString ) ) throw new PteException( prog, "INCLUDE requires a string" );
          // The path is the script root plus the value with "/" turned into "\" and doubled
          // backslashes collapsed, so Path "R" and "x/y.pte" give "R\x\y.pte".
          string fn = ( this.Path + "\\" + val.ToString().Replace( '/', '\\' ) ).Replace( "\\\\", "\\" );
          if( !File.Exists( fn ) ) throw new PteException( prog, "Can not include file '{0}'", fn );
          this.PushTrace( "Script: {0}", fn );
          this.Parse( File.ReadAllText( fn ) );
          this.PopTrace();
          break;
        case "library":
          val = this.Evaluate( prog );
          if( !( val is PWString ) ) throw new PteException( prog, "LIBRARY requires a string" );
          fn = ( this.Path + "\\" + val.ToString().Replace( '/', '\\' ) ).Replace( "\\\\", "\\" );
          // A library already listed is skipped; a path is listed only after its functions load
          // without error.
          if( _libraries.Contains( fn ) ) break;
          if( !File.Exists( fn ) ) throw new PteException( prog, "Can not include library '{0}'", fn );
          this.PushTrace( "Library: {0}", fn );
          ParseFunctions( File.ReadAllText( fn ) );
          this.PopTrace();
          _libraries.Add( fn );
          break;
        // Makes the value's Base the current context until a matching /WITH pops it.
        case "with":
          val = this.Evaluate( prog );
          Push( val.Base );
          break;
        case "/with":
          this.Pop();
          break;
        // ECHO writes each comma-separated value through Format; WRITE instead parses each value's
        // text again as a template.
        case "echo":
          do
          {
            val = this.Evaluate( prog );
            this.Write( Format( val ) );
          }
          while( prog.ExpectOptional( ',' ) );
          break;
        case "write":
          do
          {
            val = this.Evaluate( prog );
            this.Parse( val.ToString() );
          }
          while( prog.ExpectOptional( ',' ) );
          break;
        // Syntax is FORMAT name AS text; the text is used later by Format with string.Format.
        case "format":
          val = this.Evaluate( prog );
          string fmt = val.ToString();
          prog.ExpectWord( "AS" );
          val = this.Evaluate( prog );
          _formats[ fmt ] = new PWString( val.ToString() );
          break;
        // Optional values are echoed first; the thrown PteExit stops the run and is caught by
        // RunScript or ParseFastScript.
        case "exit":
          if( !prog.EOLN )
          {
            do
            {
              val = this.Evaluate( prog );
              this.Write( Format( val ) );
            }
            while( prog.ExpectOptional( ',' ) );
          }
          throw new PteExit( "" );
        // Stores the value as the block's result and ends the block.
        case "return":
          val = this.Evaluate( prog );
          prog.ResultValue = val;
          prog.EOB = true;
          break;
        default:
          prog.Goto( keywrdstart );
          val = this.Evaluate( prog );
          break;
      }

      return true;
    }
    #endregion
  }
}
