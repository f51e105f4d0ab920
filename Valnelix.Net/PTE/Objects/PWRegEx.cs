/*
 * Static script object "RegEx" with two members, match and matches. Each takes a pattern and an
 * input string, compiles a case-insensitive, multiline Regex on every call and returns group
 * values as PWString arrays. Any other member name goes to the base class. An invalid pattern
 * throws ArgumentException from the Regex constructor.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;

namespace Valnelix.Net.PTE.Objects
{
    public class PWRegEx : PWStatic
    {
        private static PWObjectType _type = PWObjectType.RegisterType(typeof(PWRegEx), "RegEx");
        public static void Init()
        {
        }

        public override Object Member(PteExpression expr, string name)
        {
            switch (name)
            {
                // Uses the first match only. Group 0, the whole match, comes first, so pattern
                // "(a)(b)" on "xab" gives ["ab", "a", "b"].
                case "match":
                    {
                        PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));

                        string str = args[0].ToString();
                        string subst = args[1].ToString();

                        Regex regex = new Regex(str, RegexOptions.Multiline | RegexOptions.IgnoreCase);

                        PWArray res = new PWArray();

                        Match ma = regex.Match(subst);

                        foreach (Group g in ma.Groups)
                        {
                            res.Add(new PWString(g.Value));
                        }
                        return res;
                    }

                // Returns one inner array per match. For example, "(\d)" on "a1b2" gives [["1",
                // "1"], ["2", "2"]].
                case "matches":
                    {
                        PWArray args = expr.ExpectArgs(_type.Name + "." + name, typeof(PWString), typeof(PWString));
                        Regex regex = new Regex(args[0].ToString(), RegexOptions.Multiline | RegexOptions.IgnoreCase);

                        PWArray res = new PWArray();

                        foreach (Match ma in regex.Matches(args[1].ToString()))
                        {
                            PWArray res2 = new PWArray(ma.Groups.Count);

                            foreach (Group g in ma.Groups)
                            {
                                res2.Add(new PWString(g.Value));
                            }
                            res.Add(res2);
                        }
                        return res;
                    }
            }
            // Any other member name is looked up on the base type.
            return base.Member(expr, name);
        }
    }
}
