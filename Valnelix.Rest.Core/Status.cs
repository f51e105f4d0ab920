/*
 * Declares enums for request methods, gateway state, format kind and upgrade commands;
 * RequestMethod keeps each method's upper-case text in a Description attribute, apart from its
 * member name.
 */
using System.ComponentModel;

namespace Valnelix.Rest.Core
{
    #region Enumarations
    public enum RequestMethod
    {
        [Description("GET")]
        Get, 
        [Description("POST")]
        Post, 
        [Description("PUT")]
        Put, 
        [Description("DELETE")]
        Delete, 
        [Description("OPTIONS")]
        Options, 
        [Description("HEAD")]
        Head,
        [Description("TRANCE")]
        trance,
        [Description("CONNECT")]
        Connect
    }

    /// <summary>
    /// Unknown is first, so an unset GatewayState reads as Unknown.
    /// </summary>
    public enum GatewayState
    {
        Unknown,
        Online,
        Offline,
        Booting,
        Upgrading
    }

    public enum FormatType
    {
        String,
        Data,
    }

    public enum UpgradeCommand
    {
        Check,
        Download,
        Install
    }
    #endregion
}
