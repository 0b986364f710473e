/*
 * Adds the typing, evaluation and equality members that expressions share. Two expressions are
 * equal when their ToString texts match, so each subclass's ToString decides equality and hashing;
 * the non-generic enumerator forwards to the generic one.
 */
using SQLProcessing.Interpreting;
using SQLProcessing.Parsing;
using System;
using System.Collections.Generic;

namespace SQLProcessing.Expressions
{
   public abstract partial class Expression : Parseable, IInterpretable, IEnumerable<Parseable>
   {

      public abstract Type GetResultType();
      public abstract void Interpret(Interpreter Interpreter);

      public override bool Equals(object obj)
      {
         Expression exp = obj as Expression;
         if (exp == null) return false;
         return this.ToString().Equals(exp.ToString());
      }

      public override int GetHashCode()
      {
         return this.ToString().GetHashCode();
      }

      System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
         return GetEnumerator();
      }
   }
}
