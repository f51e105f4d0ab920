/*
 * Builds debug text for objects by reflection. ToString passes the object to TypeToString, which
 * writes the runtime type name and then ", Name=[value]" for each readable, non-indexed public
 * property. 64- and 32-bit unsigned values and module or network interfaces (shown by MAC id) are
 * written in hex, some types are skipped, and the text ends with two newlines. Any exception
 * during conversion gives a fixed error message instead.
 */
using System;
using System.Linq;
using System.Text;
using Valnelix.IO.Data;
using System.Diagnostics;
using Valnelix.IO.Utilities;
using System.Reflection;
using System.Threading;
using Valnelix.IO.Results;
using Valnelix.IO.Commands;
using Valnelix.IO.DataTypes;
using Valnelix.IO.Protocols.Interfaces;
using Valnelix.IO.Commands.Interfaces.Sendable;
using Valnelix.IO.DataTypes.EventArguments;

namespace Valnelix.IO
{
    /// <summary>
    /// Makes the debugger show the same reflected text as ToString.
    /// </summary>
    [DebuggerDisplay("{ToString()}")]
    public class PWToStringObject
    {
        public override string ToString()
        {
            try
            {
                return TypeToString(this);
            }
            catch
            {

                // base.ToString is object's version and gives the type's full name, so this
                // message cannot fail in turn.
                return "Error while converting object " + base.ToString() + " to string";
            }

        }

        public static string TypeToString(object pvSubject)
        {
            StringBuilder lvReturner = new StringBuilder();
            lvReturner.AppendFormat("{0}", pvSubject.GetType().Name);
            Type lvType = pvSubject.GetType();
            // GetProperties returns public properties only, so private state never appears in the
            // text.
            PropertyInfo[] lvProperties = lvType.GetProperties();
            for (int lvIdx = 0; lvIdx < lvProperties.Length ; lvIdx++)
            {
                PropertyInfo lvProp = (PropertyInfo)lvProperties.GetValue(lvIdx);
                // Indexers are skipped because reading them needs index arguments, which the empty
                // argument array does not supply.
                if (lvProp.CanRead && lvProp.GetIndexParameters().Length == 0)
                {
                    if (lvProp.PropertyType == typeof(UInt64))
                    {
                        lvReturner.AppendFormat(", {0}=[0x{1}]", lvProp.Name, PWHexEncoding.UInt64ToHexString((UInt64)lvProp.GetValue(pvSubject, new object[] { }) ));
                    }
                    else if (lvProp.PropertyType == typeof(UInt32))
                    {
                        lvReturner.AppendFormat(", {0}=[0x{1}]", lvProp.Name, PWHexEncoding.UInt32ToHexString((UInt32)lvProp.GetValue(pvSubject, new object[] { })));
                    }
                    else if (lvProp.PropertyType == typeof(AckCode))
                    {
                        lvReturner.AppendFormat(", {0}=[{1}]", lvProp.Name, ((AckCode)lvProp.GetValue(pvSubject, new object[] { })).ToString() );
                    }
                    else if (lvProp.PropertyType == typeof(Type))
                    {
                    }
                    else if (lvProp.PropertyType == typeof(Network.PWModuleInterface) || lvProp.PropertyType == typeof(Network.PWNetworkInterface))
                    {
                        // A null value here throws on MacId, and ToString turns that into its
                        // error text.
                        Network.PWModuleInterface lvPrint = (Network.PWModuleInterface)lvProp.GetValue(pvSubject, new object[] { });
                        lvReturner.AppendFormat(", {0}=[0x{1}]", lvProp.Name, PWHexEncoding.UInt64ToHexString(lvPrint.MacId));
                    }
                    else if (lvProp.PropertyType == typeof(ManualResetEvent) || lvProp.PropertyType == typeof(object) || lvProp.PropertyType == typeof(Results.PWCommandResultHandler) || lvProp.Name == "HeaderString")
                    {
                    }
                    else
                    {
                        object lvValue = lvProp.GetValue(pvSubject, new object[] { });
                        // The name match ignores case, and the cast needs the boxed value to be
                        // exactly UInt16, or it throws.
                        if (lvProp.Name.ToLower().Contains("schedulecrc"))
                        {
                            lvValue = "0x" + PWHexEncoding.UInt16ToHexString((UInt16)lvValue);
                        }
                        // A null value prints as NULL, and other values use their own ToString.
                        lvReturner.AppendFormat(", {0}=[{1}]", lvProp.Name,  (lvValue == null ? "NULL" : lvValue ));
                    }
                }
            }
            // The two newlines separate consecutive objects when several are logged together.
            lvReturner.Append(Environment.NewLine + Environment.NewLine);
            return lvReturner.ToString();
        }
    }
}
