/*
 * A colour-picking button: ColorButton paints its frame filled with the current colour, and each
 * press places a ColorPalette popup beside it on the top-level control and shows or hides it. The
 * palette draws a title bar with a close button and a 7 x 6 grid of AvailableBrushes colours;
 * pressing on a cell and releasing on a cell picks that index and closes the popup. The index is
 * held only by the palette, and ColorButton.Value reads and writes it there. ColorButton repaints
 * and relays the palette's ValueChanged and CloseUp events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GalleBex
{
    public class ColorButton : Control
    {
        // The color palette
        private ColorPalette m_ColorPalette = null;

        // Double buffering
        private Bitmap m_bmp = null;
        private Graphics m_graphics = null;

        // Palette frame
        private Pen m_penFrame = null;

        /// <summary>
        /// Set only from OnColorPickerCloseUp and HideColorPalette, so it mirrors the palette's
        /// visibility after either runs.
        /// </summary>
        public bool PaletteVisible = false;

        public event EventHandler ValueChanged = null;
        public event EventHandler CloseUp = null;

        /// <summary>
        /// The index outlasts each showing of the popup; an index outside the colour array is kept
        /// but paints neither fill nor selection outline.
        /// </summary>
        public int Value
        {
            get { return m_ColorPalette.Value; }
            set { m_ColorPalette.Value = value; }
        }

        public ColorButton()
        {
            // Create the Color palette
            m_ColorPalette = new ColorPalette();
            // The handlers are attached once; the palette gets a parent only on the first press,
            // since TopLevelControl is null before the button sits on a form.
            m_ColorPalette.CloseUp += new EventHandler(OnColorPickerCloseUp);
            m_ColorPalette.ValueChanged += new EventHandler(OnColorPickerValueChanged);

            // Create Frame
            m_penFrame = new Pen(SystemColors.WindowFrame);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Painting goes into the bitmap first and is then copied in one step. Together with
            // the empty OnPaintBackground, this avoids flicker. The buffer is made at the button's
            // size here: in the constructor the control is still 0 x 0.
            if (m_bmp == null || m_bmp.Size != Size)
            {
                m_bmp = new Bitmap(Width, Height);
                m_graphics = Graphics.FromImage(m_bmp);
            }
            m_graphics.Clear(BackColor);

            // Frame and current selection
            m_graphics.DrawRectangle(m_penFrame, 0, 0, Width - 1, Height - 1);

            // The fill covers everything inside the one-pixel frame: on a 20 x 20 button the frame
            // uses pixels 0 and 19, the fill 1 to 18.
            if (Value >= 0 && Value < AvailableColors.m_lColor.Length)
            {
                m_graphics.FillRectangle(AvailableBrushes.GetSolidBrush(Value), 1, 1, Width - 2, Height - 2);
            }

            e.Graphics.DrawImage(m_bmp, 0, 0);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The palette is parented to the top-level control, not to the button's parent, so it
            // can overlap other controls; later presses reuse that parent.
            if (m_ColorPalette.Parent == null)
            {
                TopLevelControl.Controls.Add(m_ColorPalette);
            }

            Point pt = new Point(Right + 1, Top);
            // The two screen points differ by the offset of the parent's client area inside the
            // top-level one; adding it converts pt, e.g. offset (10, 24) turns (101, 20) into
            // (111, 44).
            Point ptTopLevelAbs = Parent.PointToScreen(Parent.Location);
            Point ptTopLevelRel = TopLevelControl.PointToScreen(Parent.Location);
            pt.Offset(ptTopLevelAbs.X - ptTopLevelRel.X, ptTopLevelAbs.Y - ptTopLevelRel.Y);
		   
            // A palette crossing the right edge flips to the button's left, ending one pixel short
            // of it: with Left 170, Width 30, pt.X goes from 201 to 25.
            if (pt.X + m_ColorPalette.this_Width > this.TopLevelControl.ClientRectangle.Width)
            {
                pt.X -= Width + m_ColorPalette.this_Width + 2;

                if (pt.X < 0)
                {
                    pt.X = this.TopLevelControl.ClientRectangle.Width - m_ColorPalette.this_Width;
                }
            }

            // Vertically the palette is only moved up, so that its bottom meets the bottom of the
            // client area.
            if (pt.Y + m_ColorPalette.this_Height > this.TopLevelControl.ClientRectangle.Height)
            {
                pt.Y = this.TopLevelControl.ClientRectangle.Height - m_ColorPalette.this_Height;
            }

            // Each tap toggles the palette: it is shown if hidden and hidden if shown. The
            // palette's own Display raises CloseUp, which OnColorPickerCloseUp passes on.
            m_ColorPalette.Display(!m_ColorPalette.Visible, pt.X, pt.Y, BackColor, ForeColor);
        }

        /// <summary>
        /// Hides directly, so unlike the palette's own close paths it raises no CloseUp.
        /// </summary>
        public void HideColorPalette()
        {
            m_ColorPalette.Hide();
            PaletteVisible = false;
        }

        private void OnColorPickerCloseUp(object sender, EventArgs e)
        {
            // Display and Close change Visible before raising CloseUp, so this reads the new
            // state.
            PaletteVisible = m_ColorPalette.Visible;

            if (CloseUp != null)
            {
                CloseUp(this, EventArgs.Empty);
            }
        }

        private void OnColorPickerValueChanged(object sender, EventArgs e)
        {
            Invalidate();

            if (ValueChanged != null)
            {
                ValueChanged(this, e);
            }
        }

    }

    internal class ColorPalette : Control
    {
        /// <summary>
        /// Cells are 14 x 14 on a 20-pixel pitch from (4, 32): the last column ends at x 138 and
        /// the last row at y 146, inside 144 x 152.
        /// </summary>
        private struct Const
        {
            public const int ControlWidth = 144;
            public const int ControlHeight = 152;

            public const int TitreHeight = 28;
            public const string Titre = "Select color";

            public static int x_palette = 4;
            public static int y_palette = 32;
            public static int w_palette = 14;
            public static int h_palette = 14;
            public static int dx_palette = 20;
            public static int dy_palette = 20;

            public const int nbcol_palette = 7;
            public const int nblig_palette = 6;

            public const string FontName = "Arial";
            public const int FontSize = 9;
        }

        // Structural members
        private int this_Left = 0;
        private int this_Top = 0;
        public int this_Width = 0; // PAS TERRIBLE
        public int this_Height = 0; // UTILISE PAR LA CLASSE APELANTE

        // Double buffering
        private Bitmap m_bmp = null;
        private Graphics m_graphics = null;

        // Colors for hovering, titre, and caption text
        private Pen m_penHoverBox = null;
        private SolidBrush m_brushTitreBack = null;
        private SolidBrush m_brushTitreFront = null;
        private Pen m_penCroix = null;
        private Pen m_penBlack = null;
        private Font m_fontCaption = null;
        private SolidBrush m_brushCaptionText = null;

        // Background color
        private SolidBrush m_brushBack = null;
        private Pen m_penBack = null;
        private Pen m_penFrame = null;

        // Common color values
        private int m_curColor = 0;
        /// <summary>
        /// Cell carrying the hover outline, or -1 when none does.
        /// </summary>
        private int m_hoverColor = 0;

        /// <summary>
        /// True from a press on a colour cell until the next release; only then do moves track the
        /// hover outline and does a release pick a colour.
        /// </summary>
        private bool m_captureMouse = false;

        private Rectangle m_rcCloseButton;

        public event EventHandler CloseUp = null;
        public event EventHandler ValueChanged = null;

        public ColorPalette()
        {
            this_Width = Const.ControlWidth;
            this_Height = Const.ControlHeight;
            Size = new Size(this_Width, this_Height);
            Visible = false;

            // Double buffering
            m_bmp = new Bitmap(Const.ControlWidth, Const.ControlHeight);
            m_graphics = Graphics.FromImage(m_bmp);

            // Title bar, its caption, and the round close button at its right end, around the
            // cross that DrawTitre draws
            m_brushTitreBack = new SolidBrush(SystemColors.ActiveCaption);
            m_brushTitreFront = new SolidBrush(SystemColors.ActiveCaptionText);
            m_fontCaption = new Font(Const.FontName, Const.FontSize, FontStyle.Bold);
            m_brushCaptionText = new SolidBrush(SystemColors.ActiveCaptionText);
            int juste = 6;
            // With juste = 6 this is a 16 x 16 square at (122, 6), at the right end of the
            // 28-pixel title bar.
            m_rcCloseButton = new Rectangle(Const.ControlWidth - Const.TitreHeight + juste, juste,
                Const.TitreHeight - 2 * juste, Const.TitreHeight - 2 * juste);

            // Pens for the hover outline, its erasing, the frame, the cross and the selection
            m_penHoverBox = new Pen(SystemColors.Highlight);
            m_penBack = new Pen(BackColor);
            m_penFrame = new Pen(SystemColors.WindowFrame);
            m_penCroix = new Pen(SystemColors.ActiveCaption, 2);
            m_penBlack = new Pen(Color.Black);
        }

        public int Value
        {
            get { return m_curColor; }
            set { if (value != m_curColor) UpdateCurColor(value); }
        }

        /// <summary>
        /// Shows the popup at (x, y) in its parent's coordinates with the given colours, or only
        /// hides it; either way CloseUp is raised after Visible is set.
        /// </summary>
        public void Display(bool visible, int x, int y, Color backColor, Color foreColor)
        {
            if (visible == true)
            {
                // A press left over from before cannot pick a colour on a later release.
                m_captureMouse = false;

                BackColor = backColor;
                ForeColor = foreColor;

                this_Left = x;
                this_Top = y;

                Left = x;
                Top = y;

                BringToFront();
                Focus();

                // The hover starts on the current cell, so the first move erases it with the black
                // selection pen.
                m_hoverColor = m_curColor;
            }

            Visible = visible;

            if (CloseUp != null)
            {
                CloseUp(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Everything is redrawn into the bitmap, frame last, then copied; hover outlines drawn
        /// straight to the screen vanish on repaint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            m_graphics.Clear(BackColor);

            DrawTitre(m_graphics);
            DrawColors(m_graphics);
            DrawCurSelection(m_graphics);

            // Frame
            m_graphics.DrawRectangle(m_penFrame, 0, 0, Const.ControlWidth - 1, Const.ControlHeight - 1);

            e.Graphics.DrawImage(m_bmp, 0, 0);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Do nothing
        }

        private void DrawTitre(Graphics g)
        {
            // Fond du bloc titre
            g.FillRectangle(m_brushTitreBack, 0, 0, Const.ControlWidth, Const.TitreHeight);

            // text
            Size sizeText = g.MeasureString(Const.Titre, m_fontCaption).ToSize();
            int x = 10;
            // Centres the caption: a text 15 pixels high gives y = (28 - 15) / 2 = 6.
            int y = (Const.TitreHeight - sizeText.Height) / 2;
            g.DrawString(Const.Titre, m_fontCaption, m_brushCaptionText, x, y);

            // bouton fermer
            int juste = 6;
            g.FillEllipse(m_brushTitreFront, m_rcCloseButton);
            // The cross spans x 126 to 134 and y 10 to 18, 4 pixels inside the circle on each
            // side.
            int xl = Const.ControlWidth - Const.TitreHeight + juste + 4;
            int xr = Const.ControlWidth - juste - 4;
            int yt = juste + 4;
            int yb = Const.TitreHeight - juste - 4;
            g.DrawLine(m_penCroix, xl, yt, xr, yb);
            g.DrawLine(m_penCroix, xl, yb, xr, yt);

        }

        private void DrawColors(Graphics g)
        {
            // Cells are numbered row by row, index = row * 7 + column, as in GetColorIndex and
            // GetColorCellPosition.
            int index = 0;
            int ytop = Const.y_palette;

            for (int i_lig = 0; i_lig < Const.nblig_palette; i_lig++)
            {
                int xleft = Const.x_palette;
				
                for (int i_col = 0; i_col < Const.nbcol_palette; i_col++)
                {
                    g.FillRectangle(AvailableBrushes.GetSolidBrush(index), xleft, ytop, Const.w_palette, Const.h_palette);
                    index++;

                    xleft += Const.dx_palette;
                }

                ytop += Const.dy_palette;
            }

        }

        /// <summary>
        /// Maps a point to a cell index, or -1 for the title area and the gaps between cells;
        /// callers still check the result against the colour count.
        /// </summary>
        private int GetColorIndex(int x, int y)
        {
            if (x < Const.x_palette || y < Const.y_palette)
            {
                return -1;
            }

            // The column comes from x and the row from y; the returned index is row * 7 + column.
            int i_col = (x - Const.x_palette) / Const.dx_palette;
            // For (50, 60): column 46 / 20 = 2, row 28 / 20 = 1, within bounds 58 and 66, giving
            // 9; at x = 60 the gap after column 2 gives -1.
            int i_lig = (y - Const.y_palette) / Const.dy_palette;

            if (x > Const.x_palette + (i_col * Const.dx_palette) + Const.w_palette)
            {
                return -1;
            }

            if (y > Const.y_palette + (i_lig * Const.dy_palette) + Const.h_palette)
            {
                return -1;
            }

            return i_lig * Const.nbcol_palette + i_col;
        }

        /// <summary>
        /// Outlines the current cell with two black rectangles, the pixels 1 and 2 outside each
        /// side of its 14 x 14 square.
        /// </summary>
        private void DrawCurSelection(Graphics g)
        {
            if (m_curColor < 0 || m_curColor >= AvailableColors.m_lColor.Length)
            {
                return;
            }
			
            Point pt = GetColorCellPosition(m_curColor);
            m_graphics.DrawRectangle(m_penBlack, pt.X - 2, pt.Y - 2, Const.w_palette + 3, Const.h_palette + 3);
            m_graphics.DrawRectangle(m_penBlack, pt.X - 1, pt.Y - 1, Const.w_palette + 1, Const.h_palette + 1);
        }

        /// <summary>
        /// Uses the same two rectangles as DrawCurSelection, on the Graphics passed in; an index
        /// outside the colour array, such as -1, is ignored.
        /// </summary>
        private void DrawHoverSelection(Graphics g, int index, bool draw)
        {
            if (index < 0 || index >= AvailableColors.m_lColor.Length)
            {
                return;
            }
		   
            Point pt = GetColorCellPosition(index);
            // Erasing is done by redrawing the outline in the background pen instead of repainting
            // the whole control; the current colour's cell gets its black selection outline back.
            Pen penErase = (index == m_curColor) ? m_penBlack : m_penBack;
            g.DrawRectangle(draw ? m_penHoverBox : penErase, pt.X - 2, pt.Y - 2, Const.w_palette + 3, Const.h_palette + 3);
            g.DrawRectangle(draw ? m_penHoverBox : penErase, pt.X - 1, pt.Y - 1, Const.w_palette + 1, Const.h_palette + 1);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // The close button is tested first; other title-bar presses fall through to
            // GetColorIndex, which returns -1 there.
            int x = e.X;
            int y = e.Y;

            // Test click on close button
            if (m_rcCloseButton.Contains(x, y))
            {
                Close();
                return;
            }

            // Get color
            int indexColor = GetColorIndex(x, y);
            if (indexColor < 0)
            {
                return;
            }

            m_captureMouse = true;
            UpdateHoverCell(indexColor);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            int x = e.X;
            int y = e.Y;

            // Releasing over any cell picks it and closes the popup, even if it is the current
            // colour; releasing elsewhere ends the drag but leaves the popup open.
            if (m_captureMouse)
            {
                m_captureMouse = false;

                int indexColor = GetColorIndex(x, y);
                if (indexColor >= 0 && indexColor < AvailableColors.m_lColor.Length)
                {
                    UpdateCurColor(indexColor);
                    Close();
                }
            }

        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (Visible && m_captureMouse)
            {
                UpdateHoverCell(e.X, e.Y);
            }
        }

        private Point GetColorCellPosition(int index)
        {
            // Inverse of the numbering: index 9 gives column 2 and row 1, so the cell's top-left
            // is (44, 52).
            return new Point(Const.x_palette + ((index % Const.nbcol_palette) * Const.dx_palette), Const.y_palette + ((index / Const.nbcol_palette) * Const.dy_palette));
        }

        private void UpdateCurColor(int index_c)
        {
            bool colorChanged = m_curColor != index_c;
            m_curColor = index_c;
            m_hoverColor = m_curColor;

            // Invalidate then Update repaints at once, drawing the new selection outline and
            // wiping any hover outline from the screen.
            Invalidate();
            Update();

            if (ValueChanged != null)
            {
                if (colorChanged)
                {
                    ValueChanged(this, EventArgs.Empty);
                }
            }
        }

        private void UpdateHoverCell(int x, int y)
        {
            int newIndex = GetColorIndex(x, y);
            UpdateHoverCell(newIndex);
        }

        private void UpdateHoverCell(int newIndex)
        {
            // Off the grid, the old hover outline is erased and none is kept.
            if (newIndex < 0 || newIndex >= AvailableColors.m_lColor.Length)
            {
                Graphics g = CreateGraphics();
                DrawHoverSelection(g, m_hoverColor, false);
                g.Dispose();
                m_hoverColor = -1;
				
                return;
            }
			
            // Moving to another cell erases the old outline before drawing the new one; staying in
            // the same cell draws nothing.
            if (m_hoverColor != newIndex)
            {
                Graphics g = CreateGraphics();
                DrawHoverSelection(g, m_hoverColor, false);
                DrawHoverSelection(g, newIndex, true);
                g.Dispose();
                m_hoverColor = newIndex;
            }
        }

        /// <summary>
        /// Used by both the close button and a colour pick; ColorButton relays the CloseUp.
        /// </summary>
        private void Close()
        {
            Hide();

            if (CloseUp != null)
            {
                CloseUp(this, EventArgs.Empty);
            }
        }

    }

}
