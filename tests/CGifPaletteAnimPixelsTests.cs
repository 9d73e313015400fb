/*
 * Tests CGifPaletteAnimPixels through the CGifPaletteCompiler interface. A frame with few colours
 * yields each colour once, in first-seen order, with no padding. A frame with over 256 colours
 * yields a full 768-byte palette led by the most used ones. Repeats that come after 1024 distinct
 * colours do not lead the palette.
 */
using System.Collections.Generic;
using System.Linq;
using Gif.Components;
using Xunit;

public class CGifPaletteAnimPixelsTests {
    static byte[] Frame(params int[] rgb) {
        return rgb.Select(c => (byte)c).ToArray();
    }

    [Fact]
    public void FewColoursGiveThemInFirstSeenOrder() {
        CGifPaletteCompiler compiler = new CGifPaletteAnimPixels();
        Assert.False(compiler.SupportGlobalPalette());

        compiler.SetNewImage(Frame(9, 8, 7, 1, 2, 3, 9, 8, 7, 4, 5, 6), 4);
        // (9, 8, 7) occurs twice but is listed once, and the palette holds just three entries.
        Assert.Equal(Frame(9, 8, 7, 1, 2, 3, 4, 5, 6), compiler.CreatePalette());
        Assert.Equal(0, compiler.MapColor(9, 8, 7));
        Assert.Equal(1, compiler.MapColor(1, 2, 3));
        Assert.Equal(2, compiler.MapColor(4, 5, 6));

        // A new image replaces the earlier colours rather than adding to them.
        compiler.SetNewImage(Frame(4, 5, 6), 1);
        Assert.Equal(Frame(4, 5, 6), compiler.CreatePalette());
    }

    [Fact]
    public void ManyColoursGiveTheMostUsedFirst() {
        // 300 colours once each, (7, 0, 0) twice, and (250, 250, 250) three times at the end.
        var rgb = new List<byte>();
        for (int k = 0; k < 300; k++)
            rgb.AddRange(Frame(k % 150, k / 150 * 128, 0));
        rgb.AddRange(Frame(7, 0, 0, 250, 250, 250, 250, 250, 250, 250, 250, 250));

        CGifPaletteCompiler compiler = new CGifPaletteAnimPixels();
        compiler.SetNewImage(rgb.ToArray(), 304);
        byte[] palette = compiler.CreatePalette();
        Assert.Equal(768, palette.Length);
        // (0, 0, 0) follows as the earliest colour seen once.
        Assert.Equal(Frame(250, 250, 250, 7, 0, 0, 0, 0, 0), palette.Take(9));

        // Colours 255 to 299, (105..149, 128, 0), are left out and map to the nearest entry.
        int i = compiler.MapColor(120, 128, 0) * 3;
        // The 254 single entries run k = 0 to 254 without 7, ending at (104, 128, 0), nearest to
        // (120, 128, 0) at distance 16.
        Assert.Equal(Frame(104, 128, 0), palette.Skip(i).Take(3));
    }

    [Fact]
    public void ColoursPastAFullBufferAreNotCounted() {
        var rgb = new List<byte>();
        for (int k = 0; k < 1024; k++)
            rgb.AddRange(Frame(k % 256, k / 256, 0));
        for (int k = 0; k < 10; k++)
            rgb.AddRange(Frame(200, 200, 200));

        CGifPaletteCompiler compiler = new CGifPaletteAnimPixels();
        compiler.SetNewImage(rgb.ToArray(), 1034);
        // The grey occurs ten times, yet (0, 0, 0), seen first, leads.
        Assert.Equal(Frame(0, 0, 0), compiler.CreatePalette().Take(3));
    }
}
