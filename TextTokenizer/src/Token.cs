using System;

namespace TextTokenizer {
    public class Token {
        public TokenType Type { get; set; }
        public string Value { get; set; }

        string _text;
        /// <summary>
        /// Returns Value until non-null text is set; assigning null restores that fallback.
        /// </summary>
        public string Text {
            get { return this._text ?? this.Value; }
            set { this._text = value; }
        }

        public int Line { get; set; }
        public int Position { get; set; }
        public int AbsolutePosition { get; set; }


        public Token() : this(TokenType.None, string.Empty) { }
        public Token(TokenType Type, string Value) : this(Type, Value, null) { }
        public Token(TokenType Type, string Value, string Text) {
            this.Type = Type;
            this.Value = Value;
            this.Text = Text;
        }

        public override string ToString() {
            // Prints the type, a space and two tabs, then Value, never Text.
            return this.Type.ToString() + " " + '\t' + '\t' + this.Value;
        }
    }
}
