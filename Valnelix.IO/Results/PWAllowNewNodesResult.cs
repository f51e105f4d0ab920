/*
 * Command result holding two flags, AllowNewNodes and AllowThirdParty. The one-argument
 * constructor sets AllowThirdParty to false, and both flags are fixed after construction.
 */
namespace Valnelix.IO.Results
{
  public class PWAllowNewNodesResult : PWCommandResult
  {
    public bool AllowNewNodes { get; private set; }
    public bool AllowThirdParty { get; private set; }

    internal PWAllowNewNodesResult(bool pvPermission, bool pvAllowThirdParty)
    {
      AllowNewNodes = pvPermission;
      AllowThirdParty = pvAllowThirdParty;
    }

    internal PWAllowNewNodesResult(bool pvPermission) : this(pvPermission, false) { }
  }
}
