using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace TextTokenizer {
    public class Scanner {
        public static readonly char[] CommentLineChars = new char[] { '/', '/' };
        public const char MultiCommentChar = '*';
        public static readonly char[] StringLiteralSymbols = new char[] { '\"', '\'' };
        public const char EscapeChar = '\\';

        #region Inputs
        public bool RemoveSpaces { get; set; }
        public bool RemoveTabSpaces { get; set; }
        public bool ReadENotation { get; set; }
        public bool AllowMultiLineString { get; set; }
        #endregion

        #region Outputs
        /// <summary>
        /// When Errors is null, scan errors are thrown. When it is set, they are added to it and
        /// scanning goes on. Scan never clears it, so errors from several calls pile up.
        /// </summary>
        public ICollection<ScannerException> Errors { get; set; }
        #endregion


        private TextReader _input;
        private int _pos, _line, _absPos;

        /// <summary>
        /// By default spaces and tabs are dropped, and strings may not cross a line break.
        /// </summary>
        public Scanner() {
            this.RemoveSpaces = true;
            this.RemoveTabSpaces = true;
            this.ReadENotation = true;
            this.AllowMultiLineString = false;
        }


        public Token[] Scan(string Input) {
            return this.Scan(new StringReader(Input));
        }
        public Token[] Scan(TextReader Input) {
            var TokList = new List<Token>();

            // The counters are reset on each call, so one Scanner can scan several inputs. Lines
            // and positions are zero-based.
            this._input = Input;
            this._pos   = 0;
            this._line  = 0;
            this._absPos = 0;

            Token NewTok;
            // ReadToken returns null at the end of input, which ends the loop.
            while((NewTok = ReadToken()) != null) {
                TokList.Add(NewTok);
            }

            return TokList.ToArray();
        }



        #region Read Position Functions


        bool IdentifierCanStartWith(char Character) {
            return char.IsLetter(Character) || Character == '_';
        }
        bool IdentifierCanContain(char Character) {
            return char.IsLetterOrDigit(Character) || Character == '_';
        }

        int Read() {
            int Ch = this._input.Read();
            // A CR directly followed by LF is not counted. The LF that follows counts the line, so
            // CRLF, CR and LF each advance _line once.
            if(Ch == '\n' || (Ch == '\r' && this._input.Peek() != '\n')) {//New Line: CRLF, CR or LF, counted once
                this._line++;
                this._pos =  0;
            } else {
                this._pos++;
            }
            this._absPos++;

            return Ch;
        }
        string ReadLine() {
            var line = this.ReadWhile(this._input, x => x != '\r' && x != '\n');
            // This consumes the line break as well. A CRLF pair is read as one break, so the next
            // token starts on the next line.
            if(this.Read() == '\r' && this._input.Peek() == '\n') this.Read();
            return line;
        }

        #endregion



        Token ReadToken() {
            if(this._input.Peek() == -1) {
                return null;
            }

            var curChar = (char)this._input.Peek();

            // With RemoveSpaces off, a space is not a letter or a digit, so it falls through to
            // the symbol branch and becomes a Symbol token.
            if(this.RemoveSpaces && curChar == ' ') {
                this.ReadWhile(this._input, x => x == ' ');
                return this.ReadToken();
            }
            if(this.RemoveTabSpaces && curChar == '\t') {
                this.ReadWhile(this._input, x => x == '\t');
                return this.ReadToken();
            }
            if(curChar == '\r' || curChar == '\n') {
                this.ReadLine();
                return this.ReadToken();
            }

            // The position is taken before any character of the token is read, so Line, Position
            // and AbsolutePosition point at its first character.
            var NewTok = new Token();
            NewTok.Line             = this._line;
            NewTok.Position         = this._pos;
            NewTok.AbsolutePosition = this._absPos;


            if(this.IdentifierCanStartWith(curChar)) {
                NewTok.Type = TokenType.Identifier;
                NewTok.Value = this.ReadWhile(this._input, this.IdentifierCanContain);
                return NewTok;
            } else if(StringLiteralSymbols.Contains(curChar)) {
                // The opening quote is kept in curChar, so only the same quote kind closes the
                // string. The other kind is plain content, as in "it's".
                curChar = (char)this.Read();
                NewTok.Type = TokenType.String;
                var Val = string.Empty;
                while(true) {
                    // Reading stops at the closing quote. It also stops at a line break unless
                    // AllowMultiLineString is set. Breaks inside a string go through Read, so
                    // _line still advances.
                    Val += this.ReadWhile(this._input, t => t != curChar && ((t != '\r' && t != '\n') || this.AllowMultiLineString));
                    // A trailing backslash is dropped and the next character is taken as it is.
                    // For example, 'a\'b' gives Value a'b.
                    if(Val.Length > 0 && Val[Val.Length - 1] == EscapeChar) {
                        Val = Val.Remove(Val.Length - 1) + (char)this.Read();
                    } else {
                        break;
                    }
                }
                NewTok.Value = Val;
                // Text is built from the quote and the unescaped Value, so with escapes it differs
                // from the source. For example, 'a\'b' gives Text 'a'b'.
                NewTok.Text = curChar + NewTok.Value;

                var peekChar = this._input.Peek();
                // The string is unterminated at end of input, or at a line break when multi-line
                // strings are off. With Errors set, the break is consumed and the token is still
                // returned.
                if(peekChar == -1 || ((peekChar == '\r' || peekChar == '\n') && !this.AllowMultiLineString)) {
                    var Ex = new ScannerException(NewTok, "Unterminated string literal.  " + curChar + " expected.");
                    if(this.Errors == null) {
                        throw Ex;
                    } else {
                        this.Errors.Add(Ex);
                        if(peekChar == '\r' || peekChar == '\n') this.ReadLine();
                    }
                } else {
                    NewTok.Text += (char)this.Read();
                }

                return NewTok;
            } else if(char.IsDigit(curChar)) {
                // A number is digits, an optional dot and fraction, and an optional exponent. For
                // example, "1.5e-3" is read as one token. Only a minus sign is taken after the
                // exponent letter.
                var Num = this.ReadWhile(this._input, char.IsDigit);

                if(this._input.Peek() != -1) {
                    curChar = (char)this._input.Peek();
                    if(curChar == '.') {
                        Num += (char)this.Read() + this.ReadWhile(this._input, char.IsDigit);
                    }
                }
                // At end of input Peek gives -1, and its char cast matches neither 'E' nor 'e', so
                // no exponent is read.
                curChar = (char)this._input.Peek();
                if(curChar == 'E' || curChar == 'e') {
                    Num += ((char)this.Read()).ToString();

                    curChar = (char)this._input.Peek();
                    if(curChar == '-') {
                        Num += ((char)this.Read()).ToString();
                    }

                    Num += this.ReadWhile(this._input, char.IsDigit);
                }

                NewTok.Type = TokenType.Number;
                NewTok.Value = Num;

                return NewTok;
            } else if(!char.IsLetterOrDigit(curChar)) {
                // Each symbol character becomes its own token, so "==" gives two Symbol tokens.
                var Symb = (char)this.Read();
                if(Symb == CommentLineChars[0]) {
                    curChar = (char)this._input.Peek();
                    if(curChar == CommentLineChars[1]) {
                        this.ReadLine();
                        return this.ReadToken();
                    } else if(curChar == MultiCommentChar) {
                        this.Read();
                        var multiCommentEndStr = new string(new[] { MultiCommentChar, CommentLineChars[0] });
                        this.ReadWhile(this._input, t => !t.Equals(multiCommentEndStr), multiCommentEndStr.Length);

                        // This consumes the closing '/' of the block comment.
                        this.Read();
                        return this.ReadToken();
                    }
                } 
				// A '/' that starts neither kind of comment is returned as an ordinary symbol.
				NewTok.Type = TokenType.Symbol;
				NewTok.Value = Symb.ToString();
				return NewTok;
            } else {
                var Ex = new ScannerException(NewTok, "Invalid token found");
                if(this.Errors == null) {
                    throw Ex;
                } else {
                    this.Errors.Add(Ex);
                    return null;
                }
            }

        }


        string ReadWhile(TextReader Input, Func<char, bool> Condition) {
            // The char overload is the string overload with a one-character window.
            return this.ReadWhile(Input, a => Condition(a[0]), 1);
        }
        /// <summary>
        /// Buffer holds the last BufferSize peeked characters and ends with the one not yet read.
        /// The character that fails Condition stays in the reader. The result is empty when the
        /// first character fails or the input is at its end.
        /// </summary>
        string ReadWhile(TextReader Input, Func<string, bool> Condition, int BufferSize = 1) {
            var Buffer = string.Empty;
            var Val = string.Empty;
            while(true) {
                var Ch = Input.Peek();
                if(Ch == -1) break;

                Buffer += ((char)Ch).ToString();
                if(Buffer.Length > BufferSize) {
                    Buffer = Buffer.Remove(0, 1);
                }
                if(!Condition(Buffer)) break;

                Val += (char)this.Read();
            }
            return Val;
        }
    }
}
