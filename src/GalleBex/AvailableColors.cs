using System.Drawing;
using System.Windows.Forms;

namespace GalleBex
{
    public class AvailableColors
    {
        /// <summary>
        /// There are 42 entries, which fill the 7 x 6 grid of the colour palette exactly. The index
        /// into this array is the colour value that ColorButton and ColorPalette store, and
        /// AvailableBrushes makes one brush for each.
        /// </summary>
        public static Color[] m_lColor = new Color[]
			{
			   Color.FromArgb(0xFF8080),
			   Color.FromArgb(0xFFFF80),
			   Color.FromArgb(0x80FF80),
			   Color.FromArgb(0x00FF80),
			   Color.FromArgb(0x80FFFF),
			   Color.FromArgb(0x0080FF),
			   Color.FromArgb(0xFF00FF),
			   Color.FromArgb(0xFF0000),
			   Color.FromArgb(0xFFFF00),
			   Color.FromArgb(0x80FF00),
			   Color.FromArgb(0x00FF40),
			   Color.FromArgb(0x00FFFF),
			   Color.FromArgb(0x0080C0),
			   Color.FromArgb(0x8080C0),
			   Color.FromArgb(0x804040),
			   Color.FromArgb(0xFF8040),
			   Color.FromArgb(0x00FF00),
			   Color.FromArgb(0x008080),
			   Color.FromArgb(0x004080),
			   Color.FromArgb(0x8080FF),
			   Color.FromArgb(0x800040),
			   Color.FromArgb(0x800000),
			   Color.FromArgb(0xFF8000),
			   Color.FromArgb(0x008000),
			   Color.FromArgb(0x008040),
			   Color.FromArgb(0x0000FF),
			   Color.FromArgb(0x0000A0),
			   Color.FromArgb(0x800080),
			   Color.FromArgb(0x400000),
			   Color.FromArgb(0x804000),
			   Color.FromArgb(0x004000),
			   Color.FromArgb(0x004040),
			   Color.FromArgb(0x000080),
			   Color.FromArgb(0x000040),
			   Color.FromArgb(0x400040),
			   Color.FromArgb(0x000000),
			   Color.FromArgb(0x808000),
			   Color.FromArgb(0x808040),
			   Color.FromArgb(0x808080),
			   Color.FromArgb(0x408080),
			   Color.FromArgb(0xC0C0C0),
			   Color.FromArgb(0x400040)
			};

        /// <summary>
        /// FromArgb(0xRRGGBB) leaves the alpha at 0, which GDI+ draws as nothing: every colour is
        /// made opaque here, before any brush or pen is made from it.
        /// </summary>
        static AvailableColors()
        {
            for (int i = 0; i < m_lColor.Length; i++)
                m_lColor[i] = Color.FromArgb(255, m_lColor[i]);
        }
        }
    }
