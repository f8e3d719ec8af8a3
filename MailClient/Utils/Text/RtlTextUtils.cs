using System.Collections.Generic;

namespace MailClient.Utils.Text
{
	public static class RtlTextUtils
	{
		/// <summary>
		/// The runs of right-to-left characters: Hebrew, Arabic, Syriac, Thaana, NKo and the other
		/// blocks up to U+08FF, the Hebrew and Arabic presentation forms, and the right-to-left
		/// blocks of the supplementary planes. Indexes count UTF-16 chars.
		/// </summary>
		public static IEnumerable<TextRange> GetRtlRanges(string text)
		{
			int start = -1;
			int i = 0;
			while (i < text.Length)
			{
				int c = char.IsSurrogatePair(text, i) ? char.ConvertToUtf32(text, i) : text[i];
				bool rtl = c >= 0x0590 && c <= 0x08FF || c >= 0xFB1D && c <= 0xFDFF || c >= 0xFE70 && c <= 0xFEFC
					|| c >= 0x10800 && c <= 0x10FFF || c >= 0x1E800 && c <= 0x1EFFF;
				if (rtl && start < 0)
				{
					start = i;
				}
				else if (!rtl && start >= 0)
				{
					yield return new TextRange(start, i - start);
					start = -1;
				}
				i += c > 0xFFFF ? 2 : 1;
			}
			if (start >= 0)
				yield return new TextRange(start, text.Length - start);
		}
	}
}
