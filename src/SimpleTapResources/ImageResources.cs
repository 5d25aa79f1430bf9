// Placeholders for the built-in tile images: the art is not in the project, so each image is a
// 100 x 100 bitmap made in code, filled with its colour for the colour backgrounds and blank for
// the keyword images.
using System.Drawing;

namespace Evritra.SimpleTapResources
{
    // ---------------- class ImageResources - Built-in tile images (placeholders)
    public static class ImageResources
    {
        /// <summary>
        /// Every image is SIZE by SIZE, so the centre pixel (50, 50) that the tests sample lies
        /// inside it.
        /// </summary>
        private const int SIZE = 100;

        /// <summary>
        /// Each read builds a new Bitmap, so two reads never return the same object and the caller
        /// owns, and should dispose, every one it gets.
        /// </summary>
        public static Bitmap black { get { return filled(Color.Black); } }
        public static Bitmap red { get { return filled(Color.Red); } }
        public static Bitmap green { get { return filled(Color.Green); } }
        public static Bitmap blue { get { return filled(Color.Blue); } }
        public static Bitmap gray { get { return filled(Color.Gray); } }
        public static Bitmap orange { get { return filled(Color.Orange); } }
        public static Bitmap pink { get { return filled(Color.Pink); } }
        public static Bitmap teal { get { return filled(Color.Teal); } }
        public static Bitmap indigo { get { return filled(Color.Indigo); } }
        public static Bitmap yellow { get { return filled(Color.Yellow); } }

        /// <summary>
        /// Keyword images have nothing drawn on them; only their size matches the colour
        /// backgrounds.
        /// </summary>
        public static Bitmap Lock { get { return blank(); } }
        public static Bitmap Sleep { get { return blank(); } }
        public static Bitmap Brightness { get { return blank(); } }
        public static Bitmap Volume { get { return blank(); } }
        public static Bitmap MuteOn { get { return blank(); } }
        public static Bitmap MicMuteOn { get { return blank(); } }
        public static Bitmap WirelessOn { get { return blank(); } }
        public static Bitmap WirelessOff { get { return blank(); } }
        public static Bitmap ThinkLightOn { get { return blank(); } }
        public static Bitmap CameraBlockOn { get { return blank(); } }
        public static Bitmap CameraBlockOff { get { return blank(); } }
        public static Bitmap CameraSettings { get { return blank(); } }
        public static Bitmap ScreenLockOn { get { return blank(); } }
        public static Bitmap ScreenLockOff { get { return blank(); } }

        /// <summary>
        /// Both kinds of image start here, so their size comes from one place.
        /// </summary>
        private static Bitmap blank()
        {
            return new Bitmap(SIZE, SIZE);
        }

        private static Bitmap filled(Color color)
        {
            // Clear paints every pixel with the colour, and the Graphics is disposed before the
            // bitmap is handed back, so no drawing object outlives the call.
            Bitmap bitmap = blank();
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }
    }
}
