namespace AnimPixel
{
    using System.Drawing;
    using System.Drawing.Imaging;

    /// <summary>
    /// BitmapUnsafe
    /// </summary>
    public class BitmapUnsafe
    {
        private Bitmap m_bitmap;
        private BitmapData m_data;
        private int m_nRowMemSz;
        private int m_nColMemSz;
        unsafe private byte* m_ptrDataBase;
        unsafe private byte* m_ptrDataCur;
        private int m_dataWidth;

        /// <summary>
        /// Constructor BitmapUnsafe
        /// </summary>
        /// <param name="bitmap">Bitmap to wrap as an unsafe pointer
        /// access/release interface</param>
        unsafe public BitmapUnsafe(Bitmap bitmap)
        {
            m_bitmap = bitmap;
            m_data = null;
            m_ptrDataBase = null;
            m_ptrDataCur = null;
        }

        /// <summary>
        /// Access()
        /// Call to make the unsafe pointer and memory data args
        /// valid. Must call this before any seeks.
        /// Call Release when done - before returning to caller.
        /// </summary>
        unsafe public void Access()
        {
            m_data = m_bitmap.LockBits(
                new Rectangle(
                    0,
                    0,
                    m_bitmap.Width,
                    m_bitmap.Height),
                ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);

            this.m_nRowMemSz = m_data.Stride;
            this.m_nColMemSz = 4;
            this.m_dataWidth = m_data.Width;

            m_ptrDataBase = (byte*) m_data.Scan0;
            m_ptrDataCur = m_ptrDataBase;
        }

        /// <summary>
        /// Release()
        /// Call Release when done - before returning to caller.
        /// </summary>
        unsafe public void Release()
        {
            m_bitmap.UnlockBits(m_data);
            m_data = null;
            m_ptrDataBase = null;
            m_ptrDataCur = null;
        }

        /// <summary>
        /// Seek
        /// Changes the current pixel being accessed to the x,y coordinate
        /// provided.
        /// </summary>
        /// <param name="nX">x coordinate of pixel</param>
        /// <param name="nY">y coordinate of pixel</param>
        unsafe public void Seek(int nX, int nY)
        {
            m_ptrDataCur = m_ptrDataBase + nX * m_nColMemSz + nY * m_nRowMemSz;
        }

        /// <summary>
        /// NextCol()
        /// Seeks to the next column for the current pixel. Mimics
        /// Increment statements in a for loop.
        /// </summary>
        unsafe public void NextCol()
        {
            this.m_ptrDataCur += this.m_nColMemSz;
        }

        /// <summary>
        /// NextRow
        /// Seeks to the next row for the current pixel as if seeking to the
        /// first column of the next row.
        /// Mimics Increment statements in a for loop.
        /// </summary>
        unsafe public void NextRow()
        {
            m_ptrDataCur += m_nRowMemSz - m_dataWidth * m_nColMemSz;
        }

        /// <summary>
        /// R
        /// Get/Set the Red component of the current pixel.
        /// </summary>
        unsafe public byte R
        {
            get
            {
                return *(m_ptrDataCur + 2);
            }
            set
            {
                *(m_ptrDataCur + 2) = value;
            }
        }

        /// <summary>
        /// G
        /// Get/Set the Green component of the current pixel.
        /// </summary>
        unsafe public byte G
        {
            get
            {
                return *(m_ptrDataCur + 1);
            }
            set
            {
                *(m_ptrDataCur + 1) = value;
            }
        }

        /// <summary>
        /// B
        /// Get/Set the Blue component of the current pixel.
        /// </summary>
        unsafe public byte B
        {
            get
            {
                return *m_ptrDataCur;
            }
            set
            {
                *m_ptrDataCur = value;
            }
        }

        /// <summary>
        /// A
        /// Get/Set the Alpha component of the current pixel.
        /// </summary>
        unsafe public byte A
        {
            get
            {
                return *(m_ptrDataCur + 3);
            }
            set
            {
                *(m_ptrDataCur + 3) = value;
            }
        }
    }
}
