/*
 * Exposes a scripting object registered under the type name "View" that hands member lookups to
 * its type's custom methods. Only a "setcolorscheme" call whose argument does not come back as a
 * PWArray is handled here, by removing the session's "colorscheme" variable and returning true.
 */
using System;
using System.Collections.Generic;
using Valnelix.IO;
using Valnelix.Util;
using Valnelix.Dal;
using Valnelix.Net.PTE.Objects;
using Valnelix.Net.PTE.Parser;
using Valnelix.Net.PTE;

namespace Valnelix.Core.Server
{
  public class PteView : PWStatic
  {
    private static PWWebServer _server;
    private static PWObjectType _type = PWObjectType.RegisterType(typeof(PteView), "View");

    public static void Init()
    {
    }

    public static void Init(PWWebServer server)
    {
      // The cache-cleared handler is subscribed only while no server is stored, so repeated calls
      // after a non-null server was set do not add it again.
      if (_server == null)
        PWClassObject.OnCacheCleared += new PWClassObject.CacheClearedHandler(PWClassObject_OnCacheCleared);
      _server = server;
    }

    public static void PWClassObject_OnCacheCleared()
    {
    }

    public override object Member(PteExpression expr, String name)
    {
      switch (name)
      {
        case "appliances":
        case "_t":
          break;
      }

      if (name.StartsWith("set"))
      {
        String propname = name.Substring(3);
        switch (propname)
        {
          case "colorscheme":
            // Expect1Arg uses "View.setcolorscheme" as the member label.
            var arg = expr.Expect1Arg(_type.Name + "." + name, typeof(PWArray)) as PWArray;
            if (arg == null)
            {
              expr.Parser.SessionVars.Remove("colorscheme");
              return true;
            }
            break;
        }
      }
      return Info.ObjectType.RunCustomMethod(expr , this, name);
    }

  }
}
