/*
 * Shared base for queries: CurrentRow is the row that Column.Interpret reads.
 */
namespace SQLProcessing.Expressions.Queries
{
   public abstract class Query : Expression
   {
      public int CurrentRow { get; set; }
   }
}
