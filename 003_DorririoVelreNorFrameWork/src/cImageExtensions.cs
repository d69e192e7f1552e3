/*
 * Extension methods on System.Drawing images for loading from a file, rotating, converting to grey
 * and centering on a larger canvas. Laden with a path and a name combines them and delegates to
 * the single-path overload. That overload reports true only when the file exists and
 * Image.FromFile succeeds. Drehen, In_Graustufen_umwandeln and Hintergrund_erweitern each draw
 * through a Graphics object into a new Bitmap and return it, leaving the source image unchanged.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;


namespace Dorririo.VelreNor.FrameWork
{
    public static class cImageExtensions
    {
        /// <summary>
        /// Lädt ein Bild aus einer Datei.
        /// </summary>
        /// <param name="referenceImage">image.Laden("Datei.bmp")</param>
        /// <param name="pDatei">Relativer Pfad mit Dateiname</param>
        /// <returns>Erfolgsmeldung</returns>
        public static bool Laden(this Image referenceImage, string pDatei)
        {
            if (File.Exists(pDatei))
            {
                try
                {
                    referenceImage = Image.FromFile(pDatei);
                    return true;
                }
                catch (Exception)
                {
                    Ressourcen.Bilder.ErsatzBild();
                    return false;
                }
            }
            else
            {
                Ressourcen.Bilder.ErsatzBild();
                return false;
            }
        }

        /// <summary>
        /// Lädt ein Bild aus dem angegebenen Pfad
        /// </summary>
        /// <param name="referenceImage">image.Laden(cProjekt.Pfad, "Datei.gif")</param>
        /// <param name="pBildName">Relativer Pfad mit Dateiname</param>
        public static bool Laden(this Image referenceImage, string pPfad, string pBildName)
        {
            // Path.Combine joins the parts, e.g. ("Bilder", "Logo.gif") gives "Bilder\Logo.gif" on
            // Windows; a rooted pBildName makes Combine drop pPfad.
            return referenceImage.Laden(Path.Combine(pPfad, pBildName));
        }

        /// <summary>
        ///  Bild drehen um den angegebenen Winkel.
        /// </summary>
        public static Image Drehen(this Image referenceImage, float pAngel = 180)
        {
            Bitmap bmp = new Bitmap(referenceImage.Width, referenceImage.Height);

            Graphics gfx = Graphics.FromImage(bmp);
            Matrix mtrx = new Matrix();

            // Rotation pivots on the canvas centre, using integer halves, e.g. a 15×9 image turns
            // about (7,4). The output keeps the input's size, so rotated corners that leave that
            // box are cut off.
            mtrx.RotateAt(pAngel, new Point(Convert.ToInt32(bmp.Width / 2), Convert.ToInt32(bmp.Height / 2)));
            gfx.Transform = mtrx;

            gfx.DrawImage(referenceImage, 0, 0, referenceImage.Width, referenceImage.Height);
            gfx.Dispose();
            mtrx.Dispose();
            mtrx = null;
            return bmp;
        }

        /// <summary>
        /// Umwandeln des Image in ein Graustufen-Image
        /// </summary>
        public static Bitmap In_Graustufen_umwandeln(this Image referenceImage)
        {
            Bitmap bmp = new Bitmap(referenceImage);
            Graphics g = Graphics.FromImage(bmp);

            // Rows are the input red, green and blue channels, and each feeds the same weight into
            // all three outputs. Every pixel therefore becomes grey at 0.299R+0.587G+0.114B, e.g.
            // pure red (255,0,0) becomes about (76,76,76), while alpha passes through unchanged.
            ColorMatrix greyMatrix = new ColorMatrix(new[]
            {
                    new[]{0.299f, 0.299f, 0.299f, 0f, 0f },
                    new[]{0.587f, 0.587f, 0.587f, 0f, 0f },
                    new[]{0.114f, 0.114f, 0.114f, 0f, 0f },
                    new[]{0f, 0f, 0f, 1f, 0f },
                    new[]{0f, 0f, 0f, 0f, 1f },
                });

            ImageAttributes atributes = new ImageAttributes();
            atributes.SetColorMatrix(greyMatrix);
            // Draws the copy onto itself through the matrix, so the copied pixels are overwritten
            // in place with their grey values.
            g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height, GraphicsUnit.Pixel, atributes);
            g.Dispose();
            return bmp;

        }

        /// <summary>
        /// Erweitert den Hintergrund eines kleinen Bildes auf das angegebene Margin.
        /// Das kleine Bild wird im angegebenen Margin zentriert.
        /// </summary>
        public static Bitmap Hintergrund_erweitern(this Image image, int Width, int Height)
        {
            int img_Width = image.Width;
            int img_Height = image.Height;
            Bitmap newImage = new Bitmap(Width, Height);
            using (Graphics gr = Graphics.FromImage(newImage))
            {
                gr.Clear(Color.Transparent);
                // The offsets centre the image, e.g. a 16×16 image on a 32×32 canvas starts at
                // (8,8). Source and destination rectangles share the Width×Height size, so drawing
                // is 1:1 without scaling. An image larger than the canvas gets negative offsets
                // and is cropped around its centre.
                gr.DrawImage(image, new Rectangle((Width - img_Width) / 2, (Height - img_Height) / 2, Width, Height),
                     new Rectangle(0, 0, Width, Height), GraphicsUnit.Pixel);
            }
            return newImage;
        }

    }


}
