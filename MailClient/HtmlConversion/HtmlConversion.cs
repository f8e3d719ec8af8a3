using System.Text;

namespace MailClient.HtmlConversion
{
	public static class HtmlConversion
	{
		/// <summary>
		/// A URL alone (http, https, ftp, www., mailto:). It holds no escaped '/', so it can be put
		/// into a JS regex literal after escaping its '/' characters.
		/// </summary>
		public const string LinkOnlyRegularExpression = @"^(?:(?:https?|ftp)://|www\.|mailto:)[^\s<>""]+$";

		/// <summary>
		/// Plain text as HTML: entities for &amp;, &lt;, &gt; and quotes, line breaks as &lt;br&gt;.
		/// </summary>
		public static string HtmlEscape(string text)
		{
			StringBuilder sb = new StringBuilder(text.Length + 16);
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				switch (c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					case '"': sb.Append("&quot;"); break;
					case '\'': sb.Append("&#39;"); break;
					case '\r':
						if (i + 1 < text.Length && text[i + 1] == '\n')
							i++;
						sb.Append("<br>");
						break;
					case '\n': sb.Append("<br>"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// A value made safe inside a double-quoted attribute.
		/// </summary>
		public static string HtmlAttributeValueEscape(string value)
		{
			return value.Replace("&", "&amp;").Replace("\"", "&quot;").Replace("<", "&lt;").Replace(">", "&gt;");
		}
	}
}
