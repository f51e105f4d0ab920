using Valnelix.Core;

namespace LanmeNex
{
    public static class StringExtensions
    {
        /// <summary>Translates a "{…}" text and fills in its arguments.</summary>
        public static string F(this string code, params object[] arg)
        {
            return PWTranslate.F(code, arg);
        }
    }
}
