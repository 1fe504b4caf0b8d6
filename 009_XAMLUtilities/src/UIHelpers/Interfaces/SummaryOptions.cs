namespace XAMLUtilities.UIHelpers.Interfaces
{
    /// <summary>
    /// Options handed to <see cref="ICreateSummary.CreateSummary"/>; the default mode is Summary.
    /// </summary>
    public class SummaryOptions
    {
        public SummaryOptions() { }

        public SummaryOptions(SummaryMode mode)
        {
            Mode = mode;
        }

        public SummaryMode Mode { get; private set; }
    }
}
