using DataModel.Data.DataFiles;
using DataModel.Data.DataFiles.Datasets;
using DataModel.Data.DataFiles.IO;
using DataModel.Data.Filters;
using SQLProcessing.Expressions;
using SQLProcessing.Expressions.Queries;
using SQLProcessing.Interpreting;
using SQLProcessing.Operators.ConditionalOperators;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.SQL
{
    /// <summary>
    /// Represents a filter that defined a condition by which observations
    /// that do not satisfy the condition are temporarily hidden away from
    /// the user and no edits can be made to.
    /// </summary>
    public class SQLFilter : DataFilter
    {
        /// <summary>
        /// An expression by which the filter is defined. Observations
        /// that do not satisfy this expression will be hidden from the
        /// user by this filter.
        /// </summary>
        Expression _expression;

        /// <summary>
        /// Gets or sets the rule by which the filter is defined i.e. which
        /// observations will be hidden from the user are defined by this
        /// expression.
        /// </summary>
        public Expression Expression
        {
            get { return _expression; }
            set
            {
                _expression = value;
                // FullName mirrors the expression text and is empty when the expression is null.
                FullName = _expression == null ? string.Empty : _expression.ToString();

                OnPropertyChanged("Expression");
                // Changing the expression marks the filter stale so the hidden rows are
                // recomputed.
                NeedsRefresh = true;
            }
        }

        /// <summary>
        /// Creates a new empty <see cref="SQLFilter"/> instance.
        /// </summary>
        public SQLFilter()
            : base()
        { }

        /// <summary>
        /// Creates a new <see cref="SQLFilter"/> instance with the specified
        /// expression defining the rule defining the filter.
        /// </summary>
        /// <param name="Expression">The expression defining the condiiton that
        /// defines which observations should be hidden from the user.</param>
        public SQLFilter(Expression Expression)
        {
            this.Expression = Expression;
        }

        /// <summary>
        /// Combines this filter with another filter by means of a logical
        /// AND clause.
        /// </summary>
        /// <param name="Other">The filter to combine with this filter.</param>
        /// <returns>A new <see cref="SQLFilter"/> instance with the combined
        /// filter expressions from the two combined filters.</returns>
        public SQLFilter Merge(SQLFilter Other)
        {
            // Other is bracketed so an OR inside it cannot bind across the new AND. This filter's
            // own expression is not bracketed. A null expression on either side is passed on
            // unchanged.
            return new SQLFilter(
                new Conditional(
                    Expression,
                    new And() { Identifier = "AND" },
                    new Bracket(Other.Expression)));
        }

        /// <inheritdoc />
        protected override HashSet<int> GetIndices(Dataset Dataset)
        {
            // A filter with no expression hides nothing.
            if (Expression == null)
            {
                return new HashSet<int>();
            }

            Interpreter interpreter = new Interpreter(Dataset.ToSQLTable());
            // The dataset table is pushed so column references in the expression resolve against
            // this dataset during interpretation.
            interpreter.DatasetStack.Push(Dataset.ToSQLTable());

            // Rows run up to the longest variable, so shorter variables are also evaluated at row
            // indices past their own length. Max throws when the dataset has no variables.
            int max = (from v in Dataset.Variables
                       select v.Values.Count).Max();

            HashSet<int> hiddenRows = new HashSet<int>();

            SelectQuery query = new SelectQuery();
            // The select query supplies the current row index that column references read while
            // the expression is evaluated once per row.
            interpreter.RunningQueries.Push(query);
            query.CurrentRow = 0;

            while (query.CurrentRow < max)
            {
                Expression.Interpret(interpreter);

                // Only an explicit false hides the row; the cast throws if the expression yields a
                // non-boolean value.
                if ((bool)Expression.Value == false)
                {
                    hiddenRows.Add(query.CurrentRow);
                }

                query.CurrentRow++;
            }

            interpreter.RunningQueries.Pop();

            return hiddenRows;
        }

        /// <inheritdoc />
        public override void Write(DataBinaryWriter Writer)
        {
            Writer.Write(IsEnabled);
            // The expression is stored as its text and parsed again on Read, so it must round-trip
            // through ToString.
            Writer.WriteNullString(Expression == null ? null : Expression.ToString());
        }

        /// <inheritdoc />
        public override void Read(DataBinaryReader Reader)
        {
            IsEnabled = Reader.ReadBoolean();

            string filter = Reader.ReadNullString();

            if (filter == null)
            {
                this.Expression = null;
                return;
            }

            SQLHelper helper = new SQLHelper();
            // Parsed without any tables, so column references are not checked against a dataset
            // here. A string that fails to scan leaves the expression null.
            this.Expression = helper.ParseExpression(filter);
        }

        /// <inheritdoc />
        protected override void CopyTo(DataFilter Filter)
        {
            base.CopyTo(Filter);

            SQLFilter filter = Filter as SQLFilter;
            if (filter == null) return;

            // The expression instance is shared between the copies, not cloned.
            filter.Expression = Expression;
        }

        /// <inheritdoc />
        public override DataFilter Copy()
        {
            SQLFilter result = new SQLFilter();

            CopyTo(result);

            return result;
        }
    }
}
