/*
 * Scales an image into a new Bitmap with high-quality bicubic interpolation, by default fitting it
 * inside the target size with its aspect ratio kept.
 */
using System.Drawing;

namespace Dorririo.VelreNor.FrameWork
{
    public static class clsImageExtensions
    {
        public static Image Resize(this Image image, Size size, bool preserveAspectRatio = true)
        {
            int newWidth;
            int newHeight;
            if (preserveAspectRatio)
            {
                int originalWidth = image.Width;
                int originalHeight = image.Height;
                float percentWidth = (float)size.Width / (float)originalWidth;
                float percentHeight = (float)size.Height / (float)originalHeight;
                // The smaller ratio wins so both sides fit: 400x200 into 100x100 gives ratios 0.25
                // and 0.5, hence 100x50.
                float percent = percentHeight < percentWidth ? percentHeight : percentWidth;
                newWidth = (int)(originalWidth * percent);
                newHeight = (int)(originalHeight * percent);
            }
            else
            {
                newWidth = size.Width;
                newHeight = size.Height;
            }
            Image newImage = new Bitmap(newWidth, newHeight);
            using (Graphics graphicsHandle = Graphics.FromImage(newImage))
            {
                graphicsHandle.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                graphicsHandle.DrawImage(image, 0, 0, newWidth, newHeight);
            }
            // The returned Bitmap is a new image that the caller owns; the source image is only
            // read.
            return newImage;
        }
    }
}
