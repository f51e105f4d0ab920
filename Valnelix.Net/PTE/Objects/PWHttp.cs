/*
 * Static "Http" script object whose members wrap the Http helper for GET, form POST, general
 * requests and URL encoding. Each request member returns an empty string instead of null when the
 * helper returns null.
 */
using System;

namespace Valnelix.Net.PTE.Objects
{
	public class PWHttp: PWStatic
	{
		public static void Init()
		{}

		public override object Member(Parser.PteExpression expr, string name)
		{
			switch (name)
			{
				case "get":
				{
					// With one argument this is a plain GET by URL. Otherwise the three strings
					// are passed on with the final flag false.
					var args = expr.ExpectArgs(_type.Name+"."+name, new Type[]{ typeof(PWString),typeof(PWString),typeof(PWString) }, 1);
					string result;
					if (args.Count == 1)
						result = Net.Http.GetRequest(args[0].ToString());
					else
						result = Net.Http.GetRequest(args[0].ToString(), args[1].ToString(), args[2].ToString(), false);
					return PWObject.Box(result==null ? "" : result);
				}
				case "post":
				{
					// Each array element becomes "&key=value" with both sides URL-encoded, and
					// Substring(1) drops the first '&', so {a:1, b:2} gives "a=1&b=2". An empty
					// array leaves nothing to drop, and Substring throws.
					var args = expr.ExpectArgs(_type.Name+"."+name, new Type[]{ typeof(PWString),typeof(PWArray),typeof(PWString),typeof(PWString) }, 2);
					var sb = new System.Text.StringBuilder(((PWArray)args[1]).Count);
					foreach (PWArrayElement e in (PWArray)args[1])
					{
						sb.Append(String.Format("&{0}={1}", Http.UrlEncode(e.Key), Http.UrlEncode(e.Value.ToString())));
					}
					string result;
					if (args.Count == 2)
						result = Net.Http.PostRequest(args[0].ToString(), "application/x-www-form-urlencoded", sb.ToString().Substring(1));     
					else
						result = Net.Http.PostRequest(args[0].ToString(), "application/x-www-form-urlencoded", sb.ToString().Substring(1), args[2].ToString(), args[3].ToString());     
					return PWObject.Box(result==null ? "" : result);
				}
				case "dorequest":
				{
					// Takes four strings, or six when the two optional ones are given, and passes
					// them to DoRequest in that order.
					var args = expr.ExpectArgs(_type.Name+"."+name, new Type[]{ typeof(PWString),typeof(PWString),typeof(PWString),typeof(PWString),typeof(PWString),typeof(PWString) }, 4);
					string result;
					if (args.Count == 4)
						result = Net.Http.DoRequest(args[0].ToString(), args[1].ToString(), args[2].ToString(), args[3].ToString(), false);
					else
						result = Net.Http.DoRequest(args[0].ToString(), args[1].ToString(), args[2].ToString(), args[3].ToString(),args[4].ToString(), args[5].ToString(), false);
					return PWObject.Box(result==null ? "" : result);
				}
				case "urlencode":
				{
					var arg = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
					return PWObject.Box(Net.Http.UrlEncode(arg.ToString()));
				}
				case "urldecode":
				{
					var arg = expr.Expect1Arg(_type.Name+"."+name, typeof(PWString));
					return PWObject.Box(Net.Http.UrlDecode(arg.ToString()));
				}
			}
			return base.Member(expr, name);
		}

		private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWHttp), "Http");
	}
}
