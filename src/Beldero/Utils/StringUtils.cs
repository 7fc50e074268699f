using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

using SB = System.Text.StringBuilder;

namespace Beldero.Utils
{
	/// <summary>
	/// Provides various extension methods for the standard C# string classes.
	/// </summary>
	public static class StringUtils
	{
		#region Line Splitting

		/// <summary>
		/// All permutations of newlines.
		/// </summary>
		public static string[] newline_separators = new string[] {

			"\r\n", // Carriage return, new line
			"\n\r",
			"\n", // Just new line
			"\r" // Just carriage return
        };

		/// <summary>
		/// Splits a string into its component newlines.
		/// </summary>
		/// <returns>An array containing the lines as strings.</returns>
		/// <param name="s"> The string to get the individual lines for.</param>
		public static string[] SplitLines(this string s)
		{

			// Order matters: "\r\n" and "\n\r" come before the single characters, so a pair yields
			// one break and not an extra empty line. Empty lines between breaks are kept.
			return s.Split(StringUtils.newline_separators, StringSplitOptions.None);

		}

		#endregion

		#region String Slicing

		/// <summary>
		/// Splits at the first occurrence of sep. When sep is null, empty or absent, s0 is the
		/// whole string, s1 is "" and the result is false.
		/// </summary>
		public static bool SplitBy(this string s, string sep, out string s0, out string s1)
		{
			s0 = s;
			s1 = "";
			if (string.IsNullOrEmpty(sep))
			{
				return false;
			}

			int i = s.IndexOf(sep);

			if (i < 0)
			{
				return false;
			}

			s0 = s.Substring(0, i);
			s1 = s.Substring(i + sep.Length);
			return true;
		}

		public static string Slice(this string s, int iStart)
		{
			return s.Slice(iStart, s.Length);
		}

		/// <summary>
		/// Python-style slice where negative indices count from the end and both ends are clamped.
		/// For example "hello".Slice(-3, -1) gives iStart 2, iEnd 4 and returns "ll".
		/// </summary>
		public static string Slice(this string s, int iStart, int iEnd)
		{
			if (s.Length == 0)
			{
				return "";
			}

			if (iStart < 0)
			{
				iStart += s.Length;
			}
			if (iEnd < 0)
			{
				iEnd += s.Length;
			}
			iStart = Mathf.Clamp(iStart, 0, s.Length);
			iEnd = Mathf.Clamp(iEnd, 0, s.Length);

			// An empty or reversed range yields "" rather than throwing.
			if (iStart >= iEnd)
			{
				return "";
			}

			return s.Substring(iStart, iEnd - iStart);
		}

		public static string Join(this string s, params string[] parts)
		{
			return s.Join((IEnumerable<string>)parts);
		}

		/// <summary>
		/// A separator is added only once the builder is non-empty, so empty leading parts add no
		/// separator. For example ",".Join("", "a") gives "a", not ",a".
		/// </summary>
		public static string Join(this string s, IEnumerable<string> parts)
		{
			SB sb = new SB();

			foreach (string part in parts)
			{
				if (sb.Length > 0)
				{
					sb.Append(s);
				}

				sb.Append(part);
			}

			return sb.ToString();

		}

		/// <summary>
		/// Same rule as the string overload, but each part goes through ToString, so a null element
		/// throws.
		/// </summary>
		public static string Join<T>(this string s, IEnumerable<T> parts)
		{
			SB sb = new SB();

			foreach (T part in parts)
			{
				if (sb.Length > 0)
				{
					sb.Append(s);
				}

				sb.Append(part.ToString());
			}

			return sb.ToString();
		}

		/// <summary>
		/// Feeds one UTF-16 char at a time and returns text only once it forms a whole character.
		/// The first half of a surrogate pair is held in prev_input_char and null is returned until
		/// its partner arrives.
		/// </summary>
		public static string InputCharOrPair(char input_char, ref char prev_input_char)
		{

			// Deal with surrogate pairs. Need to collect them both and convert to utf32
			if (char.IsHighSurrogate(input_char) || char.IsLowSurrogate(input_char))
			{

				if (prev_input_char != '\0')
				{
					// Either order of the two halves is accepted. If both are the same kind, this
					// returns null and the held char is dropped.
					string s = SurrogatePairToString(input_char, prev_input_char);
					prev_input_char = '\0';
					return s;
				}
				else
				{
					prev_input_char = input_char;
					return null;
				}
			}
			else
			{
				prev_input_char = '\0';
				// A '\0' input both clears any held half and produces no text.
				if (input_char == '\0')
				{
					return null;
				}
				else
				{
					return char.ToString(input_char);
				}
			}

		}

		public static string SurrogatePairToString(char a, char b)
		{
			if (char.IsHighSurrogate(a) && char.IsLowSurrogate(b))
			{
				return char.ConvertFromUtf32(char.ConvertToUtf32(a, b));
			}
			else if (char.IsHighSurrogate(b) && char.IsLowSurrogate(a))
			{
				return char.ConvertFromUtf32(char.ConvertToUtf32(b, a));
			}
			return null;
		}

		public static string StringMinusCodepoint(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return "";
			}

			// Removes the last code point, so a trailing surrogate pair is dropped whole rather
			// than leaving a lone high surrogate.
			if (s.Length > 1 && char.IsLowSurrogate(s[s.Length - 1]) && char.IsHighSurrogate(s[s.Length - 2]))
			{
				return s.Substring(0, s.Length - 2);
			}
			else
			{
				return s.Substring(0, s.Length - 1);
			}
		}

		#endregion

		#region String Value conversion

		public static bool ParseBool(string s, bool fallback = false)
		{
			bool value;
			if (bool.TryParse(s, out value))
			{
				return value;
			}
			else
			{
				return fallback;
			}
		}

		public static int ParseInt(string s, int fallback = 0)
		{
			int value;
			// NumberStyles.Number allows thousands separators and a decimal point, but a value
			// with a nonzero fraction fails and gives the fallback. The invariant culture keeps
			// parsing the same on every locale.
			if (int.TryParse(s, NumberStyles.Number, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			else
			{
				return fallback;
			}
		}

		public static float ParseFloat(string s, float fallback = 0f)
		{
			float value;
			// Invariant culture means '.' is always the decimal point, matching PrintFloat, so
			// values round-trip.
			if (float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			else
			{
				return fallback;
			}
		}

		public static string PrintBool(bool value)
		{
			return value.ToString();
		}
		public static string PrintInt(int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}
		public static string PrintFloat(float value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		#region Tokens

		/// <summary>
		/// Single-bit flags so a skip mask can combine types.
		/// </summary>
		public enum TokenType
		{
			None = 0,
			Identifier = 1 << 0,
			Number = 1 << 1,
			String = 1 << 2,
			Symbol = 1 << 3,
			Comment = 1 << 4,
			Whitespace = 1 << 5,
			Newline = 1 << 6,
			Object = 1 << 7,

			// Non Printable
			NonPrintable = Whitespace | Newline,

			// Skippable
			Skippable = NonPrintable | Comment,

			// No filtering
			All = 255
		}

		/// <summary>
		/// min and max span the whole token, while bodyMin and bodyMax exclude block delimiters.
		/// Both pairs are equal except for block tokens.
		/// </summary>
		public struct Token
		{

			public TokenType type;
			public int min;
			public int max;
			public int bodyMin;
			public int bodyMax;
			public string source;

			public string Body
			{
				get
				{
					if (this.source == null)
					{
						return null;
					}
					else
					{
						return this.source.Substring(this.bodyMin, this.bodyMax - this.bodyMin);
					}
				}
			}

			public string Data
			{
				get
				{
					if (this.source == null)
					{
						return null;
					}
					else
					{
						return this.source.Substring(this.min, this.max - this.min);
					}
				}
			}

			/// <summary>
			/// The lowercase properties return the same text as Body and Data, lowercased with the
			/// invariant culture.
			/// </summary>
			public string body
			{
				get
				{
					if (this.source == null)
					{
						return null;
					}
					else
					{
						return this.source.Substring(this.bodyMin, this.bodyMax - this.bodyMin).ToLowerInvariant();

					}
				}
			}

			public string data
			{
				get
				{
					if (this.source == null)
					{
						return null;
					}
					else
					{
						return this.source.Substring(this.min, this.max - this.min).ToLowerInvariant();

					}
				}
			}

			public override string ToString()
			{
				return this.Data;
			}

			public static explicit operator string(Token tok)
			{
				return tok.Data;
			}

		}

		public struct BlockToken
		{
			public TokenType type;
			public string start;
			public string end;
			public string escape;
			public string escape2;

			public BlockToken(string start, string end = null, string escape = null, string escape2 = null)
			{
				// With no explicit type, a start containing a quote becomes a string block and
				// anything else a comment block.
				type = (start.Contains("\"") || start.Contains("'")) ? TokenType.String : TokenType.Comment;
				this.start = start;
				this.end = end;
				this.escape = escape;
				this.escape2 = escape2;
			}

			public BlockToken(StringUtils.TokenType type, string start, string end = null, string escape = null, string escape2 = null)
			{
				this.type = type;
				this.start = start;
				this.end = end;
				this.escape = escape;
				this.escape2 = escape2;
			}
		}

		// ParseNewline parses a carriage return or new line, treating a CR LF or LF CR pair as a single newline token
		private static void ParseNewline(string text, int len, ref int pos, char c, ref Token tok)
		{
			tok.type = TokenType.Newline;
			tok.min = tok.bodyMin = pos;
			pos++;

			if (pos < len)
			{
				if (c == '\r')
				{
					// A CR LF or LF CR pair counts as one newline, but CR CR or LF LF gives two
					// tokens.
					if (text[pos] == '\n')
					{
						pos++;
					}
				}
				else if (c == '\n')
				{
					if (text[pos] == '\r')
					{
						pos++;
					}
				}
			}

			tok.max = tok.bodyMax = pos;

		}

		// Get the whitespace
		private static void ParseWhitespace(string text, int len, ref int pos, char c, ref Token tok)
		{
			tok.type = TokenType.Whitespace;
			tok.min = tok.bodyMin = pos;
			pos++;


			for (; pos < len; pos++)
			{
				c = text[pos];
				// break if newline or non whitespace
				if (c == '\r' || c == '\n' || !char.IsWhiteSpace(c))
				{
					break;
				}
			}
			tok.max = tok.bodyMax = pos;
		}

		private static void ParseIdentifier(string text, int len, ref int pos, char c, ref Token tok)
		{
			tok.type = TokenType.Identifier;
			tok.min = tok.bodyMin = pos;
			pos++;

			for (; pos < len; pos++)
			{
				c = text[pos];
				if (!(c == '_' || char.IsLetterOrDigit(c)))
				{
					break;
				}
			}
			tok.max = tok.bodyMax = pos;
		}

		private static void ParseNumber(string text, int len, ref int pos, char c, ref Token tok)
		{
			tok.type = TokenType.Number;
			tok.min = tok.bodyMin = pos;

			// Move forward atleast one to consume the number / period
			pos++;

			// Digits never change state except to move 2 to 3. So a sign is accepted only right
			// after 'e', and a '.' after the exponent ends the number. For example "1.5e-3x" stops
			// at 'x' with "1.5e-3".
			// A number that starts with a period is already past its decimal point.
			int state = c == '.' ? 1 : 0; // 0=int,1=decimal,2=exponent,3=exponent digits
			for (; pos < len; pos++)
			{
				c = text[pos];

				// The same state can come up multiple times, check in order of states for how to advance the state one digit at a time
				if (char.IsDigit(c))
				{
					if (state == 2)
					{
						state = 3;
					}
				}
				else if (state == 0)
				{
					if (c == '.')
					{
						state = 1;
					}
					else if (c == 'e' || c == 'E')
					{
						state = 2;
					}
					else
					{
						break;
					}
				}
				else if (state == 1)
				{
					if (c == 'e' || c == 'E')
					{
						state = 2;
					}
					else
					{
						break;
					}
				}
				else if (state == 2)
				{
					if (c == '-' || c == '+')
					{
						state = 3;
					}
					else
					{
						break;
					}
				}
				else
				{
					break;
				}

			}

			tok.max = tok.bodyMax = pos;

		}

		private static void ParseBlock(string text, int len, ref int pos, char c, ref Token tok, BlockToken bt)
		{
			// A block with an explicit end runs across newlines, while a
			// block without one stops at the first CR or LF. A line comment like "//" therefore
			// ends at the line.
			bool spans_newlines = !string.IsNullOrEmpty(bt.end);
			string block_end = bt.end;
			string block_escape = bt.escape;
			string block_escape2 = bt.escape2;
			// A string block with no end closes on its own start quote.
			if (bt.type == TokenType.String && string.IsNullOrEmpty(block_end))
			{
				block_end = bt.start;
			}
			int end_len = !string.IsNullOrEmpty(block_end) ? block_end.Length : 0;
			bool handle_end = end_len > 0;
			int escape_len = !string.IsNullOrEmpty(block_escape) ? block_escape.Length : 0;
			bool handle_escape = escape_len > 0;
			int escape_len2 = !string.IsNullOrEmpty(block_escape2) ? block_escape2.Length : 0;
			bool handle_escape2 = escape_len2 > 0;


			tok.type = bt.type;
			tok.min = pos;
			pos += bt.start.Length;
			tok.bodyMin = pos;

			while (pos < len)
			{

				// Handle various types of escape sequences
				if (handle_escape && string.Compare(text, pos, block_escape, 0, escape_len) == 0)
				{
					pos += escape_len;
				}
				else if (handle_escape2 && string.Compare(text, pos, block_escape2, 0, escape_len2) == 0)
				{
					pos += escape_len2;
				}
				else
				{
					// Find the end of the string
					if (handle_end && string.Compare(text, pos, block_end, 0, end_len) == 0)
					{
						tok.bodyMax = pos;
						pos += end_len;
						tok.max = pos; // Include the end of string in the token
						return;
					}
					if (!spans_newlines)
					{
						// Check for new lines. These terminate the string
						c = text[pos];
						if (c == '\r' || c == '\n')
						{
							tok.max = tok.bodyMax = pos;
							return;
						}
					}
					pos++;
				}
			}

			// An unterminated block runs to the end of the text, with the body equal to the whole
			// remainder.
			tok.max = tok.bodyMax = pos;

		}

		private static void ParseSymbol(string text, int len, ref int pos, char c, ref Token tok)
		{
			tok.type = TokenType.Symbol;
			tok.min = tok.bodyMin = pos;
			pos++;
			tok.max = tok.bodyMax = pos;
		}

		public static IEnumerable<Token> IterTokens(string text, int pos = 0, BlockToken[] block_toks = null, TokenType skip = TokenType.None)
		{
			if (string.IsNullOrEmpty(text))
			{
				yield break;
			}

			// One Token value is reused and copied on each yield, since it is a struct.
			Token tok = new Token { source = text };
			int len = text.Length;

			// A negative start yields nothing. A start at or past the end also yields nothing
			// through the loop test.
			if (pos < 0)
			{
				yield break;
			}

			while (pos < len)
			{

				char c = text[pos];

				// We use the first character to decide the type of the token and then parse accordingly

				// New lines
				if (c == '\r' || c == '\n')
				{
					ParseNewline(text, len, ref pos, c, ref tok);
				}
				// All Whitespace
				else if (char.IsWhiteSpace(c))
				{
					ParseWhitespace(text, len, ref pos, c, ref tok);
				}
				// Identifiers
				else if (c == '_' || char.IsLetter(c))
				{
					ParseIdentifier(text, len, ref pos, c, ref tok);
				}
				// Numbers
				else if (char.IsDigit(c))
				{
					ParseNumber(text, len, ref pos, c, ref tok);
				}
				// Numbers beginning with a period
				else if (c == '.' && pos + 1 < len && char.IsDigit(text[pos + 1]))
				{
					ParseNumber(text, len, ref pos, c, ref tok);
				}
				else
				{
					// Check for special block tokens defined by the user
					bool found = false;
					// Block starts are tried in array order and the first match wins, so longer
					// starts that share a prefix must be listed first.
					for (int i = 0; block_toks != null && i < block_toks.Length; i++)
					{
						BlockToken curtok = block_toks[i];
						found = string.Compare(text, pos, curtok.start, 0, curtok.start.Length) == 0;
						if (found)
						{
							ParseBlock(text, len, ref pos, c, ref tok, curtok);
							break;
						}
					}
					// If nothing else parsed, just parse the single character
					if (!found)
					{
						ParseSymbol(text, len, ref pos, c, ref tok);
					}
				}

				// Return unless this is a skippable token
				if ((tok.type & skip) == 0)
				{
					yield return tok;
				}

			}

		}

		public static Token NextToken(this IEnumerator<Token> tok_iter)
		{
			if (tok_iter.MoveNext())
			{
				return tok_iter.Current;

			}
			// Returns a default Token with type None and source null once the iterator is
			// exhausted.
			return default(Token);

		}


		#endregion

	}

}
