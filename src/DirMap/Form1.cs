/*
 * Main window of a Windows CE folder-size browser that shows the current folder's subfolders and
 * files with their sizes, either as a list or as a treemap whose rectangle areas follow the sizes.
 * UpdateDisplay is the refresh path: it corrects current_indice, rebuilds the shared list al
 * through ScanDir, then fills the list view or redraws the map. DessineMap, squarify, Ratio and
 * DisplayRow lay the map out into an off-screen bitmap, flat or shaded by FillCushion, and
 * pMap_Paint copies it to the screen with a popup for the tapped entry. Toolbar clicks and the
 * Closing event move between panels on a stack, saving and restoring toolbar state.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using Microsoft.WindowsCE.Forms;
using System.Runtime.InteropServices;
using System.Resources;
using GalleBex;

namespace DirMap
{
	/// <summary>
	/// Navigation state (current folder, selection, popup geometry) lives in static fields, so it
	/// is shared by all instances of this form.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
        /// <summary>
        /// Attribute bit that ScanDir tests to leave out files stored in ROM when the ROM option is
        /// off.
        /// </summary>
        const int FILE_ATTRIBUTE_INROM = 0x00000040;

        // file attributes
        [DllImport("coredll", SetLastError = true)]
        private static extern uint GetFileAttributes( string lpFileName );

        /// <summary>
        /// Soft input panel; it is created in InitializeComponent and passed to MyPanelStack by the
        /// constructor.
        /// </summary>
        public InputPanel ip;
        private System.Windows.Forms.MainMenu mainMenu1;

        public string DirMapVersion = "DirMap 1.6";

        public System.Drawing.Font Font_825F_Regular = null;
        public System.Drawing.Font Font_9F_Regular = null;
        public System.Drawing.Font Font_1125F_Regular = null;

        public System.Drawing.Font Font_9F_Bold = null;
        public System.Drawing.Font Font_18F_Bold = null;

        System.Drawing.SolidBrush sbBlack = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
        System.Drawing.SolidBrush sbWhite = new System.Drawing.SolidBrush(System.Drawing.Color.White);
        System.Drawing.SolidBrush sbGray = new System.Drawing.SolidBrush(System.Drawing.Color.Gray);

        System.Drawing.Pen pBlack = new System.Drawing.Pen(System.Drawing.Color.Black);
        System.Drawing.Pen pGray = new System.Drawing.Pen(System.Drawing.Color.Gray);

        private System.Windows.Forms.ToolBar tb;
        private System.Windows.Forms.ImageList il;
        private System.Windows.Forms.ToolBarButton tbbOptions;
        private System.Windows.Forms.ToolBarButton tbbListView;
        private System.Windows.Forms.ToolBarButton tbbMapView;
        private System.Windows.Forms.ToolBarButton tbbGoUp;
        private System.Windows.Forms.ToolBarButton tbbFileInfo;

        private pNav panelNav;
        private pFileInfo panelFileInfo;
        private pOptions panelOptions;
        /// <summary>
        /// Each panel is pushed with an identifier: 1 for navigation, 2 for options, 3 for file
        /// info; Form1_Closing switches on these values.
        /// </summary>
        private MyPanelStack panelStack;

        /// <summary>
        /// Folder tree addressed by integer indices; current_indice is the index of the folder
        /// being shown, and index 0 is the fallback folder used by UpdateDisplay.
        /// </summary>
        static Repertoires rep;
        static int current_indice;
        /// <summary>
        /// Entries of the current folder, rebuilt by ScanDir. Its order is both the list view row
        /// order and the treemap layout order, so al_selected_item indexes the list view and al
        /// alike; -1 means nothing is selected.
        /// </summary>
        ArrayList al;
        static int al_selected_item;
        private Settings settings;

        /// <summary>
        /// bm is the drawing target when cushion shading is off; bmEx, locked through bd over
        /// Rectangle_bmEx, is the target when it is on. Which one is used always follows
        /// settings.Cushion().
        /// </summary>
        public System.Drawing.Bitmap bm = null;
        public OpenNETCF.Drawing.BitmapEx bmEx = null;
        public OpenNETCF.Drawing.BitmapData bd;
        public System.Drawing.Rectangle Rectangle_bmEx;

        private ResourceManager resources = null;

        // menu
        static bool old_menu;
        /// <summary>
        /// Popup rectangle and entry index from the previous tap, kept so the next tap can
        /// invalidate the area they covered.
        /// </summary>
        static int old_menuX, old_menuY, old_menuDeltaX, old_menuDeltaY;
        static int old_selectedItem;

        /// <summary>
        /// True while the map popup is drawn; pMap_Paint and pMap_MouseDown read it, and
        /// UpdateDisplay and navigation clear it.
        /// </summary>
        static bool menuDisplayed;

        /// <summary>
        /// Popup rectangle in pMap client coordinates, computed in pMap_MouseDown and drawn in
        /// pMap_Paint.
        /// </summary>
        static int menuX;
        static int menuY;
        static int menuDeltaX;
        static int menuDeltaY;

        static string menuString1 = null;
        static string menuString2 = null;

        /// <summary>
        /// offsetX is where the size text starts relative to the name text; SeparX is the absolute
        /// x of the gray separator line between them.
        /// </summary>
        static int offsetX;
        static int SeparX;

        /// <summary>
        /// GoIn is true when the popup belongs to a folder and carries a go-in button;
        /// GoToNewIndice is the folder index that button opens.
        /// </summary>
        static bool GoIn;
        static int GoToNewIndice;

        /// <summary>
        /// Top-left corner of the go-in image; GoInDeltaX and GoInDeltaY give its size and together
        /// form its hit area.
        /// </summary>
        static int GoInX;
        static int GoInY;

        static int GoInDeltaX;
        static int GoInDeltaY;

        /// <summary>
        /// Enabled states saved by tbbBackup and put back by tbbRestore.
        /// </summary>
        private bool tbbOptionsState;
        private bool tbbListViewState;
        private bool tbbMapViewState;
        private bool tbbFileInfoState;
        private bool tbbGoUpState;
        /// <summary>
        /// Visible states saved by tbHide and put back by tbShow.
        /// </summary>
        private bool tbbListViewDisplayed;
        private bool tbbMapViewDisplayed;
        private bool tbbGoUpDisplayed;
        private bool tbbFileInfoDisplayed;
        private bool tbbOptionsDisplayed;

        public Form1()
        {
            resources = new ResourceManager(typeof(Form1));

            Font_825F_Regular = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, FontStyle.Regular);
            Font_9F_Regular = new System.Drawing.Font("Microsoft Sans Serif", 9f, FontStyle.Regular);
            Font_1125F_Regular = new System.Drawing.Font("Microsoft Sans Serif", 11.25f, FontStyle.Regular);

            Font_9F_Bold = new System.Drawing.Font("Century Gothic", 9f, FontStyle.Bold);
            Font_18F_Bold = new System.Drawing.Font("Century Gothic", 18f, FontStyle.Bold);


            // InitializeComponent creates ip and the toolbar, so it must run before MyPanelStack
            // is built from ip.
            InitializeComponent();

            settings = new Settings("DirMap");
            // Settings are created first because pNav and pOptions read them.
            panelNav = new pNav(this, settings, resources);
            panelFileInfo = new pFileInfo(this, resources);
            panelOptions = new pOptions(this, settings, resources);

            panelStack = new MyPanelStack(ip);

            rep = new Repertoires();
            // SetInitialPath returns the folder index matching the configured default location,
            // which becomes the first folder shown.
            current_indice = rep.SetInitialPath(settings.DefaultLocation());

            al = new ArrayList();
        }

        protected override void Dispose(bool disposing )
        {
            base.Dispose( disposing );
        }

        /// <summary>
        /// Builds the toolbar and its image list. The order of il.Images.Add fixes the ImageIndex
        /// values set at the end, and the order of tb.Buttons.Add fixes the indices 0 list view, 1
        /// map view, 2 go up, 3 file info, 4 options that tb_ButtonClick switches on, so both
        /// orders must change together with those indices.
        /// </summary>
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Form1));

            // menu principal vide
            this.mainMenu1 = new System.Windows.Forms.MainMenu();

            this.ip = new Microsoft.WindowsCE.Forms.InputPanel();
            this.tb = new System.Windows.Forms.ToolBar();
            this.tbbOptions = new System.Windows.Forms.ToolBarButton();
            this.tbbGoUp = new System.Windows.Forms.ToolBarButton();
            this.tbbListView = new System.Windows.Forms.ToolBarButton();
            this.tbbMapView = new System.Windows.Forms.ToolBarButton();
            this.tbbFileInfo = new System.Windows.Forms.ToolBarButton();
            il = new System.Windows.Forms.ImageList();

            this.Menu = this.mainMenu1;
            this.MinimizeBox = false;
            this.Text = "DirMap";

            this.Closing += new System.ComponentModel.CancelEventHandler(Form1_Closing);
            this.Load += new EventHandler(Form1_Load);

            il.Images.Add((Image)resources.GetObject("options"));
            il.Images.Add((Image)resources.GetObject("up"));
            il.Images.Add((Image)resources.GetObject("list_view"));
            il.Images.Add((Image)resources.GetObject("map_view"));
            il.Images.Add((Image)resources.GetObject("file_info"));

            il.ImageSize = new System.Drawing.Size(16, 16);

            tb.Buttons.Add(tbbListView);
            tb.Buttons.Add(tbbMapView);
            tb.Buttons.Add(tbbGoUp);
            tb.Buttons.Add(tbbFileInfo);

            tb.Buttons.Add(tbbOptions);
            tb.Parent = this;

            tb.ImageList = il;
            // The device showed the toolbar in its menu bar, under a 240 x 268 client area.
            tb.Dock = DockStyle.Bottom;
            this.ClientSize = new System.Drawing.Size(240, 268 + tb.Height);
            tb.ButtonClick += new ToolBarButtonClickEventHandler(tb_ButtonClick);

            tbbOptions.ImageIndex = 0;
            tbbGoUp.ImageIndex = 1;
            tbbListView.ImageIndex = 2;
            tbbMapView.ImageIndex = 3;
            tbbFileInfo.ImageIndex = 4;
        }

		/// <summary>
		/// The wait cursor stays up through startup until UpdateDisplay, called from Form1_Load,
		/// restores the default cursor.
		/// </summary>
		static void Main() 
		{
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			Application.Run( new Form1());
		}

        private void Form1_Load(object sender, EventArgs e)
        {
            // The form starts in list mode, so the list-view button is hidden as the active mode,
            // and file info stays disabled until a file is selected.
            panelNav.Build();
            panelNav.SetListView();
            tbbListView.Visible = false;
            tbbFileInfo.Enabled = false;

            UpdateDisplay();

            // Shows the navigation panel under identifier 1, the value Form1_Closing treats as the
            // main screen.
            panelStack.PopAllAndShow(panelNav, 1);
        }

        /// <summary>
        /// Single refresh path for any navigation or option change; it reads and may rewrite
        /// current_indice, then repopulates whichever view pNav reports as active.
        /// </summary>
        private void UpdateDisplay()
        {
            Cursor.Current = Cursors.WaitCursor;

            // Climbs toward the root while the folder no longer exists, stopping at index 0 even
            // if that one is missing too.
            while (rep.DirectoryExists(current_indice) == false && current_indice != 0)
                current_indice = rep.GoUp(current_indice);

            // A temporary folder is not shown while ShowFilesInCards is off, so the view falls
            // back to index 0.
            if (rep.IsTemporary(current_indice) == true &&
                settings.ShowFilesInCards() == false)
                current_indice = 0;

            if (rep.IsRoot(current_indice) == true)
                tbbGoUp.Enabled = false;

            else
                tbbGoUp.Enabled = true;

            // ScanDir must run before either view is filled, because both read al.
            ScanDir();

            if (panelNav.ListView())
                UpdateListView();

            else
            {
                // A popup refers to positions in the old al, so it is dropped before the map is
                // redrawn from the new one.
                menuDisplayed = false;
                UpdateMapView();
            }

            panelNav.tbCurrentDir.Text = rep.ComputeFullPath(current_indice);

            Cursor.Current = Cursors.Default;
        }

        public void lvDirContent_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Only a single selection counts: a folder row opens that folder at once, a file row
            // enables file info, and anything else clears the selection.
            if (panelNav.lvDirContent.SelectedIndices.Count == 1)
            {
                al_selected_item = panelNav.lvDirContent.SelectedIndices[0];

                // ScanDir stores the folder index for subfolders and -1 for files, so a
                // non-negative value means a folder.
                int i = ((item)al[al_selected_item])._indice;

                if (i >= 0)
                {
                    current_indice = i;
                    UpdateDisplay();
                }

                else
                {
                    tbbFileInfo.Enabled = true;
                }
            }
            else
            {
                al_selected_item = -1;
                tbbFileInfo.Enabled = false;
            }
        }

        /// <summary>
        /// Rebuilds al for current_indice: subfolders first, with sizes from rep.DirSize, then the
        /// plain files of that folder from the file system, then sorts the whole list.
        /// </summary>
        private void ScanDir()
        {
            al.Clear();

            ArrayList subdirs_indices = rep.SubDirs(current_indice);            
            foreach (int i in subdirs_indices)
            {
                // The folder size is computed before the temporary check, and the ROM option is
                // passed on so folder sizes agree with what the file list shows.
                long size = rep.DirSize(i, settings.ShowFilesInROM());
                string name = rep.ComputeShortName(i);
                
                // Temporary subfolders are listed only when ShowFilesInCards is on.
                if (rep.IsTemporary(i) == false || settings.ShowFilesInCards() == true)
                {
                    al.Add(new item(i, size, name, ""));
                }
            }

            bool showFilesInROM = settings.ShowFilesInROM();
            string full_path = rep.ComputeFullPath(current_indice);
            System.IO.DirectoryInfo dirinfo = new System.IO.DirectoryInfo(full_path);
            System.IO.FileInfo[] files = dirinfo.GetFiles();
            foreach (FileInfo file in files)
            {
                // A non-zero mask means the ROM bit is set; such a file is kept only when
                // showFilesInROM is true.
                if (showFilesInROM == true || (GetFileAttributes(file.FullName) & FILE_ATTRIBUTE_INROM) <= 0)
                    al.Add(new item(-1, file.Length, file.Name, file.Extension));
            }

            // item's own comparison sets the order, which decides both the list order and which
            // entries the treemap groups into rows.
            al.Sort();
        }

        /// <summary>
        /// Rebuilds every list row from al in order, between BeginUpdate and EndUpdate so the
        /// control redraws once.
        /// </summary>
        private void UpdateListView()
        {
            panelNav.lvDirContent.BeginUpdate();
            panelNav.lvDirContent.Items.Clear();

            panelNav.SetFont(settings.Font());
            
            foreach(item itm in al)
            {
                ListViewItem n = new ListViewItem(itm._name);
                n.SubItems.Add(SizeToDisplay(itm._size));

                // Icon choice: 2 for files (negative index), 1 for a root temporary folder, 0 for
                // any other folder.
                if (itm._indice < 0)
                    n.ImageIndex = 2;
                else if (rep.IsRootTemporary(itm._indice))
                    n.ImageIndex = 1;
                else
                    n.ImageIndex = 0;

                panelNav.lvDirContent.Items.Add(n);
            }
            panelNav.lvDirContent.EndUpdate();
        }

        /// <summary>
        /// Formats a byte count according to the Unit setting. In Auto mode, 1023 gives "1023" with
        /// no unit, 1536 gives "1.5 KB" and 5242880 gives "5.00 MB"; GB is the ceiling, so larger
        /// sizes stay in GB.
        /// </summary>
        public string SizeToDisplay(long size)
        {
            switch (settings.Unit())
            {
                // Auto
                case "Auto":
                    if (size < 1024L)
                        return size.ToString();

                    double b = size / 1024.0;
                    if (b < 1024.0)
                        return (b.ToString("f1") + " KB");

                    b /= 1024.0;
                    if (b < 1024.0)
                        return (b.ToString("f2") + " MB");

                    b /= 1024.0;
                    return (b.ToString("f2") + " GB");

                // Bytes
                case "Bytes":
                    return (size.ToString());

                // KBytes
                case "KBytes":
                    double k = size / 1024.0;
                    return(k.ToString("f1") + " KB");

                // MBytes
                case "MBytes":
                    double m = size / 1024.0 / 1024.0;
                    return (m.ToString("f2") + " MB");
            }
            // Any unit name not matched above falls back to the raw byte count.
            return(size.ToString());
        }

        private void UpdateMapView()
        {
            DessineMap();
            // DessineMap only writes into the off-screen bitmap; the invalidation is what makes
            // pMap_Paint copy it to the screen.
            panelNav.pMap.Invalidate();
        }

        /// <summary>
        /// The window's close button acts as "back": on the main screen (1) the form closes, while
        /// on file info (3) or options (2) the panel is popped, the toolbar restored and the close
        /// is cancelled.
        /// </summary>
        private void Form1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // main
            if (panelStack.GetAffichageCourant() == 1)
                return;

            // fileinfo
            else if (panelStack.GetAffichageCourant() == 3)
            {
                panelStack.PopAndShow();
                tbShow();

                e.Cancel = true;
            }

            // options
            else if (panelStack.GetAffichageCourant() == 2)
            {
                Cursor.Current = Cursors.WaitCursor;

                panelOptions.HideColorPalettes();
                panelStack.PopAndShow();
                tbShow();

                // Picks the cheapest refresh the options call for: a full rescan, else a list
                // rebuild in list mode, else a map redraw, else only a repaint for a selection
                // color change. In list mode, map or selection changes trigger nothing.
                if (panelOptions.Recompute())
                    UpdateDisplay();

                else if (panelNav.ListView())
                {
                    if (panelOptions.ListView())
                        UpdateListView();
                }
                else if (panelOptions.MapView())
                    UpdateMapView();

                else if (panelOptions.Selection())
                    panelNav.pMap.Invalidate(panelNav.pMap.ClientRectangle);

                Cursor.Current = Cursors.Default;

                e.Cancel = true;
            }
        }

        private void tb_ButtonClick(Object sender, ToolBarButtonClickEventArgs e)
        {
            // The index is the button's position in tb.Buttons, which stays fixed while buttons
            // are hidden, so it follows the Add order in InitializeComponent.
            switch (tb.Buttons.IndexOf(e.Button))
            {
                // List button: swaps which mode button is visible, clears file info because the
                // selection is lost, and refreshes in list mode.
                case 0:
                    tbbListView.Visible = false;
                    tbbMapView.Visible = true;

                    tbbFileInfo.Enabled = false;

                    panelNav.SetListView();
                    UpdateDisplay();

                    break;

                case 1:
                    tbbMapView.Visible = false;
                    tbbListView.Visible = true;

                    tbbFileInfo.Enabled = false;

                    panelNav.SetMapView();
                    UpdateDisplay();

                    break;

                case 2:
                    current_indice = rep.GoUp(current_indice);

                    // The popup flags are reset before leaving the folder so no later tap tries to
                    // invalidate an entry of the old al.
                    old_menu = false;
                    menuDisplayed = false;

                    UpdateDisplay();

                    break;

                case 3:
                    panelFileInfo.Build();

                    // Uses the selection left by the list view or a map tap; the file name is
                    // appended straight to ComputeFullPath's result, with no separator added here.
                    item itm = (item)al[al_selected_item];
                    string s = rep.ComputeFullPath(current_indice) + itm._name;

                    panelFileInfo.SetFileAttributes(new FileInfo(s));

                    tbHide();
                    panelStack.PushAndShow(panelFileInfo, 3);

                    break;

                case 4:
                    // tbHide runs before the explicit disables, so tbbBackup records the states
                    // from before the options panel opened, and tbShow restores those.
                    panelOptions.Build();
                    panelOptions.ReadSettings(rep.ComputeFullPath(current_indice));

                    panelStack.PushAndShow(panelOptions, 2);

                    tbHide();

                    tbbListView.Enabled = false;
                    tbbMapView.Enabled = false;
                    tbbGoUp.Enabled = false;
                    tbbFileInfo.Enabled = false;
                    tbbOptions.Enabled = false;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Brush for flat drawing; GetColor gives the matching Color for cushion shading, so both
        /// extension tables must stay identical. Folders get the folder color; files are matched by
        /// exact, case-sensitive extension, so ".JPG" falls to the default.
        /// </summary>
        private System.Drawing.SolidBrush GetBrush(item itm)
        {
            if (itm._indice >= 0)
                return AvailableBrushes.GetSolidBrush(settings.ColorFolder());

            string ext = itm._extension;

            switch (ext)
            {
                case ".exe":
                case ".dll":
                    return AvailableBrushes.GetSolidBrush(settings.ColorApplication());

                case ".bmp":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".tif":
                    return AvailableBrushes.GetSolidBrush(settings.ColorImage());

                case ".zip":
                case ".cab":
                    return AvailableBrushes.GetSolidBrush(settings.ColorArchive());

                case ".pwi":
                case ".txt":
                case ".psw":
                case ".xls":
                case ".cpt":
                case ".sdf":
                case ".tsk":
                case ".lit":
                    return AvailableBrushes.GetSolidBrush(settings.ColorOffice());

                case ".wav":
                case ".mp3":
                case ".ogg":
                case ".avi":
                case ".mpg":
                case ".mpeg":
                case ".asx":
                case ".wma":
                    return AvailableBrushes.GetSolidBrush(settings.ColorMultimedia());

                default:
                    return AvailableBrushes.GetSolidBrush(settings.ColorOther());
            }
        }

        /// <summary>
        /// Color counterpart of GetBrush, used by FillCushion; it indexes AvailableColors.m_lColor
        /// with the same settings values GetBrush passes to AvailableBrushes.
        /// </summary>
        private System.Drawing.Color GetColor(item itm)
        {
            if (itm._indice >= 0)
                return AvailableColors.m_lColor[settings.ColorFolder()];

            string ext = itm._extension;

            switch (ext)
            {
                case ".exe":
                case ".dll":
                    return AvailableColors.m_lColor[settings.ColorApplication()];

                case ".bmp":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".tif":
                    return AvailableColors.m_lColor[settings.ColorImage()];

                case ".zip":
                case ".cab":
                    return AvailableColors.m_lColor[settings.ColorArchive()];

                case ".pwi":
                case ".txt":
                case ".psw":
                case ".xls":
                case ".cpt":
                case ".sdf":
                case ".tsk":
                case ".lit":
                    return AvailableColors.m_lColor[settings.ColorOffice()];

                case ".wav":
                case ".mp3":
                case ".ogg":
                case ".avi":
                case ".mpg":
                case ".mpeg":
                case ".asx":
                case ".wma":
                    return AvailableColors.m_lColor[settings.ColorMultimedia()];

                default:
                    return AvailableColors.m_lColor[settings.ColorOther()];
            }
        }

        /// <summary>
        /// Nothing is drawn in list mode. The cushion path draws the whole bmEx onto pMap through
        /// GraphicsEx, ignoring the clip; the flat path copies only the clip rectangle of bm, which
        /// is why pMap_MouseDown invalidates small strips.
        /// </summary>
        public void pMap_Paint(Object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (panelNav.ListView())
                return;

            if (settings.Cushion())
                using (OpenNETCF.Drawing.GraphicsEx gx = OpenNETCF.Drawing.GraphicsEx.FromControl(panelNav.pMap))
                    gx.DrawImage(bmEx, 0, 0);

            else
                e.Graphics.DrawImage(bm, e.ClipRectangle, e.ClipRectangle, GraphicsUnit.Pixel);

            if (menuDisplayed)
            {
                item itm = (item)al[al_selected_item];

                // The outline is skipped when a bound is zero; it is drawn one pixel outside the
                // entry, covering columns X-1 to X+L and rows Y-1 to Y+H.
                if (itm._X > 0 && itm._Y > 0 && itm._L > 0 && itm._H > 0)
                    using (System.Drawing.Pen pSelected = new System.Drawing.Pen(AvailableColors.m_lColor[settings.ColorSelected()]))
                        e.Graphics.DrawRectangle(pSelected, new Rectangle(itm._X - 1, itm._Y - 1, itm._L + 1, itm._H + 1));

                e.Graphics.FillRectangle(sbWhite, menuX, menuY, menuDeltaX, menuDeltaY);
                e.Graphics.DrawRectangle(pBlack, menuX, menuY, menuDeltaX, menuDeltaY);

                e.Graphics.DrawLine(pGray, SeparX, menuY + 1, SeparX, menuY + menuDeltaY - 1);

                if (GoIn == true)
                {
                    // Folder popups reserve a 20-pixel gray strip on the right where the go-in
                    // image is drawn.
                    e.Graphics.FillRectangle(sbGray, menuX + menuDeltaX - 20, menuY, 20, menuDeltaY);
                    e.Graphics.DrawRectangle(pBlack, menuX + menuDeltaX - 20, menuY, 20, menuDeltaY);
                }

                e.Graphics.DrawString(menuString1, Font_825F_Regular, sbBlack, menuX + 5, menuY + 3);
                e.Graphics.DrawString(menuString2, Font_825F_Regular, sbBlack, menuX + 5 + offsetX, menuY + 3);

                // Only a file popup enables file info; a folder popup offers the go-in button
                // instead, and no popup disables file info.
                if (GoIn == true)
                    e.Graphics.DrawImage(panelNav.bGoIn, GoInX, GoInY);
                else
                    tbbFileInfo.Enabled = true;
            }
            else
                tbbFileInfo.Enabled = false;
        }

        /// <summary>
        /// Handles taps in three stages checked in order: the go-in button opens the folder, a tap
        /// inside the popup closes it, and any other tap hit-tests the map entries to open a new
        /// popup.
        /// </summary>
        public void pMap_MouseDown(Object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (menuDisplayed == true &&
                GoIn == true &&
                e.X >= GoInX &&
                e.X <= GoInX + GoInDeltaX &&
                e.Y >= GoInY &&
                e.Y <= GoInY + GoInDeltaY)
                {
                    old_menu = false;
                    menuDisplayed = false;

                    current_indice = GoToNewIndice;

                    UpdateDisplay();

                    return;
                }

            if (menuDisplayed == true && 
                e.X >= menuX && 
                e.X <= menuX + menuDeltaX && 
                e.Y >= menuY && 
                e.Y <= menuY + menuDeltaY)
            {
                old_menu = false;
                menuDisplayed = false;

                item itm = (item)al[al_selected_item];

                // Four one-pixel strips cover exactly the outline drawn in pMap_Paint (top,
                // bottom, left, right), and the last rectangle covers the popup including its
                // border, so only those pixels are repainted.
                panelNav.pMap.Invalidate( 
                    new Rectangle(itm._X - 1,         itm._Y - 1,         itm._L + 2, 1));

                panelNav.pMap.Invalidate( 
                    new Rectangle(itm._X - 1,         itm._Y - 1 + itm._H + 1, itm._L + 2, 1));

                panelNav.pMap.Invalidate( 
                    new Rectangle(itm._X - 1,         itm._Y - 1,         1,       itm._H + 2));

                panelNav.pMap.Invalidate( 
                    new Rectangle(itm._X - 1 + itm._L + 1, itm._Y - 1,            1,       itm._H + 2));

                panelNav.pMap.Invalidate( 
                    new Rectangle(menuX,           menuY,          menuDeltaX + 1, menuDeltaY + 1));

                al_selected_item = -1;

                return;
            }

            // An open popup is remembered as old before the hit test, so that when a new entry is
            // hit, both the old outline and the old popup area are invalidated.
            if (menuDisplayed == true)
            {
                menuDisplayed = false;

                old_selectedItem = al_selected_item;

                old_menuX = menuX;
                old_menuY = menuY;
                old_menuDeltaX = menuDeltaX;
                old_menuDeltaY = menuDeltaY;

                old_menu = true;
                al_selected_item = -1;
            }

            for (int indice = 0, max = al.Count; indice < max; indice++)
            {
                item itm = (item) (al[indice]);
                // Only entries that DisplayRow laid out carry valid bounds; edges count as inside.
                if (itm._rectangle_displayed &&
                    itm._X <= e.X && itm._X + itm._L >= e.X && 
                    itm._Y <= e.Y && itm._Y + itm._H >= e.Y)
                {
                    al_selected_item = indice;
                    menuString1 = itm._name;
                    menuString2 = SizeToDisplay(itm._size);

                    Graphics dc = this.CreateGraphics();
                    System.Drawing.SizeF i = dc.MeasureString(menuString1, Font_825F_Regular);
                    System.Drawing.SizeF j = dc.MeasureString(menuString2, Font_825F_Regular);
                    dc.Dispose();

                    // 17 pixels cover the 5-pixel left margin, the 8-pixel gap before the size
                    // text and a 4-pixel right margin; folders add 18 for the go-in image placed
                    // at menuDeltaX - 18.
                    menuDeltaX = (int)i.Width + (int)j.Width + 17;

                    if (itm._indice >= 0)
                        menuDeltaX += 18;

                    menuDeltaY = 20;

                    // The popup is centred on the tap, with its bottom 3 pixels below it. For a
                    // 240-pixel-wide map and an 80-pixel popup tapped at x = 230, menuX starts at
                    // 190, overflows on the right (270 ≥ 240), and is pulled back to 240 - 80 - 1
                    // = 159.
                    menuX = e.X - (menuDeltaX / 2);
                    menuY = e.Y + 3 - menuDeltaY;

                    // traitement bords gauche&haut
                    if (menuX < 0)
                        menuX = 0;

                    if (menuY < 0)
                        menuY = 0;

                    // traitement bords droit&bas
                    if (menuX + menuDeltaX >= panelNav.pMap.ClientRectangle.Width)
                        menuX = panelNav.pMap.ClientRectangle.Width - menuDeltaX - 1;

                    if (menuY + menuDeltaY >= panelNav.pMap.ClientRectangle.Height)
                        menuY = panelNav.pMap.ClientRectangle.Height - menuDeltaY - 1;

                    offsetX = (int)i.Width + 8;
                    SeparX = menuX + offsetX;

                    if (itm._indice >= 0)
                    {
                        GoToNewIndice = itm._indice;

                        GoInX = menuX + menuDeltaX - 18;
                        GoInY = menuY + 2;

                        GoInDeltaX = panelNav.bGoIn.Width;
                        GoInDeltaY = panelNav.bGoIn.Height;

                        GoIn = true;
                    }
                    else
                        GoIn = false;

                    menuDisplayed = true;

                    if (old_menu)
                    {
                        // old_selectedItem still indexes the unchanged al, since al is only
                        // rebuilt by UpdateDisplay.
                        item itm2 = (item)al[old_selectedItem];

                        panelNav.pMap.Invalidate( 
                            new Rectangle(itm2._X - 1, itm2._Y - 1,      itm2._L + 2, 1));

                        panelNav.pMap.Invalidate( 
                            new Rectangle(itm2._X - 1, itm2._Y - 1 + itm2._H + 1, itm2._L + 2, 1));

                        panelNav.pMap.Invalidate( 
                            new Rectangle(itm2._X - 1, itm2._Y - 1,      1,      itm2._H + 2));

                        panelNav.pMap.Invalidate( 
                            new Rectangle(itm2._X - 1 + itm2._L + 1, itm2._Y - 1, 1,      itm2._H + 2));

                        panelNav.pMap.Invalidate( 
                            new Rectangle(menuX,      menuY,      menuDeltaX + 1, menuDeltaY + 1));

                        panelNav.pMap.Invalidate( 
                            new Rectangle(old_menuX, old_menuY, old_menuDeltaX + 1, old_menuDeltaY + 1));
                    }

                    panelNav.pMap.Invalidate(
                        new Rectangle(itm._X - 1,      itm._Y - 1,      itm._L + 2, 1));

                    panelNav.pMap.Invalidate(
                        new Rectangle(itm._X - 1,      itm._Y - 1 + itm._H + 1, itm._L + 2, 1));

                    panelNav.pMap.Invalidate(
                        new Rectangle(itm._X - 1,      itm._Y - 1,      1,      itm._H + 2));

                    panelNav.pMap.Invalidate( 
                        new Rectangle(itm._X - 1 + itm._L + 1, itm._Y - 1,      1,      itm._H + 2));

                    panelNav.pMap.Invalidate( 
                        new Rectangle(menuX,      menuY,      menuDeltaX + 1, menuDeltaY + 1));

                    return;
                }
            }
        }

        /// <summary>
        /// h: the row runs across the width and uses up height; v: the row runs down the height and
        /// uses up width.
        /// </summary>
        enum direction
        {
            h = 0, v = 1
        }
        /// <summary>
        /// Lays out al as a treemap over the pMap client area minus one pixel each way, filling the
        /// background black, then repeatedly letting squarify pick and draw one row and shrinking
        /// the free rectangle by that row's thickness.
        /// </summary>
        private void DessineMap()
        {
            Graphics dc = null;
            // Cushion mode writes pixels directly and needs the bits locked until UnlockBits at
            // the end; flat mode draws through a Graphics on bm.
            if (settings.Cushion() == true)
                bd = bmEx.LockBits(Rectangle_bmEx, 
                    0, OpenNETCF.Drawing.PixelFormat.Format24bppRgb);
            else
                dc = Graphics.FromImage(bm);

            int w_C = panelNav.pMap.ClientRectangle.Width - 1;
            int h_C = panelNav.pMap.ClientRectangle.Height - 1;

            int x = 0, y = 0;
            int dx = w_C, dy = h_C;
            if (settings.Cushion() == true)
                FillRectangleEx(x, y, dx, dy);
            else
                dc.FillRectangle(sbBlack, x, y, dx, dy);

            int indice = 0, max = al.Count;
            while (indice < max)
            {
                // 1. calcul des indices impliques
                long total = 0;
                for (int j = indice; j < max; j++)
                {
                    item itm = (item)(al[j]);
                    total += itm._size;
                }

                // Pixels per byte for the entries still to place: a free area of 239 x 267 = 63813
                // pixels with 1,000,000 bytes left gives about 0.0638.
                double coef = (w_C*h_C)/(double)total;

                // Layout stops at the first zero-size entry met at the start of a row.
                if (((item)(al[indice]))._size == 0)
                    break;

                direction dir;
                int w;
                // The row runs along the shorter side: a tall area gets a horizontal row, so w is
                // the width.
                if (w_C < h_C)
                {
                    dir = direction.h;
                    w = w_C;
                }
                else
                {
                    dir = direction.v;
                    w = h_C;
                }

                result rslt = squarify(dc, indice, -1, w, coef, x, y, w_C, h_C, dir);
                indice = rslt._new_display_indice;
                // The row's thickness is cut off the top (h) or the left (v) of the free rectangle
                // before the next row is laid out.
                if (indice < al.Count)
                {
                    if (dir == direction.h)
                    {
                        y = y + rslt._h_used;
                        h_C = h_C - rslt._h_used;
                    }
                    else
                    {
                        x = x + rslt._h_used;
                        w_C = w_C - rslt._h_used;
                    }
                }
            }

            if (settings.Cushion() == true)
                bmEx.UnlockBits(bd);
            else
                dc.Dispose();
        }

        /// <summary>
        /// Grows a row one entry at a time starting at next_indice; indice1 is the first entry of
        /// the row, -1 before it starts, and next_indice is the exclusive end. Returns the
        /// exclusive end it drew up to and the thickness used.
        /// </summary>
        private result squarify(Graphics dc, int next_indice, int indice1, int w, double coef, 
            int X, int Y, int L, int H, direction dir)
        {
            // Once al runs out, the current row is drawn as the last one and takes all the
            // remaining space.
            if (next_indice >= al.Count)
            {
                int h_used = DisplayRow(dc, indice1, next_indice, X, Y, L, H, coef, dir, true);
                result rslt1 = new result();
                rslt1._new_display_indice = next_indice;
                rslt1._h_used = h_used;
                return rslt1;
            }

            if (indice1 == -1)
            {
                indice1 = next_indice;
                return squarify(dc, next_indice+1, indice1, w, coef, X, Y, L, H, dir);
            }

            // r1 scores the row with one more entry, r2 the row as it is. The entry is added only
            // if that strictly lowers the aspect ratio; otherwise the current row is drawn and the
            // entry starts the next call from DessineMap.
            double r1 = Ratio(indice1, next_indice + 1, w, coef);
            double r2 = Ratio(indice1, next_indice, w, coef);

            if (r1 < r2)
                return squarify(dc, next_indice+1, indice1, w, coef, X, Y, L, H, dir);

            int h_used2 = DisplayRow(dc, indice1, next_indice, X, Y, L, H, coef, dir, false);
            result rslt2 = new result();
            rslt2._new_display_indice = next_indice;
            rslt2._h_used = h_used2;
            return rslt2;
        }

        /// <summary>
        /// Aspect ratio of the last entry in a row from indice1 to indice2 (exclusive), always 1 or
        /// more. With w = 100 and coef = 1, one entry of 3000 gives thickness 30, length 100, ratio
        /// 3.33; adding 2000 gives thickness 50, last length 40, ratio 1.25, so that entry joins
        /// the row.
        /// </summary>
        private double Ratio
            (int indice1, int indice2, double w, double coef)
        {
            double sum = 0;
            for (int i = indice1; i < indice2; i++)
            {
                item itm = (item)(al[i]);
                sum += itm._size;
            }

            double h = (sum * coef) / w;

            item itm2 = (item)(al[indice2 - 1]);
            double r2 = (itm2._size * coef) / h;
            if (r2 > h)
                return (r2 / h);

            return (h / r2);
        }

        /// <summary>
        /// Draws entries indice1 to indice2 (exclusive) as one row in the rectangle X, Y, L, H,
        /// records each entry's screen bounds for hit testing, and returns the row's thickness.
        /// </summary>
        private int DisplayRow(Graphics dc, int indice1, int indice2,
            int X, int Y, int L, int H, 
            double coef, direction dir, bool last)
        {
            long sum = 0;
            for (int i = indice1; i < indice2; i++)
            {
                item itm = (item)(al[i]);
                sum += itm._size;
            }

            int h;
            if (dir == direction.h)
            {
                h = 0;
                // A last row takes the whole remaining height; otherwise its height is the row's
                // area divided by the width.
                if (last == true)
                    h = H;
                else
                    h = (int)(sum * coef / L);

                int y1 = Y;
                int x = X;
                for (int i = indice1; i < indice2; i++)
                {
                    item itm = (item)(al[i]);
                    int w = 0;
                    // The final entry in a row takes whatever width is left, absorbing the
                    // rounding of the integer widths before it.
                    if (i == indice2 - 1)
                        w = X + L - x;
                    else
                        w = (int)(itm._size * coef / h);

                    // Each rectangle is inset by one pixel on the top and left and shrunk by one,
                    // so the black background shows as one-pixel gaps between entries.
                    if (settings.Cushion() == true)
                        FillCushion(x + 1, y1 + 1, w - 1, h - 1, System.Drawing.Color.Black,
                            GetColor(itm));
                    else
                        dc.FillRectangle(GetBrush(itm), x + 1, y1 + 1, w - 1, h - 1);

                    itm._X = x + 1;
                    itm._Y = y1 + 1;

                    itm._L = w - 1;
                    itm._H = h - 1;
                    itm._rectangle_displayed = true;

                    x += w;
                }

                return h;
            }

            // Vertical row: the same steps with the axes swapped; the row's width is its thickness
            // and entries are stacked top to bottom.
            int w1 = 0;
            if (last == true)
                w1 = L;
            else
                w1 = (int)(sum * coef / H);

            int x2 = X;
            int y2 = Y;
            for (int i = indice1; i < indice2; i++)
            {
                item itm = (item)(al[i]);
                int h1 = 0;
                if (i == indice2 - 1)
                    h1 = Y + H - y2;
                else
                    h1 = (int)(itm._size * coef / w1);

                if (settings.Cushion() == true)
                    FillCushion(x2 + 1, y2 + 1, w1 - 1, h1 - 1, System.Drawing.Color.Black, 
                        GetColor(itm));
                else
                    dc.FillRectangle(GetBrush(itm), x2 + 1, y2 + 1, w1 - 1, h1 - 1);

                itm._X = x2 + 1;
                itm._Y = y2 + 1;

                itm._L = w1 - 1;
                itm._H = h1 - 1;
                itm._rectangle_displayed = true;

                y2 += h1;
            }

            return w1;
        }

        /// <summary>
        /// Paints black every pixel of the locked bitmap with x in [X, X+DX) and y in [Y, Y+DY),
        /// walking the whole bitmap and skipping pixels outside that window.
        /// </summary>
        private void FillRectangleEx(int X, int Y, int DX, int DY)
        {
            IntPtr p = bd.Scan0;
            // Bytes of padding after each row's pixel data; with Width 239 (717 bytes) and a
            // Stride of 720 it is 3.
            int delta_byte = bd.Stride - bd.Width * 3;
            int dx = bd.Width;
            int dy = bd.Height;
            int pos = 0;

            int x_deb = X;
            int y_deb = Y;
            int x_fin = x_deb + DX;
            int y_fin = y_deb + DY;

            // Rows are walked from the bottom image row up while pos advances from Scan0, matching
            // a buffer whose first row in memory is the bottom one.
            for (int y = dy - 1; y >= 0; y--)
            {
                for (int x = 0; x < dx; x++)
                {
                    bool dans_fenetre = false;

                    // correspond a la fenetre
                    if (x >= x_deb && x < x_fin &&
                        y >= y_deb && y < y_fin)
                        dans_fenetre = true;

                    // on dessine le point
                    if (dans_fenetre == true)
                    {
                        // 24-bit pixels are stored blue, green, red.
                        Marshal.WriteByte(p, pos, Color.Black.B);
                        pos++;
                        Marshal.WriteByte(p, pos, Color.Black.G);
                        pos++;
                        Marshal.WriteByte(p, pos, Color.Black.R);
                        pos++;
                    }
                    // sinon on passe au suivant
                    else
                        pos = pos + 3;
                }
                pos = pos + delta_byte;
            }
        }

        /// <summary>
        /// Fills one map rectangle of the locked bmEx with a shade of fg: darkest at the point of
        /// the rectangle nearest the bitmap centre and reaching fg at its far edges. Rectangles
        /// that are empty or not fully inside the bitmap are left undrawn.
        /// </summary>
        private void FillCushion(int x_deb, int y_deb, int dx, int dy,
            System.Drawing.Color bg, System.Drawing.Color fg)
        {
            if (x_deb < 0)
                return;

            if (y_deb < 0)
                return;

            if (dx <= 0)
                return;

            if (dy <= 0)
                return;

            if (x_deb + dx >= bmEx.Width)
                return;

            if (y_deb + dy >= bmEx.Height)
                return;

            // Brightness offset shared by the clamp below and the add-back in the pixel loop; the
            // two must stay equal.
            int percent = 40;
            int w2 = bmEx.Width / 2;
            int h2 = bmEx.Height / 2;
            int w = bmEx.Width;
            int h = bmEx.Height;
            IntPtr p = bd.Scan0;
            int delta_byte = bd.Stride - bd.Width * 3;
            int pos = 0;

            // Each channel is scaled from the clamped value and 40 is added back, so channels
            // below 40 are drawn at a flat 40.
            int lr_R = fg.R - percent;
            int lr_G = fg.G - percent;
            int lr_B = fg.B - percent;
            lr_R = System.Math.Max(0, lr_R);
            lr_G = System.Math.Max(0, lr_G);
            lr_B = System.Math.Max(0, lr_B);

            // origine du visu
            int origine_x = w2 - x_deb;
            int origine_y = h2 - y_deb;
            if (origine_x < 0)
                origine_x = 0;
            if (origine_x >= dx)
                origine_x = dx - 1;
            if (origine_y < 0)
                origine_y = 0;
            if (origine_y >= dy)
                origine_y = dy - 1;

            // on attaque dans le coin inferieur gauche
            pos = (h - y_deb - dy) * bd.Stride + x_deb*3;
            // Moves from the end of this rectangle row to its first column on the next memory row,
            // the image row above.
            int delta_byte2 = bd.Stride - dx*3;

            for (int y = dy - 1; y >= 0; y--)
            {
                for (int x = 0; x < dx; x++)
                {
                    double lx, ly;
                    // origine_x diviseur
                    if (x < origine_x)
                        lx = System.Convert.ToDouble(origine_x - x) / origine_x;
                    else
                        lx = System.Convert.ToDouble(x - origine_x) / (dx - origine_x);
                    // origine_y diviseur
                    if (y < origine_y)
                        ly = System.Convert.ToDouble(origine_y - y) / origine_y;
                    else
                        ly = System.Convert.ToDouble(y - origine_y) / (dy - origine_y);
                    // lx and ly run from 0 at the origin to 1 at the rectangle edge on each side;
                    // their Euclidean length is capped at 1.
                    double d = System.Math.Sqrt(lx*lx+ly*ly);
                    if (d > 1.0)
                        d = 1.0;

                    // With fg.R = 200, lr_R is 160, so R is 40 at the origin, 120 at d = 0.5 and
                    // 200 at d = 1.
                    int R = (int)((lr_R * d) + 0.5);
                    int G = (int)((lr_G * d) + 0.5);
                    int B = (int)((lr_B * d) + 0.5);
                    R = R + percent;
                    G = G + percent;
                    B = B + percent;

                    if (R < 0)
                        R = 0;
                    if (G < 0)
                        G = 0;
                    if (B < 0)
                        B = 0;

                    // Every channel lies between 40 and the larger of 40 and fg's channel, so the
                    // byte conversions stay within 0 to 255.
                    byte b = System.Convert.ToByte(B);
                    Marshal.WriteByte(p, pos, b);
                    pos++;
                    byte g = System.Convert.ToByte(G);
                    Marshal.WriteByte(p, pos, g);
                    pos++;
                    byte r = System.Convert.ToByte(R);
                    Marshal.WriteByte(p, pos, r);
                    pos++;
                }
                pos = pos + delta_byte2;
            }
        }

        /// <summary>
        /// Saves the five buttons' Enabled states and disables them all; tbbRestore must follow
        /// before the next backup, or the saved states are overwritten.
        /// </summary>
        private void tbbBackup()
        {
            tbbOptionsState = tbbOptions.Enabled;
            tbbListViewState = tbbListView.Enabled;
            tbbMapViewState = tbbMapView.Enabled;
            tbbGoUpState = tbbGoUp.Enabled;
            tbbFileInfoState = tbbFileInfo.Enabled;

            tbbOptions.Enabled = false;
            tbbListView.Enabled = false;
            tbbMapView.Enabled = false;
            tbbGoUp.Enabled = false;
            tbbFileInfo.Enabled = false;
        }

        private void tbbRestore()
        {
            tbbOptions.Enabled = tbbOptionsState;
            tbbListView.Enabled = tbbListViewState;
            tbbMapView.Enabled = tbbMapViewState;
            tbbGoUp.Enabled = tbbGoUpState;
            tbbFileInfo.Enabled = tbbFileInfoState;
        }

        /// <summary>
        /// Hides every toolbar button for a sub-panel after saving their Enabled and Visible
        /// states; tbShow undoes both.
        /// </summary>
        private void tbHide()
        {
            tbbBackup();

            tbbListViewDisplayed = tbbListView.Visible;
            tbbMapViewDisplayed = tbbMapView.Visible;
            tbbGoUpDisplayed = tbbGoUp.Visible;
            tbbFileInfoDisplayed = tbbFileInfo.Visible;
            tbbOptionsDisplayed = tbbOptions.Visible;

            tbbListView.Visible = false;
            tbbMapView.Visible = false;
            tbbGoUp.Visible = false;
            tbbFileInfo.Visible = false;
            tbbOptions.Visible = false;
        }

        /// <summary>
        /// Restores visibility and then, through tbbRestore, the Enabled states recorded when
        /// tbHide ran.
        /// </summary>
        private void tbShow()
        {
            tbbListView.Visible = tbbListViewDisplayed;
            tbbMapView.Visible = tbbMapViewDisplayed;
            tbbGoUp.Visible = tbbGoUpDisplayed;
            tbbFileInfo.Visible = tbbFileInfoDisplayed;
            tbbOptions.Visible = tbbOptionsDisplayed;

            tbbRestore();
        }
    }
}
