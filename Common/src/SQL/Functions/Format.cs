using DataModel.Data.Formats;
using SQLProcessing.Expressions.Functions;
using System.Collections.Generic;
using TextTokenizer;

namespace Common.SQL.Functions
{
    /// <summary>
    /// <i>public string <b>Format</b>(object value, <a href="formats.html">DataFormat</a> format)</i>
    /// <para>Formats a value according to a <a href="formats.html">DataFormat</a>. If this is a double,
    /// the result should be the same as the result of an <a href="#GetFormat">SQL.GetFormat</a> call.</para>
    /// <example>
    /// <code>
    /// vFormat = Format(vNumeric, F12);
    /// </code>
    /// <output>
    /// vFormat = "12,345.67"
    /// </output>
    /// </example>
    /// </summary>
    public class Format : Function
    {
        private const string DESCRIPTION = "Formats a value using a data format";

        HashSet<FunctionOverload> _overloads;

        /// <inheritdoc />
        public override string Identifier
        {
            get
            {
                return "Format";
            }
        }

        /// <inheritdoc />
        public override HashSet<FunctionOverload> Overloads
        {
            get { return _overloads; }
        }

        /// <inheritdoc />
        public Format()
        {
            // Only string and double values are accepted; both overloads call the same Execute
            // method.
            _overloads = new HashSet<FunctionOverload>()
            {
                new FunctionOverload(typeof(string), Execute, DESCRIPTION, typeof(string), typeof(DataFormat)),
                new FunctionOverload(typeof(string), Execute, DESCRIPTION, typeof(double), typeof(DataFormat))
            };
        }

        /// <summary>
        /// Executes the function
        /// </summary>
        /// <param name="Parameters">The value to format and the data format to apply.</param>
        /// <returns>The formatted value.</returns>
        private object Execute(object[] Parameters)
        {
            object value = Parameters[0];
            // Formatting is entirely up to the DataFormat; the value is passed on without any
            // conversion.
            return ((DataFormat)Parameters[1]).GetValue(value);
        }
    }
}
