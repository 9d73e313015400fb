namespace Gif.Components {
    /// <summary>
    /// Abstract class as a base for GIF palette compiler.
    /// </summary>
    public abstract class CGifPaletteCompiler {

        /// <summary>
        /// Must override to support/not support the global GIF palette.
        /// </summary>
        /// <returns>true to create the global palette, false to use local palette.</returns>
        public abstract bool SupportGlobalPalette();

        /// <summary>
        /// Must override to accept the source or next image.
        /// </summary>
        /// <param name="imagePixelRGB">The 32 bits per pixel image that is converted to 24 bits per pixel RGB by GIF codec.</param>
        /// <param name="nSample">A sample of the total pixels that to use to compile the palette. The larger, the resulting palette is better, but taking longer to compile.</param>
        public abstract void SetNewImage(byte[] imagePixelRGB, int nSample);

        /// <summary>
        /// Must override to construct the GIF palette.
        /// </summary>
        /// <returns>A GIF palette in 24 bits per pixel RGB format.</returns>
        public abstract byte[] CreatePalette();

        /// <summary>
        /// Must override to map the RGB color from 24 bits per pixel RGB image to 8 bits per pixel of GIF palette.
        /// </summary>
        /// <param name="r">The source image red value.</param>
        /// <param name="g">The source image green value.</param>
        /// <param name="b">The source image blue value.</param>
        /// <returns>The index of the palette entry associated with RGB value.</returns>
        public abstract byte MapColor(byte r, byte g, byte b);

    }
}
