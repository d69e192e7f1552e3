/*
 * Loads icons and bitmaps embedded in the assembly's Icons resource set. When a resource cannot be
 * produced, it falls back to a drawn red disc. The shared instance in Ressourcen.Bilder owns one
 * ResourceManager. Each lookup turns on case-insensitive matching, fetches the named object,
 * rescales it as an Icon to the requested size and, for Bild, converts it to a bitmap. Every
 * exception is caught and answered with ErsatzIcon or ErsatzBild, so these getters never throw to
 * the caller.
 */
using System.Drawing;
using System.Resources;

namespace Dorririo.VelreNor.FrameWork
{
    public static class Ressourcen
    {
        public static clBilder Bilder = new clBilder();
        public class clBilder
        {
            /// <summary>
            /// The base name is the class's namespace plus ".Resources.Icons", resolved in the
            /// assembly that declares clBilder, so renaming the namespace or the resource moves
            /// this lookup.
            /// </summary>
            private readonly ResourceManager _Resourcen = new ResourceManager(typeof(clBilder).Namespace + ".Resources.Icons", typeof(clBilder).Assembly);

            /// <summary>
            /// Eingebettete Icons aus VelreNor.Framework.Ressourcen.Icons holen
            /// </summary>
            public Icon Icon(string pIcon, int Width = 16, int Height = 16)
            {
                try
                {
                    _Resourcen.IgnoreCase = true;
                    // Any exception from the lookup, the cast or the resize lands in the catch,
                    // and the placeholder then has its default 16×16 size rather than
                    // Width×Height.
                    return new Icon((Icon)_Resourcen.GetObject(pIcon, null), new Size(Width, Height));
                }
                catch (System.Exception) { return ErsatzIcon(); }
            }
            /// <summary>
            /// Looks up the enum member's name, so ENUM_Bilder names must match resource names,
            /// ignoring case.
            /// </summary>
            public Icon Icon(ENUM_Bilder pIcon, int Width = 16, int Height = 16)
            {
                try
                {
                    _Resourcen.IgnoreCase = true;
                    return new Icon((Icon)_Resourcen.GetObject(pIcon.ToString(), null), new Size(Width, Height));
                }
                catch (System.Exception) { return ErsatzIcon(); }
            }

            /// <summary>
            /// Eingebettete Bilder aus VelreNor.Framework.Ressourcen.Icons holen
            /// </summary>
            public Image Bild(ENUM_Bilder pIcon, int Width = 16, int Height = 16)
            {
                try
                {
                    _Resourcen.IgnoreCase = true;
                    return new Icon((Icon)_Resourcen.GetObject(pIcon.ToString(), null), new Size(Width, Height)).ToBitmap();
                }
                catch (System.Exception) { return ErsatzBild(); }
            }

            /// <summary>
            /// Liefert einen Ersatz für Bilder die nicht geladen werden können.
            /// </summary>
            public Image ErsatzBild(int Width = 16, int Height = 16)
            {
                Bitmap bitmap = new Bitmap(Width, Height);
                Graphics g = Graphics.FromImage(bitmap);
                // A full 0 to 360 degree sweep fills the ellipse inscribed in the Width×Height
                // box, leaving the corners transparent.
                g.FillPie(Brushes.Red, 0, 0, Width, Height, 0, 360);
                return bitmap;
            }
            /// <summary>
            /// Liefert einen Ersatz für Icons die nicht geladen werden können.
            /// </summary>
            public Icon ErsatzIcon(int Width = 16, int Height = 16)
            {
                Bitmap bitmap = new Bitmap(Width, Height);
                Graphics g = Graphics.FromImage(bitmap);
                g.FillPie(Brushes.Red, 0, 0, Width, Height, 0, 360);
                return System.Drawing.Icon.FromHandle(bitmap.GetHicon());
            }
        }
    }
}
