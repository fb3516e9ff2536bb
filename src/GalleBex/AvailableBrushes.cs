/*
 * Builds one SolidBrush per AvailableColors entry on the first GetSolidBrush call, then returns
 * the cached brush for an index.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GalleBex
{
    public class AvailableBrushes
    {
        public static SolidBrush GetSolidBrush(int index)
        {
            if (new_done == 0)
            {
                for (int i_couleur = 0; i_couleur < AvailableColors.m_lColor.Length; i_couleur++)
                {
                    m_lBrush[i_couleur] = new SolidBrush(AvailableColors.m_lColor[i_couleur]);
                }
                new_done = 1;
            }

            // An index outside the colour array throws; the brush is shared, so callers must not
            // dispose it.
            return m_lBrush[index];
        }

        private static int new_done = 0;
        /// <summary>
        /// One brush per colour, as the fill loop writes them.
        /// </summary>
        private static SolidBrush[] m_lBrush = new SolidBrush[AvailableColors.m_lColor.Length];
    }
}
