using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace SAS {
    /// <summary>
    /// Provides utility methods for converting between SAS code and SQL code/specifications.
    /// This class helps with translation of logical operators and syntax when working with
    /// both SAS programming language and SQL databases.
    /// </summary>
    public static class CsData {
        /// <summary>
        /// Performs text replacements to convert SAS syntax into SQL syntax.
        /// Modifies logical operators, null value checks, and quoting conventions to conform to SQL standards.
        /// </summary>
        /// <param name="code">The SAS code string requiring conversion</param>
        /// <returns>The transformed string where SAS-specific syntax has been converted to SQL-appropriate equivalents</returns>
        public static string ConvertSASToSQL(string code) {
            // This must run before the "= ." replacements below. Otherwise " != . " would match "=
            // ." and become "! Is Null".
            code = code.Replace(" != . ", " is not null ").Replace(" !=. ", " is not null ");
            // A dot followed by a digit starts a number such as .5, not the missing value.
            code = Regex.Replace(code, @" = ?\.(?!\d)", " Is Null");
            // The unspaced forms run after the spaced ones. Otherwise " = ." would also match "=
            // ." and keep its leading space, giving a double space.
            code = Regex.Replace(code, @"= ?\.(?!\d)", " Is Null");
            // This must run before " ne " and " eq ". Otherwise " ne ." would first become " <> ."
            // and never reach null.
            code = Regex.Replace(code, @" ne \.(?!\d)", " Is Not Null", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            code = Regex.Replace(code, @" eq \.(?!\d)", " Is Null", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            // The spaces around eq, gt, lt, ge and le are dropped, so "a eq 1" becomes "a=1".
            code = CsTools.ReplaceStringIgnoreCase(code, " eq ", "=");
            code = CsTools.ReplaceStringIgnoreCase(code, " ne ", " <> ");
            code = CsTools.ReplaceStringIgnoreCase(code, " gt ", ">");
            code = CsTools.ReplaceStringIgnoreCase(code, " lt ", "<");
            code = CsTools.ReplaceStringIgnoreCase(code, " ge ", ">=");
            code = CsTools.ReplaceStringIgnoreCase(code, " le ", "<=");
            // Every double quote is swapped, including quotes inside literals, so "x" becomes 'x'.
            code = code.Replace("\"", "'");

            return code;
        }

        /// <summary>
        /// Collection of comparison operators used in database queries (both SQL and SAS notation).
        /// Contains standard comparison operators as well as SAS-specific comparison operator notation.
        /// </summary>
        public static List<string> QueryOperators = new() { "=", " ne ", " eq ", " lt ", " gt ", " le ", " ge ", "<", ">" };
    }
}
