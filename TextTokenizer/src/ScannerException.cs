using System;

namespace TextTokenizer {
    /// <summary>
    /// Keeps the given token with the message; the token is never checked for null.
    /// </summary>
    public class ScannerException : Exception {
        public Token Token { get; set; }

        public ScannerException(Token Token, string Message) : base(Message) {
            this.Token = Token;
        }
    }
}
