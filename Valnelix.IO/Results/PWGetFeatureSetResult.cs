/*
 * Command result wrapping a single PWFeatureSet, which is assigned by the internal constructor and
 * never changed afterwards.
 */
using Valnelix.IO.DataTypes;

namespace Valnelix.IO.Results
{
  public class PWGetFeatureSetResult : PWCommandResult
  {
    public PWFeatureSet SupportedFeatureSet { get; private set; }
    internal PWGetFeatureSetResult(PWFeatureSet pvFeatureSet)
    {
      SupportedFeatureSet = pvFeatureSet;
    }
  }
}
