/*
 * Checks BitmapUnsafe on a 3x2 ARGB bitmap. After Access, NextCol and NextRow walk it row by row
 * and read back the channels SetPixel wrote. Seek moves to a given pixel, and channel writes are
 * seen by GetPixel once Release is called.
 */
using System.Drawing;
using System.Drawing.Imaging;
using AnimPixel;
using Xunit;

public class BitmapUnsafeTests {
    static Color Known(int x, int y) {
        // Every pixel gets distinct values in each channel, so a wrong step or swapped channel
        // fails; e.g. (2, 1) gives A 121, R 21, G 52, B 91.
        return Color.FromArgb(100 + 10 * x + y, 10 * x + y, 50 + x, 90 + y);
    }

    static Color Current(BitmapUnsafe pixels) {
        return Color.FromArgb(pixels.A, pixels.R, pixels.G, pixels.B);
    }

    [Fact]
    public void WalksSeeksAndWritesBackPixels() {
        using (var bitmap = new Bitmap(3, 2, PixelFormat.Format32bppArgb)) {
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < 3; x++)
                    bitmap.SetPixel(x, y, Known(x, y));

            var pixels = new BitmapUnsafe(bitmap);
            pixels.Access();
            for (int y = 0; y < 2; y++, pixels.NextRow())
                for (int x = 0; x < 3; x++, pixels.NextCol())
                    Assert.Equal(Known(x, y), Current(pixels));

            pixels.Seek(1, 1);
            Assert.Equal(Known(1, 1), Current(pixels));
            // Seek takes the column first, as the later GetPixel(2, 0) confirms.
            pixels.Seek(2, 0);
            pixels.R = 1;
            pixels.G = 2;
            pixels.B = 3;
            pixels.A = 4;
            pixels.Release();

            Assert.Equal(Color.FromArgb(4, 1, 2, 3), bitmap.GetPixel(2, 0));
            // The neighbour is unchanged, so the writes reached one pixel only.
            Assert.Equal(Known(1, 0), bitmap.GetPixel(1, 0));
        }
    }
}
