/*
 * Base for script parsers that serve one HTTP request each. Variable dictionaries are kept per
 * session and shared across requests, and processed script sources are cached in a temp directory,
 * keyed by path relative to Path. Run starts a two-minute timer around the subclass's RunScript
 * and then calls Exit, so an instance runs once. CheckThread lets one thread at a time work on the
 * parser, and DecodePost turns form-encoded bodies into nested lists and dictionaries.
 */
using System;
using System.Collections.Generic;

namespace Valnelix.Net
{
	public abstract class Parser
	{
		static Dictionary<string,Dictionary<string, object>> _sessions = new Dictionary<string, Dictionary<string, object>>();

		protected static string _cachePath = null;

		static Dictionary<string,string> _cachepaths = new Dictionary<string, string>(); // for speed, we use the full dir path as key
		static Dictionary<string,string> _scriptpaths = new Dictionary<string, string>(); // for speed, we use the full dir path as key

		/// <summary>
		/// Only the first call does any work: later calls return once _cachePath is set. A failure
		/// to create the directory is ignored.
		/// </summary>
		public static void Init()
		{
			if (_cachePath != null)
				return;
			_cachePath = System.IO.Path.GetTempPath()+"pwpte\\";
			try
			{
				System.IO.Directory.CreateDirectory(_cachePath);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The key is path with the Path prefix cut off, so root C:\web\ and path C:\web\a\b.pte
		/// give a\b.pte. Null is returned when nothing is cached or the cached copy is not newer
		/// than the script.
		/// </summary>
		public string getCachedPath(string path)
		{
			string scriptpath = path.Substring(this.Path.Length);

			string cachedpath;
			lock (_cachepaths)
			{
				if (!_cachepaths.TryGetValue(scriptpath, out cachedpath))
					return null;
			}
			if (System.IO.File.GetLastWriteTime(cachedpath) <= System.IO.File.GetLastWriteTime(path))
				return null;
			return cachedpath;
		}

		public string SetCache(string path, string sessionid, string source)
		{
			path = path.Substring(this.Path.Length);

			// Backslashes and colons become underscores, so a\b.pte is cached as a_b.pte.
			// _scriptpaths maps that file name back to the relative path.
			string cachedfilename = path.Replace("\\","_").Replace(":", "_");

			lock (_cachepaths)
			{
				_cachepaths[path] = _cachePath+cachedfilename;
				_scriptpaths[cachedfilename] = path;
			}

			System.IO.File.WriteAllText(_cachePath+cachedfilename, source);

			return _cachePath+cachedfilename;
		}

		public string GetScriptPath(string cache)
		{
			string p;
			lock (_cachepaths)
			{
				if (!_scriptpaths.TryGetValue(cache, out p))
					return null;
			}
			return p;
		}

		/// <summary>
		/// Unlike the instance methods, this uses path as the key as given, so callers pass a path
		/// already relative to the root. A failed delete still drops the entries.
		/// </summary>
		public static void ClearCache(string path)
		{
			string cachedpath;
			bool found;
			lock (_cachepaths)
				found = _cachepaths.TryGetValue(path, out cachedpath);
			if (found)
			{
				try
				{
					System.IO.File.Delete(cachedpath);
				}
				catch (Exception)
				{}
				lock (_cachepaths)
				{
					_scriptpaths.Remove(cachedpath);
					_cachepaths.Remove(path);
				}
			}
		}

		/// <summary>
		/// Creates the dictionary on first use, and parsers with the same session id share that one
		/// instance.
		/// </summary>
		public static Dictionary<string, object> GetSessionVars(string sessionid)
		{
			Dictionary<string, object> hash = null;
			lock(_sessions)
			{
				if (!_sessions.TryGetValue(sessionid, out hash))
				{
					hash = new Dictionary<string, object>();
					_sessions[sessionid] = hash;
				}
			}
			return hash;
		}

		internal System.Net.HttpListenerContext _context;
		protected string _sessionId;
		protected System.Text.StringBuilder _output;
		protected string _scriptpath;
		protected Dictionary<string,object> _sessionvars;
		protected System.Timers.Timer _timeout;
		public bool TimedOut;
		protected System.Threading.Thread _thread;

		public Parser(System.Net.HttpListenerContext ctx, string sessionid, string root, string scriptpath)
		{
			Init();
			_output = new System.Text.StringBuilder(1000);
			_context = ctx;
			_sessionId = sessionid;
			Path = root;
			_scriptpath = scriptpath;
			_sessionvars = GetSessionVars(sessionid);

			// The handler stops the timer on its first tick, so each start raises TimedOut once
			// after two minutes.
			_timeout = new System.Timers.Timer(120000);
			_timeout.Elapsed += _timeout_Elapsed;
		}

		virtual protected void _timeout_Elapsed(object source, System.Timers.ElapsedEventArgs e)
		{
			TimedOut = true;
			_timeout.Stop();
		}

		public string SessionId { get; set; }

		/// <summary>
		/// Returns true when the calling thread may work on this parser: it already owns it, or the
		/// owner is missing or finished. A live owner blocks other threads until TimedOut is set.
		/// The caller then takes over after an attempt to abort the old thread.
		/// </summary>
		public bool CheckThread()
		{
			if (_thread == System.Threading.Thread.CurrentThread)
				return true;
			if (_thread == null || !_thread.IsAlive) // We need to ensure only 1 thread operates on session at a time
			{
				_thread = System.Threading.Thread.CurrentThread;
				return true;
			}
			try
			{
				if (!TimedOut)
					return false;
				_thread.Abort();
			}
			catch
			{}

			_thread = System.Threading.Thread.CurrentThread;
			return true;
		}

		public void ResetTimer()
		{
			StopTimer();
			_timeout.Start();
		}

		public void StopTimer()
		{
			_timeout.Stop();
			TimedOut = false;
		}

		public void Write(params string[] ss)
		{
			foreach (var s in ss)
			{
				if (s.Length>0)
					_output.Append(s);
			}
		}

		public void Write(string script, Exception ex)
		{
			_output.Append(String.Format("In '{0}: {1}", script, ex.Message));
		}

		/// <summary>
		/// Returns the buffered text and starts a fresh buffer, so each call yields only the output
		/// written since the last one.
		/// </summary>
		public virtual string Flush()
		{
			var s = _output.ToString();
			_output = new System.Text.StringBuilder(1000);
			return s;
		}

		public virtual void Close()
		{
		}

		string _rawpost;
		/// <summary>
		/// _rawpost is set to "" before reading, so a missing or oversized body also reads as "" on
		/// later calls. A declared length over 65536 is refused up front. An unknown length passes
		/// that check, and reading one char past the limit catches a body that still exceeds it.
		/// </summary>
		public string GetRawPost()
		{
			if (_rawpost == null)
			{
				_rawpost = "";
				var request = _context.Request;
				if (!request.HasEntityBody)
					return "";
				System.IO.Stream inputstream = request.InputStream;
				System.Text.Encoding encoding = request.ContentEncoding;
				if (request.ContentLength64 > 65536) // 64kb
					return "";
				var reader = new System.IO.StreamReader(inputstream, encoding);
				var buf = new char[65537];
				int n = reader.ReadBlock(buf, 0, buf.Length);
				_rawpost = n > 65536 ? "" : new string(buf, 0, n);
				reader.Close();
				inputstream.Close();
			}
			return _rawpost;
		}

		static System.Text.RegularExpressions.Regex reArrayPost =
			new System.Text.RegularExpressions.Regex("([^\\[]*)\\[['\"]?([^'\"\\]]*)", System.Text.RegularExpressions.RegexOptions.Compiled);

		protected Dictionary<string, object> DecodePost()
		{
			var postdata = new Dictionary<string, object>();
			var request = _context.Request;
			if (request.ContentType == null)
				return postdata;
			GetRawPost();

			// Only the part before ';' selects the format, and only form-encoded bodies are
			// decoded; any other type gives an empty dictionary.
			string[] ct = request.ContentType.Split(new char[]{';'});
			switch (ct[0].Trim().ToLower())
			{
				case "application/x-www-form-urlencoded":
					string[] variables = _rawpost.Split(new char[] {'&'});
					System.Text.RegularExpressions.Match m;

					foreach (var var in variables)
					{
						// Only the text between the first and second '=' becomes the value, and a
						// key with no '=' gets null.
						string[] keyval = var.Split(new char[]{'='});
						string k = Http.UrlDecode(keyval[0]).Trim();
						if (k.Length==0)
							continue;
						string v = keyval.Length>1 ? Http.UrlDecode(keyval[1]): null;
						// A '[' after the first character marks an array key: tags[]=a&tags[]=b
						// gives tags a list of a and b, and opt[x]=1 gives opt a dictionary
						// holding x=1. A later key of the other shape replaces the earlier
						// collection.
						if (k.IndexOf('[')>0 && (m=reArrayPost.Match(k)).Groups.Count == 3)
						{
							k = m.Groups[1].Value;
							if (m.Groups[2].Value.Length==0)
							{
							   List<object> arr;
								object lo;
								if (postdata.TryGetValue(k, out lo) && lo is List<object>)
									arr = lo as List<object>;
								else
								{
									arr = new List<object>();
									postdata[k] = arr;
								}
								arr.Add(v);
							}
							else
							{
								Dictionary<string,object> hash;
								object lo;
								if (postdata.TryGetValue(k, out lo) && lo is Dictionary<string, object>)
									hash = lo as Dictionary<string, object>;
								else
								{
									hash= new Dictionary<string, object>();
									postdata[k] = hash;
								}
								hash[m.Groups[2].Value] = v;
							}
						}
						else
							postdata[k] = v;
					}
					break;
			}
			return postdata;
		}

		public string Path { get; set; }

		virtual public void SetCompatibilityFlag(string flag, bool on) {}

		virtual public string Preprocess(string source)
		{
			return source;
		}

		abstract public bool RunScript(string script);

		virtual public bool Run(string script)
		{
			TimedOut = false;
			_timeout.Start();
			bool res = RunScript(script);
			_timeout.Stop();
			Exit();
			return res;
		}

		virtual public bool HandleException(string script, Exception ex)
		{
			return false;
		}

		virtual public string GetTrace()
		{
			return "no trace";
		}

		abstract public bool ParseFastScript(string script);

		/// <summary>
		/// Leaves the shared session dictionary to the session's later requests. Disposes the timer
		/// and leaves _timeout null.
		/// </summary>
		virtual public void Exit()
		{
			_timeout.Elapsed -= _timeout_Elapsed;
			_context = null;
			_timeout.Dispose();
			_timeout = null;
			_thread = null; // exit thread
		}
	}
}
