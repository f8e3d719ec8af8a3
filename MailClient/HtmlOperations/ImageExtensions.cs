using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;

namespace MailClient.HtmlOperations
{
	public static class ImageExtensions
	{
		/// <summary>
		/// Appends a data: URI holding the image file's own bytes with its format's MIME type.
		/// </summary>
		public static void GetBase64EncodedImageSource(StringBuilder sb, Image img, string path, long fileSize)
		{
			string mimeType = ImageCodecInfo.GetImageDecoders().First(c => c.FormatID == img.RawFormat.Guid).MimeType;
			sb.EnsureCapacity(sb.Length + (int)(fileSize * 4 / 3) + 64);
			sb.Append("data:").Append(mimeType).Append(";base64,").Append(Convert.ToBase64String(File.ReadAllBytes(path)));
		}

		/// <summary>
		/// Appends a data: URI holding the SVG stream.
		/// </summary>
		public static void GetBase64EncodedSvgSource(StringBuilder sb, Stream stream)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				sb.Append("data:image/svg+xml;base64,").Append(Convert.ToBase64String(ms.GetBuffer(), 0, (int)ms.Length));
			}
		}

		/// <summary>
		/// Saves the image as PNG in the temp folder and returns the file's path.
		/// </summary>
		public static string SaveToTemporaryFile(this Image img)
		{
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
			img.Save(path, ImageFormat.Png);
			return path;
		}
	}
}
