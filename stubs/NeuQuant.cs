/*
 * Stand-in for the outside NeuQuant quantizer that CGifPaletteNeuQuant wraps, written for this
 * library from its callers and the idea of Kohonen's self-organising map for colour quantization
 * (Network: Computation in Neural Systems 5, 1994): 256 neurons start along the grey line; each
 * sampled pixel pulls its nearest neuron towards it and, less strongly, the neurons beside it by
 * index; the learning rate and the radius shrink as training goes on. Only the members the library
 * calls are here.
 */
using System;

namespace Gif.Components {
    /// <summary>
    /// Learns a 256 colour palette from one frame's r, g, b bytes and maps colours onto it.
    /// </summary>
    public class NeuQuant {
        private const int NETSIZE = 256 ;          // Neurons, one per palette entry.
        private const int INITRADIUS = 32 ;        // Starting neighbourhood radius, in neurons.
        private const double INITALPHA = 0.5 ;     // Starting learning rate.
        private const int MINSTEPS = 100 * NETSIZE ; // Training steps at least, cycling over the sample.

        private byte [] m_pic;
        private int m_nPixels;
        private int m_nLearn;
        private double [,] m_net = new double [NETSIZE, 3];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="thepic">The frame's r, g, b bytes.</param>
        /// <param name="len">Their byte count.</param>
        /// <param name="sample">How many pixels to learn from, spread evenly over the image.</param>
        public NeuQuant(byte[] thepic, int len, int sample) {
            m_pic = thepic;
            m_nPixels = len / 3;
            m_nLearn = Math.Min(Math.Max(sample, 1), m_nPixels);
        }

        /// <summary>
        /// Trains the network, then returns the palette.
        /// </summary>
        /// <returns>256 entries of r, g, b in the input's channel order.</returns>
        public byte[] Process() {
            for(int i=0; i<NETSIZE; i++)
                for(int c=0; c<3; c++)
                    m_net[i, c] = i * 255.0 / (NETSIZE - 1);

            // The sampled pixels are visited in a scattered order by a prime stride, so that every
            // part of the image is met while the rate is still high. The radius shrinks faster than
            // the rate, so that the late steps tune single neurons to small flat areas.
            int stride = m_nLearn % 499 != 0 ? 499 : 491;
            int steps = m_nLearn == 0 ? 0 : Math.Max(m_nLearn, MINSTEPS);
            for(int t=0; t<steps; t++) {
                long p = (long)t * stride % m_nLearn * m_nPixels / m_nLearn * 3;
                double left = 1.0 - (double)t / steps;
                int radius = (int)(INITRADIUS * left * left * left);
                int w = Map(m_pic[p], m_pic[p+1], m_pic[p+2]);
                for(int j=Math.Max(0, w-radius); j<=Math.Min(NETSIZE-1, w+radius); j++) {
                    double d = (double)(j - w) / (radius + 1);
                    double alpha = INITALPHA * left * (1 - d * d);
                    for(int c=0; c<3; c++)
                        m_net[j, c] += alpha * (m_pic[p+c] - m_net[j, c]);
                }
            }

            byte [] palette = new byte [NETSIZE * 3];
            for(int i=0; i<palette.Length; i++)
                palette[i] = (byte)Math.Round(m_net[i/3, i%3]);
            return palette;
        }

        /// <summary>
        /// Maps a colour onto the network.
        /// </summary>
        /// <returns>The index of the nearest neuron, 0 to 255.</returns>
        public int Map(int r, int g, int b) {
            int nFound = 0;
            double diff = double.MaxValue;
            for(int i=0; i<NETSIZE; i++) {
                double r0 = r - m_net[i, 0];
                double g0 = g - m_net[i, 1];
                double b0 = b - m_net[i, 2];
                double n = r0 * r0 + g0 * g0 + b0 * b0;
                if(n < diff) {
                    nFound = i;
                    diff = n;
                }
            }
            return nFound;
        }
    }
}
