using System.Linq;

namespace DataModel.Data.Analysis
{
    /// <summary>
    /// Median and quantiles of plain values, by linear interpolation between the closest ranks
    /// (as NumericDataSummary). NaN for no values.
    /// </summary>
    public static class Statistics
    {
        public static double GetMedian(double[] Values)
        {
            return Qi(Values, 0.5);
        }

        /// <summary>
        /// The q quantile, e.g. 0.25 for the first quartile.
        /// </summary>
        public static double Qi(double[] Values, double Q)
        {
            return NumericDataSummary.Quantile(Values.OrderBy(v => v).ToArray(), Q);
        }
    }
}
