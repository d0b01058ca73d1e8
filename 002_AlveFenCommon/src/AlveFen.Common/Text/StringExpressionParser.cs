/*
 * Expands a template string by replacing delimited markers with looked-up values or function
 * results, with all text gathered in a stack of StringBuilders. Parse builds a parser, visits the
 * whole expression and returns the text left in the bottom builder. A "~#...#~" marker is split on
 * "::" into a function name and arguments. Each argument is expanded on its own through
 * ExtractVisit, which pushes a fresh builder, visits and pops, so markers can nest inside
 * arguments. A plain "~name~" marker is a required value lookup, and every Visit method writes to
 * the builder on top of the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using AlveFen.FFrx.Persistence.Db;
using AlveFen.FFrx.Text;
using AlveFen.Common.Persistence.Db;

namespace AlveFen.Common.Text
{
	public class StringExpressionParser : ExpressionVisitor
	{
		/// <summary>
		/// The top builder receives all output; the bottom one, pushed in the constructor, holds
		/// the final result, while ExtractVisit adds and removes temporary ones above it.
		/// </summary>
		private Stack<StringBuilder> output = new Stack<StringBuilder>();
		private TokenExpressionReader tokenExpressionReader;
		private IStringExpressionProvider expressionProvider;

		private StringExpressionParser(IStringExpressionProvider expressionProvider)
		{
			RegisterExpressionReader(new EmbraceExpressionReader("Function", "~#", "#~"));
			RegisterExpressionReader(new EmbraceExpressionReader("Value", "~", "~"));
			// Splits the inside of a function marker at "::" into the name followed by raw
			// argument text; VisitExpression casts each piece to ValueExpression.
			tokenExpressionReader = new TokenExpressionReader("Param", "::", ExpressionReader);
			this.expressionProvider = expressionProvider;
			output.Push(new StringBuilder());
		}

		public static string Parse(IStringExpressionProvider expressionProvider, string expression)
		{
			StringExpressionParser parser = new StringExpressionParser(expressionProvider);
			parser.Visit(expression);
			// ExtractVisit pops in a finally block, so after Visit only the constructor's builder
			// is left to read.
			return parser.output.Peek().ToString();
		}

		protected override void VisitText(string text)
		{
			output.Peek().Append(text);
		}

		protected virtual void VisitFunction(string[] segments)
		{
			try
			{
				if(segments.Length == 0)
				{
					throw new Exception("Function name missing");
				}
				// Names are matched case-insensitively, so "IfThen" and "ifthen" reach the same
				// case.
				switch(segments[0].ToLower())
				{
					case "sqlvalue":
						// A max of 0 means no upper limit, so arguments beyond the second pass the
						// check and are not read.
						CheckParamCount(ref segments, 2);
						VisitSqlValue(
							ExtractVisit(segments[1]),
							ExtractVisit(segments[2]));
						break;
					case "param":
						CheckParamCount(ref segments, 1, 2);
						// Always required, so an unknown name throws instead of writing a
						// fallback.
						VisitValue(
							ExtractVisit(segments[1]),
							string.Empty, true);
						break;
					case "weakparam":
						CheckParamCount(ref segments, 1, 2);
						// Not required: an unknown name writes the optional second argument, or
						// nothing.
						VisitValue(
							ExtractVisit(segments[1]),
							segments.Length > 2 ?
								ExtractVisit(segments[2]) : string.Empty, false);
						break;
					case "ifthen":
						CheckParamCount(ref segments, 3, 4);
						VisitIfThen(
							ExtractVisit(segments[1]),
							ExtractVisit(segments[2]),
							ExtractVisit(segments[3]),
							segments.Length > 4 ?
								ExtractVisit(segments[4]) : string.Empty);
						break;
					case "nullif":
						CheckParamCount(ref segments, 2);
						VisitNullIf(
							ExtractVisit(segments[1]),
							ExtractVisit(segments[2]));
						break;
					case "replace":
						CheckParamCount(ref segments, 3);
						VisitReplace(
							ExtractVisit(segments[1]),
							ExtractVisit(segments[2]),
							ExtractVisit(segments[3]));
						break;
					case "fallback":
						// Accepts 2 to 100 alternatives; each is expanded before the first
						// non-blank one is chosen.
						CheckParamCount(ref segments, 2, 100);
						VisitFallback(
							segments
							.Skip(1)
							.Select(s => ExtractVisit(s))
							.ToArray());
						break;
					case "fileext":
						CheckParamCount(ref segments, 1);
						VisitFileExt(
							ExtractVisit(segments[1]));
						break;
					case "transformcharset":
						CheckParamCount(ref segments, 3, 4);
						VisitTransformCharset(
							ExtractVisit(segments[1]),
							ExtractVisit(segments[2]),
							ExtractVisit(segments[3]),
							segments.Length > 4 ?
								ExtractVisit(segments[4]) : null);
						break;
					case "decodehtml":
						CheckParamCount(ref segments, 1, 2);
						VisitDecodeHtml(
							ExtractVisit(segments[1]),
							segments.Length > 2 ?
								ExtractVisit(segments[2]) : null);
						break;
					case "encodehtml":
						CheckParamCount(ref segments, 1, 2);
						VisitEncodeHtml(
							ExtractVisit(segments[1]),
							segments.Length > 2 ?
								ExtractVisit(segments[2]) : null);
						break;
					default:
						throw new Exception(string.Format("Invalid function {0}.", segments[0]));
				}
			}
			catch(Exception e)
			{
				// Writes "!!message::seg1::seg2!!" with the raw segments into the current builder,
				// then rethrows, so each enclosing function marker appends its own block before
				// the exception leaves Parse.
				output.Peek().Append("!!");
				output.Peek().Append(e.Message);
				if(segments != null)
				{
					foreach(string segment in segments)
					{
						output.Peek().Append("::");
						output.Peek().Append(segment);
					}
				}
				output.Peek().Append("!!");
				throw;
			}
		}

		protected override void VisitExpression(IExpression expression)
		{
			// Every registered reader is assumed to yield an IValueExpression; a name other than
			// Function or Value writes nothing.
			IValueExpression valueExpression = (IValueExpression)expression;
			switch(valueExpression.Name)
			{
				case "Function":
					VisitFunction(
						tokenExpressionReader.ReadAll(valueExpression.Value)
						.Select(e => ((ValueExpression)e).Value).ToArray());
					break;
				case "Value":
					VisitValue(valueExpression.Value, string.Empty, true);
					break;
			}
		}

		private string ExtractVisit(string segment)
		{
			// The argument is expanded into a temporary builder, so its text is returned instead
			// of landing in the caller's output.
			output.Push(new StringBuilder());
			try
			{
				Visit(segment);
				return output.Peek().ToString();
			}
			finally
			{
				output.Pop();
			}
		}

		/// <summary>
		/// paramCount excludes the function name, so ["ifthen","a","b"] gives 2, below the minimum
		/// of 3, and throws; the message states only minCount.
		/// </summary>
		private void CheckParamCount(ref string[] segments, int minCount, int maxCount = 0)
		{
			int paramCount = segments.Length - 1;
			if(paramCount < minCount || maxCount != 0 && paramCount > maxCount)
			{
				throw new Exception(string.Format(
					"Invalid parameter count {0}. {1} expected.", paramCount, minCount));
			}
		}

		private void VisitSqlValue(string dbConnectionName, string sql)
		{
			System.Data.IDbConnection dbConnection;
			SqlProvider sqlProvider;

			if(!expressionProvider.TryGetDbConnection(dbConnectionName, out dbConnection, out sqlProvider))
			{
				throw new ArgumentException(string.Format(
					"DbConnection with name '{0}' not found.",
					dbConnectionName));
			}
			SqlProxyCommand sqlCommand = new SqlProxyCommand(dbConnection, sql, sqlProvider, null);
			// The scalar goes through Append(object), so a null result appends nothing.
			output.Peek().Append(sqlCommand.ExecuteScalar());
		}

		private void VisitIfThen(string param1, string param2, string paramIf, string paramElse)
		{
			// The comparison is of trimmed, case-sensitive text, but the chosen branch is appended
			// untrimmed.
			if(param1.Trim() == param2.Trim())
			{
				output.Peek().Append(paramIf);
			}
			else
			{
				output.Peek().Append(paramElse);
			}
		}

		private void VisitNullIf(string param, string paramIf)
		{
			// Example: param " 0 " with paramIf "0" writes nothing; otherwise param is written
			// untrimmed.
			if(param.Trim() != paramIf.Trim())
			{
				output.Peek().Append(param);
			}
		}

		private void VisitReplace(string param, string oldValue, string newValue)
		{
			output.Peek().Append(param.Replace(oldValue, newValue));
		}

		private void VisitFallback(string[] paramList)
		{
			foreach(string param in paramList)
			{
				// The first alternative that is not blank is written as is; if all are blank,
				// nothing is written.
				if(!string.IsNullOrEmpty(param.Trim()))
				{
					output.Peek().Append(param);
					break;
				}
			}
		}

		private void VisitFileExt(string param)
		{
			// "archive.tar.gz" writes "gz", "README" writes nothing, and "name." writes an empty
			// string.
			string[] separatorParts = param.Split('.');
			if(separatorParts.Length > 1)
			{
				output.Peek().Append(separatorParts[separatorParts.Length - 1]);
			}
		}

		private Encoding ParseEncoding(string codePageText)
		{
			// Known names are checked first; any other text must be an integer code page passed to
			// Encoding.GetEncoding.
			switch(codePageText.ToLower())
			{
				case "ascii": return Encoding.ASCII;
				case "utf7": return Encoding.UTF7;
				case "utf8": return Encoding.UTF8;
				case "utf32": return Encoding.UTF32;
				case "unicode": return Encoding.Unicode;
			}
			int codePage;
			if(!int.TryParse(codePageText, out codePage))
			{
				throw new ArgumentException(string.Format("CodePage '{0}' is invalid.", codePageText));
			}
			return Encoding.GetEncoding(codePage);
		}

		private void VisitTransformCharset(string param, string sourceCodePage, string targetCodePage, string baseChars)
		{
			Encoding encodingSource = ParseEncoding(sourceCodePage);
			Encoding encodingTarget = ParseEncoding(targetCodePage);

			if(baseChars == null)
			{
				// Reinterprets the text: its bytes in the source encoding are decoded with the
				// target encoding.
				byte[] bytes = encodingSource.GetBytes(param);
				output.Peek().Append(encodingTarget.GetString(bytes));
			}
			else
			{
				// Only the listed characters are converted: each one's target bytes, read in the
				// source encoding, give its garbled form, which is replaced by the character
				// itself.
				foreach(char c in baseChars)
				{
					byte[] bytes = encodingTarget.GetBytes(c.ToString());
					string source = encodingSource.GetString(bytes);
					param = param.Replace(source, c.ToString());
				}
				output.Peek().Append(param);
			}
		}

		private void VisitDecodeHtml(string param, string baseChars)
		{
			if(baseChars == null)
			{
				output.Peek().Append(WebUtility.HtmlDecode(param));
			}
			else
			{
				foreach(char c in baseChars)
				{
					// Characters that HtmlEncode leaves unchanged make this replacement a no-op.
					string source = WebUtility.HtmlEncode(c.ToString());
					param = param.Replace(source, c.ToString());
				}
				output.Peek().Append(param);
			}
		}

		private void VisitEncodeHtml(string param, string baseChars)
		{
			if(baseChars == null)
			{
				output.Peek().Append(WebUtility.HtmlEncode(param));
			}
			else
			{
				// Order matters: with baseChars "<&", "<" becomes "&lt;" and then its "&" becomes
				// "&amp;", giving "&amp;lt;".
				foreach(char c in baseChars)
				{
					string target = WebUtility.HtmlEncode(c.ToString());
					param = param.Replace(c.ToString(), target);
				}
				output.Peek().Append(param);
			}
		}

		private void VisitValue(string name, string fallback, bool required)
		{
			object value;
			// The name is trimmed for the lookup, but the error message shows it untrimmed; a
			// found value is written through Append(object).
			if(expressionProvider.TryGetValue(name.Trim(), out value))
			{
				output.Peek().Append(value);
			}
			else if(required)
			{
				throw new Exception(string.Format("Value with name '{0}' not found.", name));
			}
			else
			{
				output.Peek().Append(fallback);
			}
		}

	}
}
