using System.Globalization;

namespace MailClient.Utils
{
	/// <summary>
	/// Values written as JS source.
	/// </summary>
	public static class JsExtensions
	{
		public static string ToJS(this int value)
		{
			return value.ToString(CultureInfo.InvariantCulture);
		}

		public static string ToJS(this bool value)
		{
			return value ? "true" : "false";
		}
	}
}
