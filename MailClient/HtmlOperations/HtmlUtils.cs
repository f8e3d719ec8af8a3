using System;
using System.Text;
using System.Text.RegularExpressions;

namespace MailClient.HtmlOperations
{
	public static class HtmlUtils
	{
		private static readonly Regex tokens = new Regex(@"<!--.*?-->|<[^>]*>|[^<]+", RegexOptions.Singleline);
		private static readonly string[] voidElements = { "area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr" };

		/// <summary>
		/// Puts each tag and each text run on its own line, indented by a tab for each open element,
		/// for the edit dialog. Text is kept as is; only the white space between tags and around
		/// text is replaced by the line breaks and indents.
		/// </summary>
		public static string FormatHtml(string html)
		{
			StringBuilder sb = new StringBuilder(html.Length * 2);
			int depth = 0;
			foreach (Match m in tokens.Matches(html))
			{
				string token = m.Value;
				bool tag = token.StartsWith("<");
				bool closing = token.StartsWith("</");
				if (!tag)
					token = token.Trim();
				if (token.Length == 0)
					continue;
				if (closing && depth > 0)
					depth--;
				sb.Append('\t', depth).Append(token).Append("\r\n");
				if (tag && !closing && !token.StartsWith("<!") && !token.EndsWith("/>") && Array.IndexOf(voidElements, Regex.Match(token, @"^<([\w-]+)").Groups[1].Value.ToLowerInvariant()) < 0)
					depth++;
			}
			return sb.ToString();
		}
	}
}
