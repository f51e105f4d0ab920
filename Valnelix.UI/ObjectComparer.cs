/*
 * Orders PW objects and plain labels for sorting. The static Compare replaces a trigger with its
 * switch module. It then compares objects of the same type by a rank prefix joined to the name,
 * and objects of different types by their position in a fixed type list. CompareLabels is the
 * shared text comparison used here and by derived comparers; when the rest of two labels match, it
 * compares their trailing numbers numerically.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Valnelix.Dal;

namespace Valnelix.UI
{
    /// <summary>
    /// Compares PW objects (appliances, modules, rooms, groups) for sorting.
    /// </summary>
    public class ObjectComparer : IComparer
    {
        // trigger is distilled into module
        private static Type[] _objecttypeorder = { typeof(PWAppliance), typeof(PWModule), typeof(PWGroup), typeof(PWRoom) };

        /// <summary>
        /// Returns the index of the exact runtime type in _objecttypeorder, or -1 for any other
        /// type, subclasses included.
        /// </summary>
        protected static int _getRank(PWClassObject obj)
        {
            Type type = obj.GetType();
            for (int t = 0; t < _objecttypeorder.Length; t++)
                if (type == _objecttypeorder[t])
                    return t;
            return -1;
        }

        // ordering of module types
        private static string[] _moduletypeorder = { "a", "h", "i", "e", "e", "c", "b" };

        /// <summary>
        /// The one-letter rank is prepended to the name, so it decides label order before the name
        /// does. Module types outside the table get "z" and sort after all listed ones.
        /// </summary>
        protected static string _getRank(PWModule mod)
        {
            if (0 <= mod.Type && mod.Type < _moduletypeorder.Length)
                return _moduletypeorder[mod.Type];
            return "z";
        }

        static string[] _grouptypes = { "switching", "report", "application" };
        static string[] _grouptyperanks = { "a", "b", "c" };

        /// <summary>
        /// Matches the group type string exactly; unknown or null types rank "z".
        /// </summary>
        protected static string _getRank(PWGroup grp)
        {
            string type = grp.Type;
            for (int t = _grouptypes.Length - 1; t >= 0; t--)
                if (_grouptypes[t] == type)
                    return _grouptyperanks[t];
            return "z";
        }

        public static int CompareLabels(string txt1, string txt2)
        {
            // -2 marks that no numeric result was found yet.
            int result = -2;
            if (txt1.Length > 0 && txt2.Length > 0) {
                // check for comparing switch histories with extra number at the end
                int pos1 = txt1.LastIndexOf(' ') + 1;
                int pos2 = txt2.LastIndexOf(' ') + 1;
                if (pos1 == pos2 && pos1 < txt1.Length && pos2 < txt2.Length
                    && Char.IsDigit(txt1[pos1]) && Char.IsDigit(txt2[pos2])
                    && txt1.Substring(0, pos1) == txt2.Substring(0, pos2)) {
                    // only compare heting varieties on numeric value
                    string t1s = txt1.Substring(pos1).Replace(',', '.');
                    string t2s = txt2.Substring(pos2).Replace(',', '.');
                    double t1d, t2d;
                    // If either suffix does not parse, such as "3a", the plain string comparison
                    // below decides.
                    if (Double.TryParse(t1s, out t1d) && Double.TryParse(t2s, out t2d))
                        result = (t1d < t2d) ? -1 : (t1d > t2d) ? 1 : 0;
                }
            }
            if (result == -2)
                result = String.Compare(txt1, txt2);
            return result;
        }

        public static int Compare(PWClassObject ox, PWClassObject oy, bool reversed)
        {
            int order = reversed ? -1 : 1;
            // Null sorts before non-null, and then the direction is applied.
            if (ox == null || oy == null)
                return order * ((ox == oy) ? 0 : (ox == null) ? -1 : 1);
            // Names are read before the trigger substitution, so a trigger sorts with its switch
            // module's type and rank but under its own name.
            string namex = ox.Name;
            string namey = oy.Name;
            // sort trigger by switch module
            if (ox is PWTrigger)
                ox = (ox as PWTrigger).SwitchModule;
            if (oy is PWTrigger)
                oy = (oy as PWTrigger).SwitchModule;
            // A trigger without a switch module becomes null here.
            if (ox == null || oy == null)
                return order * ((ox == oy) ? 0 : (ox == null) ? -1 : 1);
            if (ox.GetType() == oy.GetType()) {
                // for var types, sort by rank + name
                if (ox is PWModule)
                    return order * CompareLabels(_getRank(ox as PWModule) + namex, _getRank(oy as PWModule) + namey);
                if (ox is PWGroup)
                    return order * CompareLabels(_getRank(ox as PWGroup) + namex, _getRank(oy as PWGroup) + namey);
                return order * CompareLabels(namex, namey);
            }
            else {
                // for diff types, sort by rank
                int rankx = _getRank(ox);
                int ranky = _getRank(oy);
                // The arguments are swapped, so a later type in the list sorts first. For example,
                // a room (3) comes before an appliance (0), and unlisted types (-1) come last.
                int comp = ranky.CompareTo(rankx);
                return order * comp;
            }
        }
        // compare columns for sorting
        public virtual int Compare(object x, object y)
        {
            // For any other objects, nulls sort first and the rest compare by their ToString text.
            if (x == null || y == null)
                return (x == y) ? 0 : (x == null) ? -1 : 1;
            return CompareLabels(x.ToString(), y.ToString());
        }

    }

}
