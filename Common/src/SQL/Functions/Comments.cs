using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common.SQL.Functions
{
    public class Comments
    {
        #region Code Cleaning
        /// <summary>
        /// Removes all comments from an SQL statement.
        /// </summary>
        /// <param name="statement">The string of SQL characters from which the comments should be removed.</param>
        /// <returns>The SQL code without any comments.</returns>
        public static string RemoveComments(string statement)
        {
            // Strings are matched in the same alternation so that comment markers inside quoted
            // text are kept as they are.
            String blockComments = @"/\*(.*?)\*/";
            String lineComments = @"//(.*?)\r?\n";
            String strings = @"""((\\[^\n]|[^""\n])*)""";
            String verbatimStrings = @"@(""[^""]*"")+";

            return Regex.Replace(statement,
                blockComments + "|" + lineComments + "|" + strings + "|" + verbatimStrings,
                me =>
                {
                    if (!me.Value.StartsWith("/*") && !me.Value.StartsWith("//"))
                    {
                        return me.Value;
                    }

                    // A line comment is replaced with a newline so the statements it separated do
                    // not run together.
                    return me.Value.StartsWith("//") ? Environment.NewLine : "";

                },

                RegexOptions.Singleline);
        }
        #endregion
    }
}
