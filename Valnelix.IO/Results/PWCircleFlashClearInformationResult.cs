namespace Valnelix.IO.Results
{
    /// <summary>
    /// Outcome of setting a plug's clock together with its log flash position; the
    /// acknowledgement carries no data, so only the command state tells the result.
    /// </summary>
    public class PWCircleFlashClearInformationResult : PWCommandResult
    {
        internal PWCircleFlashClearInformationResult()
        {
        }
    }
}
