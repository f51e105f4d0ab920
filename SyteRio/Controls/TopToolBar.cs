#region

using Valnelix.UI.Controls;

#endregion

namespace SyteRio.Controls
{
  public partial class TopToolBar : PWButtonBar
  {
  }
}
