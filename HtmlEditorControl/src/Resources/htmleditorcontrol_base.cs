/*
 * Exposes each localized UI string as a static property whose name is also its resource key. Every
 * getter calls Get with no argument, so the compiler fills CallerMemberName with the property's
 * own name. The shared ResourceManager then looks that key up for the current UI culture on every
 * read. Renaming a property therefore changes the key it reads, and a key found in no culture
 * yields null rather than an error.
 */
using System.Resources;
using System.Runtime.CompilerServices;

namespace HtmlEditorControl.Resources
{
	/// <summary>
	/// The editor's strings, read from htmleditorcontrol_base.resx for the current UI culture.
	/// </summary>
	internal static class htmleditorcontrol_base
	{
		/// <summary>
		/// The base name must match the embedded resource's namespace-qualified name in this type's
		/// assembly. If that resource is absent, GetString throws MissingManifestResourceException
		/// on first use.
		/// </summary>
		private static readonly ResourceManager resourceManager =
			new ResourceManager("HtmlEditorControl.Resources.htmleditorcontrol_base", typeof(htmleditorcontrol_base).Assembly);

		/// <summary>
		/// Called with no argument, name becomes the caller's name; for example, reading R.FindWhat
		/// looks up the key FindWhat. Passing a name explicitly would override this.
		/// </summary>
		private static string Get([CallerMemberName] string name = null)
		{
			return resourceManager.GetString(name);
		}

		internal static string AllOccurrencesHaveBeen => Get();
		internal static string CtrlClickToFollowLink => Get();
		internal static string EditHtml => Get();
		internal static string EnterHtml => Get();
		internal static string EnterText => Get();
		internal static string FindAndReplace => Get();
		/// <summary>
		/// FindAndReplace2 and FindAndReplace3 are distinct keys; the trailing digit is part of the
		/// name looked up.
		/// </summary>
		internal static string FindAndReplace2 => Get();
		internal static string FindAndReplace3 => Get();
		internal static string ImageError => Get();
		internal static string Images => Get();
		internal static string NoMoreOccurrencesFound => Get();
		internal static string OccurrencesReplaced => Get();
		internal static string PasteFailed => Get();
		internal static string PasteOperationFailed => Get();
		internal static string UnknownImage => Get();
		internal static string OK => Get();
		internal static string Cancel => Get();
		internal static string InsertSymbol => Get();
		internal static string Insert => Get();
		internal static string FindWhat => Get();
		internal static string ReplaceWith => Get();
		internal static string MatchCase => Get();
		internal static string FindNext => Get();
		internal static string Replace => Get();
		internal static string ReplaceAll => Get();
		internal static string Close => Get();
		internal static string TableProperties => Get();
		internal static string Caption => Get();
		internal static string CaptionAlignment => Get();
		internal static string CaptionLocation => Get();
		internal static string TableAlignment => Get();
		internal static string BorderSize => Get();
		internal static string Rows => Get();
		internal static string Columns => Get();
		internal static string CellPadding => Get();
		internal static string CellSpacing => Get();
		internal static string TableWidth => Get();
		internal static string WidthUnit => Get();
		internal static string Title => Get();
		internal static string Summary => Get();
		internal static string Left => Get();
		internal static string Right => Get();
		internal static string Center => Get();
		internal static string Default => Get();
		internal static string Top => Get();
		internal static string Bottom => Get();
		internal static string Pixels => Get();
		internal static string Percent => Get();
		internal static string InsertLink => Get();
		internal static string Text => Get();
		internal static string Link => Get();
		internal static string InsertImageFromLink => Get();
		internal static string AlternativeText => Get();
		internal static string ImageProperties => Get();
		internal static string Width => Get();
		internal static string Height => Get();
		internal static string KeepProportions => Get();
		internal static string EnlargeSmallerImages => Get();
		internal static string Font => Get();
		internal static string Name => Get();
		internal static string Size => Get();
		internal static string Bold => Get();
		internal static string Italic => Get();
		internal static string Underline => Get();
		internal static string Strikeout => Get();
		internal static string Subscript => Get();
		internal static string Superscript => Get();
	}
}
