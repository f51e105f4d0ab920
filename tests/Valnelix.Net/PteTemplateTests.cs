/*
 * Renders small .pte templates written to a per-test temporary directory and compares the flushed
 * output. The tests cover expressions, control flow, functions, array methods, number formatting,
 * error reporting and session variables. Every render writes to the same page.pte, so Render
 * clears the parser cache for /page.pte before each run. The constructor creates the directory,
 * and Dispose deletes it with its contents.
 */
using System;
using System.IO;
using Valnelix.Net.PTE.Parser;
using Xunit;

namespace Valnelix.Tests.Net
{
    /// <summary>
    /// Renders .pte templates the way Valnelix.Core's PWWebServer.Parse drives its PWPteParser: preprocess,
    /// cache, Run, Flush.
    /// </summary>
    public class PteTemplateTests : IDisposable
    {
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ptetest_" + Guid.NewGuid().ToString("N"));

        public PteTemplateTests()
        {
            Directory.CreateDirectory(_root);
        }

        public void Dispose()
        {
            Directory.Delete(_root, true);
        }

        private string Render(string template, string session = null)
        {
            string path = Path.Combine(_root, "page.pte");
            File.WriteAllText(path, template);
            Valnelix.Net.Parser.ClearCache("/page.pte");
            // A null session gets a new id, so renders share session variables only when the
            // caller passes the same id.
            PteParser pte = new PteParser(null, session ?? Guid.NewGuid().ToString("N"), _root, path, null);
            string cache = pte.SetCache(path, "s", pte.Preprocess(File.ReadAllText(path)));
            pte.Run(cache);
            return pte.Flush();
        }

        [Fact]
        public void Template_ValuesBranchesLoopsAndFunctions()
        {
            string output = Render(
                "<% function twice($n) %><% return $n * 2; %><% /function %>" +
                "<% $name = \"plug\"; $count = 3; %>Name: <%= $name %>|" +
                "<% if ($count == 1) %>one<% elseif ($count == 3) %>three<% else %>other<% /if %>|" +
                "<% $i = 0;\n" +
                "while ($i < 10)\n" +
                "  $i += 1;\n" +
                "  if ($i == 2)\n" +
                "    continue;\n" +
                "  /if\n" +
                "  if ($i == 5)\n" +
                "    break;\n" +
                "  /if\n" +
                "  echo $i, \",\";\n" +
                "/while %>|" +
                "<% foreach {\"a\", \"b\", \"c\"} as $v %>[<%= $_index %>:<%= $v %>]<% /foreach %>|" +
                "<%= twice(21) %>");

            // continue skips 2 and break stops at 5, leaving 1,3,4; $_index counts foreach items
            // from 0, and twice(21) returns 42.
            Assert.Equal("Name: plug|three|1,3,4,|[0:a][1:b][2:c]|42", output);
        }

        [Fact]
        public void Template_ArrayUnionRemovenullsAndToxmlKeepData()
        {
            // The union adds $b's key y to $a, giving two items. removenulls drops n, so the later
            // n = 5 comes after x. An empty nested array becomes the empty element <s></s>.
            Assert.Equal("2:1,2", Render("<% $a = {}; $a[\"x\"] = 1; $b = {}; $b[\"y\"] = 2; $a |= $b; %><%= $a.count %>:<%= $a.join(\",\") %>"));
            Assert.Equal("1,5", Render("<% $a = {}; $a[\"x\"] = 1; $a[\"n\"] = 0; $a[\"n\"] = null; $a.removenulls(); $a[\"n\"] = 5; %><%= $a.join(\",\") %>"));
            Assert.Equal("<t>\n<s></s>\n</t>\n", Render("<% $a = {}; $a[\"s\"] = {}; %><%= $a.toxml(\"t\") %>"));
        }

        [Fact]
        public void Template_NumberFormatAndNestedBracketsInSkippedBranch()
        {
            // string("0.00") rounds 3.14159 to 3.14. Each ((2)) sits in the branch its ternary
            // skips and must be passed over without upsetting the bracket count.
            Assert.Equal("3.14|n|y", Render("<% $f = 3.14159; $n = (1 == 2) ? ((2)) : \"n\"; $y = (1 == 1) ? \"y\" : ((2)); %><%= $f.string(\"0.00\") %>|<%= $n %>|<%= $y %>"));
        }

        [Fact]
        public void Template_UnclosedBlockIsReported_BreakOutsideLoopThrows()
        {
            // An unclosed if is reported as text at the end of the output, while break outside a
            // loop throws.
            Assert.EndsWith("Missing closing /IF, /WHILE or /FOREACH", Render("<% if (1 == 1) %>x"));
            Assert.Contains("outside WHILE or FOREACH", Assert.ThrowsAny<Exception>(() => Render("<% break; %>")).Message);
        }

        private class PlainParser : Valnelix.Net.Parser
        {
            /// <summary>
            /// RunScript stores the script text as the session variable user, which sets session
            /// state without a template.
            /// </summary>
            public PlainParser(string sessionid) : base(null, sessionid, "", "") { }
            public override bool RunScript(string script) { _sessionvars["user"] = script; return true; }
            public override bool ParseFastScript(string script) { return false; }
        }

        [Fact]
        public void SessionVariables_LiveOnAcrossRequests()
        {
            string session = Guid.NewGuid().ToString("N");
            // PlainParser stores ann under the session id. The templates then read and overwrite
            // it under the same id, so session variables outlive each parser instance.
            new PlainParser(session).Run("ann");
            Assert.Equal("ann", Render("<%= request.session[\"user\"] %>", session));
            Render("<% request.session[\"user\"] = \"bob\"; %>", session);
            Assert.Equal("bob", Render("<%= request.session[\"user\"] %>", session));
        }
    }
}
