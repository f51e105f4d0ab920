/*
 * Maps a module part number to a ModuleType by testing it against a list of 12-character prefixes.
 * All the prefixes are distinct and the same length, so at most one matches and the order of the
 * tests does not change the result. Several prefixes share a type, such as the four that give
 * CircleTypeF.
 */
using System;
using System.Text.RegularExpressions;

namespace Valnelix.Rest.Core.Helpers
{
    public static class ModuleHelper
    {
        /// <summary>
        /// Unknown is returned if the module type could not be determined
        /// </summary>
        /// <param name="pn"></param>
        /// <returns></returns>
        public static ModuleType GetRealModuleType(string pn)
        {
            if (string.IsNullOrEmpty(pn))
            {
                return ModuleType.Unknown;
            }
            // The pattern is not anchored and needs three groups of four digits, with optional
            // dashes, anywhere in the string, while the prefix tests below need the dashed form.
            // So 6539-0900-7901 gives CircleTypeB. Both 6539-0900-79 alone and the undashed
            // 653909007901 give Unknown.
            if (!Regex.IsMatch(pn, "([0-9]{4})-?([0-9]{4})-?([0-9]{4})"))
            {
                return ModuleType.Unknown;
            }
            //6539-0900-79 Circle Type B
            if (pn.StartsWith("6539-0900-79"))
            {
                return ModuleType.CircleTypeB;
            }
            //6539-0900-00 Circle+ Type B
            if (pn.StartsWith("6539-0900-00"))
            {
                return ModuleType.CirclePlusTypeB;
            }

            //6539-0900-88 Circle
            if (pn.StartsWith("6539-0900-88"))
            {
                return ModuleType.CircleTypeF;
            }
            //6539-0900-87 Circle+
            if (pn.StartsWith("6539-0900-87"))
            {
                return ModuleType.CirclePlusTypeF;
            }
            // These two prefixes have no label but map to the same F types as the labelled Circle
            // and Circle+ numbers.
            if (pn.StartsWith("6539-0701-40"))
            {
                return ModuleType.CircleTypeF;
            }
            
            if (pn.StartsWith("6539-0700-73"))
            {
                return ModuleType.CirclePlusTypeF;
            }

            //6539-0900-93 Circle
            if (pn.StartsWith("6539-0900-93"))
            {
                return ModuleType.CircleTypeF;
            }
            //6539-0900-48 Circle+
            if (pn.StartsWith("6539-0900-48"))
            {
                return ModuleType.CirclePlusTypeF;
            }
            //0000-0440-01 Circle is really 6539-0900-88
            if (pn.StartsWith("0000-0440-01"))
            {
                return ModuleType.CircleTypeF;
            }

            //6539-0800-07 Scan
            if (pn.StartsWith("6539-0800-07"))
            {
                return ModuleType.ScanBattery;
            }
            //6539-0700-30 Sense
            if (pn.StartsWith("6539-0700-30"))
            {
                return ModuleType.SenseBattery;
            }
            //6539-0800-29 Switch
            if (pn.StartsWith("6539-0800-29"))
            {
                return ModuleType.SwitchBattery;
            }

            //6539-0900-11 Stealth (Event doosje)
            if (pn.StartsWith("6539-0900-11"))
            {
                return ModuleType.Stealth;
            }

            //6539-0901-88 StealthPlus
            if (pn.StartsWith("6539-0901-88"))
            {
                return ModuleType.StealthPlus;
            }
            //6539-1200-48 StealthM
            if (pn.StartsWith("6539-1200-48"))
            {
                return ModuleType.StealthM;
            }
            //6539-1200-49 StealthM2 
            if (pn.StartsWith("6539-1200-49"))
            {
                return ModuleType.StealthPlusM;
            }

            //6539-0700-85 Stick
            if (pn.StartsWith("6539-0700-85"))
            {
                return ModuleType.Stick;
            }

            //Not found
            return ModuleType.Unknown;
        }
    }
}
