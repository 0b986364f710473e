using System;

namespace TextTokenizer {
    public enum TokenType {
        None,
        Identifier,
        String,
        Symbol,
        Number
    }
}
