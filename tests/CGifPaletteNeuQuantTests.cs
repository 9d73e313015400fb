/*
 * Tests CGifPaletteNeuQuant. Before SetNewImage it offers a global palette, gives an empty palette
 * and maps any colour to 0. After a 20x20 frame it gives 256 entries and maps each of three flat
 * colours within 4 per channel, even one covering only 4 of the 400 pixels.
 */
using System;
using Gif.Components;
using Xunit;

public class CGifPaletteNeuQuantTests {
    [Fact]
    public void GivesNothingBeforeAnImage() {
        CGifPaletteCompiler compiler = new CGifPaletteNeuQuant();
        Assert.True(compiler.SupportGlobalPalette());
        Assert.Empty(compiler.CreatePalette());
        Assert.Equal(0, compiler.MapColor(10, 20, 30));
    }

    [Fact]
    public void LearnsFlatColoursSmallOnesToo() {
        // 20x20 blue, with an 8x8 red block and a 2x2 green one.
        byte[][] colours = { new byte[] { 20, 40, 160 }, new byte[] { 200, 30, 30 }, new byte[] { 30, 220, 60 } };
        var rgb = new byte[20 * 20 * 3];
        for (int y = 0; y < 20; y++)
            for (int x = 0; x < 20; x++)
                colours[x < 8 && y < 8 ? 1 : x >= 15 && x < 17 && y >= 15 && y < 17 ? 2 : 0].CopyTo(rgb, (y * 20 + x) * 3);

        CGifPaletteCompiler compiler = new CGifPaletteNeuQuant();
        compiler.SetNewImage(rgb, 400);
        byte[] palette = compiler.CreatePalette();
        Assert.Equal(768, palette.Length);
        foreach (byte[] c in colours) {
            int i = compiler.MapColor(c[0], c[1], c[2]) * 3;
            for (int k = 0; k < 3; k++)
                Assert.InRange(Math.Abs(palette[i + k] - c[k]), 0, 4);
        }
    }
}
