using System;

namespace TextTokenizer {
    public enum TokenType {
        None,
        Identifier,
        String,
        Symbol,
        Number,
        /// <summary>
        /// Text, Unknown and Word share Identifier's value, so they compare equal to it and print
        /// as one name.
        /// </summary>
        Text = Identifier,
        Unknown = Identifier,
        Word = Identifier
    }
}
