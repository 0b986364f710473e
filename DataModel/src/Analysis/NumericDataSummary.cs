using System;
using System.Globalization;
using System.Linq;
using DataModel.Data.DataFiles.Variables;
using Utilities;

namespace DataModel.Data.Analysis
{
    /// <summary>
    /// Summary statistics of the numbers among a column's values. Numbers, and texts that parse
    /// as numbers, count; empty cells, other texts and missing values (negative infinity) do not.
    /// With no number, every statistic is NaN.
    /// </summary>
    public class NumericDataSummary
    {
        /// <summary>
        /// The values as given, cells or plain values.
        /// </summary>
        public object[] Data { get; private set; }

        /// <summary>
        /// The numbers among the values, in their order.
        /// </summary>
        public double[] NumericValues { get; private set; }

        public double Mean { get; private set; }
        public double GeometricMean { get; private set; }
        public double Min { get; private set; }
        public double Max { get; private set; }
        public double Median { get; private set; }
        public double FirstQuarter { get; private set; }
        public double ThirdQuarter { get; private set; }

        /// <summary>
        /// Divides by n - 1.
        /// </summary>
        public double SampleStandardDeviation { get; private set; }

        /// <summary>
        /// Divides by n.
        /// </summary>
        public double PopulationStandardDeviation { get; private set; }

        /// <summary>
        /// Standard deviation over mean.
        /// </summary>
        public double ArithmeticSampleCV { get; private set; }
        public double ArithmeticPopulationCV { get; private set; }

        /// <summary>
        /// sqrt(exp(s^2) - 1), where s is the standard deviation of the logarithms of the
        /// positive values.
        /// </summary>
        public double GeometricSampleCV { get; private set; }
        public double GeometricPopulationCV { get; private set; }

        public NumericDataSummary(object[] Data)
        {
            this.Data = Data;
            NumericValues = Data.Select(ToNumber).Where(d => d.HasValue).Select(d => d.Value).ToArray();

            double[] sorted = NumericValues.OrderBy(d => d).ToArray();
            double[] logs = NumericValues.Where(d => d > 0).Select(d => Math.Log(d)).ToArray();

            Mean = sorted.Length == 0 ? double.NaN : sorted.Average();
            GeometricMean = logs.Length == 0 ? double.NaN : Math.Exp(logs.Average());
            Min = sorted.Length == 0 ? double.NaN : sorted[0];
            Max = sorted.Length == 0 ? double.NaN : sorted[sorted.Length - 1];
            Median = Quantile(sorted, 0.5);
            FirstQuarter = Quantile(sorted, 0.25);
            ThirdQuarter = Quantile(sorted, 0.75);
            SampleStandardDeviation = StandardDeviation(sorted, 1);
            PopulationStandardDeviation = StandardDeviation(sorted, 0);
            ArithmeticSampleCV = SampleStandardDeviation / Mean;
            ArithmeticPopulationCV = PopulationStandardDeviation / Mean;
            GeometricSampleCV = GeometricCV(StandardDeviation(logs, 1));
            GeometricPopulationCV = GeometricCV(StandardDeviation(logs, 0));
        }

        private static double? ToNumber(object Value)
        {
            VariableContent content = Value as VariableContent;
            if (content != null)
            {
                Value = content.Content;
            }

            double number;
            if (Value.IsNumber())
            {
                number = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
            }
            else if (!(Value is string) || !double.TryParse((string)Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return null;
            }

            return double.IsNegativeInfinity(number) ? (double?)null : number;
        }

        /// <summary>
        /// The quantile by linear interpolation between the closest ranks of the sorted values.
        /// </summary>
        internal static double Quantile(double[] Sorted, double P)
        {
            if (Sorted.Length == 0)
            {
                return double.NaN;
            }

            double rank = P * (Sorted.Length - 1);
            int below = (int)Math.Floor(rank);
            int above = Math.Min(below + 1, Sorted.Length - 1);
            return Sorted[below] + (rank - below) * (Sorted[above] - Sorted[below]);
        }

        /// <summary>
        /// Divides the squared deviations by n - Correction; NaN when that is not positive.
        /// </summary>
        private static double StandardDeviation(double[] Values, int Correction)
        {
            if (Values.Length - Correction <= 0)
            {
                return double.NaN;
            }

            double mean = Values.Average();
            return Math.Sqrt(Values.Sum(v => (v - mean) * (v - mean)) / (Values.Length - Correction));
        }

        private static double GeometricCV(double LogStandardDeviation)
        {
            return Math.Sqrt(Math.Exp(LogStandardDeviation * LogStandardDeviation) - 1);
        }
    }
}
