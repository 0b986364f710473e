/*
 * Base for every syntax node: Identify looks ahead without consuming, Parse consumes tokens,
 * Validate checks afterwards, and enumeration walks the node's parts.
 */
using SQLProcessing.Parsing;
using System.Collections;
using System.Collections.Generic;

namespace SQLProcessing.Parsing
{
    public abstract class Parseable : IEnumerable<Parseable>, IEnumerable
    {
		public TextTokenizer.Token[] Tokens { get; set; }

		public abstract void Parse(Parser Parser);

		public abstract bool Identify(Parser Parser);

		public abstract void Validate(Parser Parser);

		public abstract IEnumerator<Parseable> GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
