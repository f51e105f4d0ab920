using System;
using System.Net;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    /// <summary>
    /// The script's static "request" object: the HTTP request the script runs for. Without a
    /// request (a script run outside the web server) every collection is empty.
    /// </summary>
    public class PWRequest : PWStatic
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWRequest), "Request");

        public static void Init()
        {
        }

        private HttpListenerContext _context;

        public PWRequest(HttpListenerContext ctx)
        {
            _context = ctx;
        }

        public override object Member(PteExpression expr, string name)
        {
            HttpListenerRequest request = _context != null ? _context.Request : null;
            switch (name)
            {
                // the query string values
                case "get":
                    return request != null ? new PWArray(request.QueryString) : new PWArray();
                // the form values of a urlencoded POST; "k[]" gives a list, "k[x]" a keyed array
                case "post":
                    return request != null ? new PWArray(expr.Parser.PostVars()) : new PWArray();
                case "rawpost":
                    return request != null ? expr.Parser.GetRawPost() : "";
                case "session":
                    return expr.Parser.SessionVars;
                case "method":
                    return request != null ? request.HttpMethod : "";
                case "url":
                    return request != null ? request.Url.ToString() : "";
                case "path":
                    return request != null ? request.Url.AbsolutePath : "";
            }
            return base.Member(expr, name);
        }
    }
}
