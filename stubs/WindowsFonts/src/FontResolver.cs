// Stand-in for the fonts of a Windows installation (Arial, Courier New, ...) that PDFsharp looks up when it
// draws form fields: it serves the DejaVu fonts of this machine instead (monospaced ones for Courier).
using System.IO;
using PdfSharp.Fonts;

namespace WindowsFonts
{
    public class FontResolver : IFontResolver
    {
        private const string Ordner = "/usr/share/fonts/truetype/dejavu";

        /// <summary>Registers the resolver for every font the platform doesn't have.</summary>
        public static void Registrieren()
        {
            if (GlobalFontSettings.FallbackFontResolver == null)
                GlobalFontSettings.FallbackFontResolver = new FontResolver();
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool bold, bool italic)
        {
            string name = familyName.ToLowerInvariant().Contains("courier") ? "DejaVuSansMono" : "DejaVuSans";
            if (bold && italic) name += "-BoldOblique";
            else if (bold) name += "-Bold";
            else if (italic) name += "-Oblique";
            return new FontResolverInfo(name);
        }

        public byte[] GetFont(string faceName)
        {
            return File.ReadAllBytes(Path.Combine(Ordner, faceName + ".ttf"));
        }
    }
}
