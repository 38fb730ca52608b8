using PdfSharpCore.Fonts;

namespace AppFrameWork
{
    /// <summary>
    /// Font lookup for the PDF reports. The reports name "Arial", which Linux systems do not have:
    /// it is served by its metric-compatible twin Liberation Sans (fonts-liberation); every other
    /// family is looked up among the system fonts as usual.
    /// </summary>
    public class ReportFontResolver : PdfSharpCore.Utils.FontResolver
    {
        public override FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            if (string.Equals(familyName, "Arial", System.StringComparison.OrdinalIgnoreCase))
            {
                FontResolverInfo info = base.ResolveTypeface("Liberation Sans", isBold, isItalic);
                if (info != null)
                    return info;
            }
            return base.ResolveTypeface(familyName, isBold, isItalic);
        }
    }
}
