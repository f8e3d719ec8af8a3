using System.Text;

namespace MailClient.Utils
{
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// Appends the three in order; a null value appends nothing.
		/// </summary>
		public static StringBuilder Append(this StringBuilder sb, string value1, string value2, string value3)
		{
			return sb.Append(value1).Append(value2).Append(value3);
		}
	}
}
