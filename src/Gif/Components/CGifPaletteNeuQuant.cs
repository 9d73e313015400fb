/*
 * Wraps a NeuQuant quantizer behind the palette compiler contract and reports support for a global
 * palette. Each SetNewImage builds a new quantizer from the given RGB bytes and sample factor, and
 * CreatePalette and MapColor pass through to it. Before any image is set, both fall back to fixed
 * results: an empty table and index 0.
 */
namespace Gif.Components {
    /// <summary>
    /// NeuQuant Neural-Net Quantization Algorithm. See "Kohonen neural networks for optimal colour quantization" in "Network: Computation in Neural Systems" Vol. 5 (1994) pp 351-367.
    /// Encapsulate him in a GIF palette compiler.
    /// </summary>
    public class CGifPaletteNeuQuant: CGifPaletteCompiler {
        /// <summary>
        /// Quantizer for the most recent image; it stays null until SetNewImage runs, which is what
        /// the guards below test.
        /// </summary>
        private NeuQuant m_nq;

        /// <summary>
        /// Constructor.
        /// </summary>
        public CGifPaletteNeuQuant() {
            m_nq = null;
        }

        /// <summary>
        /// Override to support GIF global palette.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool SupportGlobalPalette() {
            return true;
        }

        /// <summary>
        /// Override to accept the next image to build GIF palette.
        /// </summary>
        /// <param name="imagePixelRGB">The 24 bits per pixel RGB image source data.</param>
        /// <param name="nSample">A sample of the total pixels that to use to compile the palette. The larger, the resulting palette is better, but taking longer to compile.</param>
        public override void SetNewImage(byte[] imagePixelRGB, int nSample) {
            // Each call drops the previous quantizer, so the palette reflects only the last image
            // given; the length passed is the array's byte count, not a pixel count.
            m_nq = new NeuQuant(imagePixelRGB, imagePixelRGB.Length, nSample);
        }

        /// <summary>
        /// Override to create the palette with 256 entries.
        /// </summary>
        public override byte[] CreatePalette() {
            // With no image there is nothing to quantize, so an empty table is returned instead of
            // null.
            if(m_nq == null)
                return new byte[0];

            return m_nq.Process();
        }

        /// <summary>
        /// Override to map the RGB color.
        /// </summary>
        /// <param name="r">The image RGB red value.</param>
        /// <param name="g">The image RGB green value.</param>
        /// <param name="b">The image RGB blue value.</param>
        /// <returns>The index of the appropriate palette entry.</returns>
        public override byte MapColor(byte r, byte g, byte b) {
            if(m_nq == null)
                return 0;

            // The cast keeps only the low 8 bits of the quantizer's index.
            return (byte)m_nq.Map(r, g, b);
        }
    }
}
