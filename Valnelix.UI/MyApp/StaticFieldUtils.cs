/*
 * Holds process-wide string-to-integer lookup tables as internal static fields, so code anywhere
 * in this assembly shares the same maps.
 */
using System.Collections.Generic;

namespace Valnelix.UI.MyApp
{
    internal class StaticFieldUtils
    {
        /// <summary>
        /// Has no initializer, so it and each map below stay null until assigned.
        /// </summary>
        internal static Dictionary<string, int> LINE_IMAGE_HASH_CODE_MAP;
        internal static Dictionary<string, int> COMBO_ITEM_HASH_CODE_MAP;
        internal static Dictionary<string, int> COMBO_ITEM_IMAGE_HASH_CODE_MAP;
        internal static Dictionary<string, int> COMBO_ITEM_TEXT_HASH_CODE_MAP;
        internal static Dictionary<string, int> ICON_TEXT_HASH_CODE_MAP;
        internal static Dictionary<string, int> CONV_STR_IMAGE_PARAM_HASH_CODE_MAP;
        internal static Dictionary<string, int> CONV_OBJ_IMAGE_PARAM_HASH_CODE_MAP;
        internal static Dictionary<string, int> CONV_OBJ_TEXT_HASH_CODE_MAP;
    }
}
