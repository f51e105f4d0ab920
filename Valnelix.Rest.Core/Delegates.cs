using Valnelix.Rest.Core.ValnelixEventArgs.AccessPoints;
using Valnelix.Rest.Core.ValnelixEventArgs.Appliances;

namespace Valnelix.Rest.Core {

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AccessPointEventHandler(object sender, AccessPointEventArgs e);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AccessPointReceivedEventHandler(object sender, AccessPointReceivedEventArgs e);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AccessPointsEventHandler(object sender, AccessPointsEventArgs e);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void AccessPointsReceivedEventHandler(object sender, AccessPointsReceivedEventArgs e);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ApplianceEventHandler(object sender, ApplianceEventArgs e);

    /// <summary>
    /// 
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public delegate void ApplianceReceivedEventHandler(object sender, ApplianceReceivedEventArgs e);
}
