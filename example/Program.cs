// Plays a GIF codec's part: reads an image into 24 bits per pixel RGB bytes, compiles a palette
// with the named CGifPaletteCompiler and writes every pixel back as its palette colour.
// Usage: mono Quantize.exe INPUT OUTPUT.png CGifPaletteAnimPixels|CGifPaletteNeuQuant
using System;
using System.Drawing;
using System.Drawing.Imaging;
using AnimPixel;
using Gif.Components;

static class Program {
    static void Main(string[] args) {
        var compiler = (CGifPaletteCompiler)Activator.CreateInstance(
            typeof(CGifPaletteCompiler).Assembly.GetType("Gif.Components." + args[2], true));
        using (var source = Image.FromFile(args[0]))
        using (var bitmap = new Bitmap(source)) {
            int width = bitmap.Width, height = bitmap.Height;
            var pixels = new BitmapUnsafe(bitmap);
            var rgb = new byte[width * height * 3];
            pixels.Access();
            for (int y = 0, i = 0; y < height; y++, pixels.NextRow())
                for (int x = 0; x < width; x++, i += 3, pixels.NextCol()) {
                    rgb[i] = pixels.R;
                    rgb[i + 1] = pixels.G;
                    rgb[i + 2] = pixels.B;
                }

            compiler.SetNewImage(rgb, width * height);
            byte[] palette = compiler.CreatePalette();
            Console.WriteLine("Palette: {0} entries, global: {1}", palette.Length / 3, compiler.SupportGlobalPalette());

            pixels.Seek(0, 0);
            for (int y = 0, i = 0; y < height; y++, pixels.NextRow())
                for (int x = 0; x < width; x++, i += 3, pixels.NextCol()) {
                    int k = compiler.MapColor(rgb[i], rgb[i + 1], rgb[i + 2]) * 3;
                    pixels.R = palette[k];
                    pixels.G = palette[k + 1];
                    pixels.B = palette[k + 2];
                }
            pixels.Release();
            bitmap.Save(args[1], ImageFormat.Png);
        }
    }
}
