/*
 * Builds a separate palette for each frame and maps pixels onto it. SetNewImage compiles a table
 * from the frame's RGB bytes, CreatePalette returns that same array, and MapColor looks a pixel up
 * in it, first by exact match and then by the smallest squared RGB distance. Every table is a flat
 * array of r, g, b triplets, so the search helpers return byte offsets that callers divide by 3 to
 * get entry indexes. MakePaletteMostUsed fills a table in descending order of usage count, while
 * MakePaletteDirect copies a buffer prefix unchanged.
 */
using System;

namespace Gif.Components {
    /// <summary>
    /// 8 bits per pixel palette established from most used colors algorithm.
    /// </summary>
    public partial class CGifPaletteAnimPixels: CGifPaletteCompiler {
        /// <summary>
        /// Capacity counted in colour entries; the colour buffer holds three bytes per entry and
        /// the count buffer one int per entry.
        /// </summary>
        private const int PALBUF_COUNT = 1024 ;        // Total colors buffer.

        /// <summary>
        /// Flat r, g, b triplets, so entry k starts at byte 3*k.
        /// </summary>
        private byte [] m_paletteRGBBuf;               // Total used colors.
        /// <summary>
        /// Indexed by entry number, which is a byte offset in m_paletteRGBBuf divided by 3.
        /// </summary>
        private int [] m_paletteRGBBufCount;           // Color conting.
        /// <summary>
        /// Current frame's table; null until SetNewImage runs.
        /// </summary>
        private byte [] m_paletteRGB;                  // Palette table.

        /// <summary>
        /// Constructor.
        /// </summary>
        public CGifPaletteAnimPixels() {
            m_paletteRGBBuf = new byte [PALBUF_COUNT * 3];
            m_paletteRGBBufCount = new int[PALBUF_COUNT];

            m_paletteRGB = null;
        }

        /// <summary>
        /// Override to support GIF global palette.
        /// </summary>
        /// <returns>Will be false.</returns>
        public override bool SupportGlobalPalette() {
            return false;
        }

        /// <summary>
        /// Override to accept the next image to build GIF palette.
        /// </summary>
        /// <param name="imagePixelRGB">The 24 bits per pixel RGB image source data.</param>
        /// <param name="nSample">A sample of the total pixels that to use to compile the palette. The larger, the resulting palette is better, but taking longer to compile.</param>
        public override void SetNewImage(byte[] imagePixelRGB, int nSample) {
            // Replaces the table on every call, so each frame gets its own palette; nSample is not
            // used here.
            m_paletteRGB = CreatePaletteRGB ( imagePixelRGB ) ;
        }

        /// <summary>
        /// Override to create the palette with 256 entries.
        /// </summary>
        public override byte[] CreatePalette() {
            // Returns the stored array itself rather than a copy, and null if no image has been
            // set.
            return m_paletteRGB ;
        }

        /// <summary>
        /// Override to map the RGB color.
        /// </summary>
        /// <param name="r">The image RGB red value.</param>
        /// <param name="g">The image RGB green value.</param>
        /// <param name="b">The image RGB blue value.</param>
        /// <returns>The index of the appropriate palette entry.</returns>
        public override byte MapColor(byte r, byte g, byte b) {
            // Step 1. Search the exact color in current palette.
            int i = FindPaletteIndexExact ( r, g, b, m_paletteRGB ) ;
            // The exact search returns a byte offset, and -1 means no triplet matched.
            if ( i == -1 )
            {
                // Step 2. Cannot find the exact color.
                // Step 2.1. Now we should find the near color in current palette.
                i = FindPaletteIndexNear ( r, g, b, m_paletteRGB ) ;
                // The near search gives -1 only for an empty table, because any real distance is
                // below its starting maximum; for example, offset 9 becomes entry 3.
                if ( i >= 0 )
                    return (byte)(i/3) ;

                // Step 3. If we cannot do anything else, just return the least-color.
                return 0 ;
            }
            // Dividing the byte offset by 3 gives the entry index, so offset 765 is entry 255.
            return (byte)(i/3) ;
        }

        /// <summary>
        /// Compile the frame's own palette table from its 24 bits per pixel RGB data.
        /// </summary>
        /// <param name="imagePixelRGB">The 24 bits per pixel RGB image source data.</param>
        /// <returns>The frame's colours in first-seen order when there are 256 or fewer, else the 256 most-used.</returns>
        private byte [] CreatePaletteRGB ( byte [] imagePixelRGB )
        {
            // Every frame starts from an empty buffer: nPalUsed counts its used bytes.
            int nPalUsed = 0 ;
            for(int i=0; i+2<imagePixelRGB.Length; i += 3)
            {
                byte r = imagePixelRGB[i];
                byte g = imagePixelRGB[i+1];
                byte b = imagePixelRGB[i+2];

                int found = FindPaletteIndexExact ( r, g, b, m_paletteRGBBuf, nPalUsed ) ;
                if ( found != -1 )
                    m_paletteRGBBufCount [found/3] ++ ;
                else if ( nPalUsed < PALBUF_COUNT * 3 )
                {
                    // Colours met once the buffer is full are not counted.
                    m_paletteRGBBuf [nPalUsed] = r ;
                    m_paletteRGBBuf [nPalUsed + 1] = g ;
                    m_paletteRGBBuf [nPalUsed + 2] = b ;
                    m_paletteRGBBufCount [nPalUsed/3] = 1 ;
                    nPalUsed += 3 ;
                }
            }

            if ( nPalUsed <= 256 * 3 )
                return MakePaletteDirect ( m_paletteRGBBuf, nPalUsed ) ;

            return MakePaletteMostUsed ( m_paletteRGBBuf, m_paletteRGBBufCount, nPalUsed, 256 * 3 ) ;
        }

        /// <summary>
        /// Find the exact palette entry that equal to a RGB color value.
        /// </summary>
        /// <param name="r">The red value.</param>
        /// <param name="g">The green value.</param>
        /// <param name="b">The blue value.</param>
        /// <param name="pal">The palette table.</param>
        /// <returns>-1 for not found.</returns>
        private int FindPaletteIndexExact ( byte r, byte g, byte b, byte [] pal )
        {
            // Searches every triplet in the array.
            return FindPaletteIndexExact ( r, g, b, pal, pal.Length ) ;
        }

        /// <summary>
        /// Find the exact palette entry that equal a RGB color value.
        /// </summary>
        /// <param name="r">The RGB red color value.</param>
        /// <param name="g">The RGB green color value.</param>
        /// <param name="b">The RGB blue color value.</param>
        /// <param name="pal">The palette table.</param>
        /// <param name="nPalUsed">The total these colors.</param>
        private int FindPaletteIndexExact ( byte r, byte g, byte b, byte [] pal, int nPalUsed )
        {
            // Steps one entry per iteration; nPalUsed is a byte count and must be a multiple of 3
            // no larger than pal.Length.
            for(int i=0; i<nPalUsed; i += 3)
            {
                // The first match wins, so a duplicated colour resolves to its lowest offset.
                if(r == pal[i] && g == pal[i+1] && b == pal[i+2])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Find the nearest palette entry that the color is equal to the RGB color value.
        /// </summary>
        /// <param name="r">The RGB red value.</param>
        /// <param name="g">The RGB green value.</param>
        /// <param name="b">The RGB blue value.</param>
        /// <param name="pal">The palette table.</param>
        private int FindPaletteIndexNear ( byte r, byte g, byte b, byte [] pal )
        {
            int nFound = -1 ;
            // Starts at int.MaxValue so the first entry always becomes the candidate; the largest
            // possible distance is 3*255*255 = 195075, well inside int range.
            int diff = int.MaxValue ;

            for(int i=0; i<pal.Length; i += 3)
            {
                // The differences are ints and can be negative; squaring below removes the sign.
                int r0 = r - pal[i];
                int g0 = g - pal[i+1];
                int b0 = b - pal[i+2];

                // Calculate color distance in 3D.
                int n = (r0 * r0) + (g0 * g0) + (b0 * b0);

                // N will always greater or equal 0 because it is sum of squares.
                if ( n < diff )
                {
                    // The strict less-than keeps the earlier entry on ties: pixel (10,10,10) is
                    // 300 away from both (0,0,0) and (20,20,20), and (0,0,0) is kept.
                    nFound = i ;
                    diff = n ;
                }
            }
            return nFound ;
        }

        /// <summary>
        /// Create a palette directly from bufferred palette.
        /// </summary>
        private byte [] MakePaletteDirect ( byte [] palBuf, int nPalUsed )
        {
            // nPalUsed is a byte count, so the result holds nPalUsed/3 colours in buffer order,
            // with duplicates kept.
            byte [] pal = new byte [nPalUsed] ;
            Array.Copy ( palBuf, 0, pal, 0, nPalUsed ) ;
            return pal ;
        }

        /// <summary>
        /// Make the *final* palette table.
        /// 1/ it make sure there are no same colors in the table.
        /// 2/ the colors in palette is sorted descending from the most-used to least-used.
        /// </summary>
        /// <param name="palBuf">The current palette buffer</param>
        /// <param name="palCnt">The count for each color in palette buffer.</param>
        /// <param name="nPalUsed">The total colors in palette buffer</param>
        /// <param name="nMost">The total desired colors</param>
        /// <returns>The 256 colors that is the most-used from buffled palettes.</returns>
        private byte [] MakePaletteMostUsed ( byte [] palBuf, int [] palCnt, int nPalUsed, int nMost )
        {
            // Here, the palBuf is non-sorted table - the most-used color is not the first entry.
            byte [] pal = new byte [nMost] ;
            // nMost is also a byte count: 768 yields 256 entries.
            for(int i=0; i<nMost; i += 3)
            {
                // We should not use qsort because we will modify the palCnt.

                int found = -1 ;
                // Because the search starts at 0 and compares with strict greater-than, colours
                // with a zero count are never picked, and ties go to the earlier entry.
                int most = 0 ;
                for(int j=0; j<nPalUsed; j += 3)
                {
                    // j/3 turns the byte offset into the count index.
                    if ( palCnt [j/3] > most )
                    {
                        found = j ;
                        most = palCnt [j/3] ;
                    }
                }

                // When no positive count remains, the slot keeps its zero bytes; for example,
                // three counted colours with nMost 768 fill entries 0 to 2, and the rest are
                // black.
                if ( found != -1 )
                {
                    pal [i] = palBuf [found] ;
                    pal [i+1] = palBuf [found + 1] ;
                    pal [i+2] = palBuf [found + 2] ;
                    // Zeroing the count is how each colour is taken only once; this changes the
                    // caller's array, so palCnt no longer holds the usage counts afterwards.
                    palCnt [found/3] = 0 ;      // Prevent future searching.
                }
            }

            // The selection repeats a full maximum search for every slot, taking about
            // (nMost/3)*(nPalUsed/3) comparisons.
            return pal ;
        }
    }
}
