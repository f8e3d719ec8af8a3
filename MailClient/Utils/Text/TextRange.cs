namespace MailClient.Utils.Text
{
	/// <summary>
	/// A run of characters in a string.
	/// </summary>
	public struct TextRange
	{
		public TextRange(int start, int length)
		{
			Start = start;
			Length = length;
		}

		public int Start { get; }

		public int Length { get; }
	}
}
