/*
 * Builds two screen-filling panels for the owner form: pFileInfo shows the details of one file,
 * and pNav holds a read-only path box above a list and a map that share the same area. Each panel
 * is created empty and hidden, and its Build method makes and places the child controls, so Build
 * must run before any method that touches those controls. pNav passes list selection, map painting
 * and map taps to handlers on Form1, and it creates the map's drawing bitmaps on Form1 itself.
 * Both panels are shown and hidden through the GalleBex.StackablePanel interface, and
 * pGraphicalNav is the map panel, which paints no background.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;
using System.Resources;

namespace DirMap {
	/// <summary>
	/// Until Build runs every child control is null, so SetFileAttributes must not be called before
	/// it.
	/// </summary>
	public class pFileInfo : Panel, GalleBex.StackablePanel {

		/// <summary>
		/// The ROM flag is tested on the raw uint from the native GetFileAttributes, because
		/// SetFileAttributes reads it there rather than from FileInfo.Attributes.
		/// </summary>
		private const int FILE_ATTRIBUTE_INROM = 0x00000040;

		/// <summary>
		/// Guards Build so that a second call returns without adding a second set of controls.
		/// </summary>
		bool built;
		System.Resources.ResourceManager resources;

		PictureBox pbIcon;
		Label lblValFileName;
		Panel pSepar1;
		Label lblType, lblValType;
		Label lblPath, lblValPath;
		Label lblSize, lblValSize;
		Panel pSepar2;
		Label lblCreated, lblValCreated;
		Label lblModified, lblValModified;
		Label lblAccessed, lblValAccessed;
		Panel pSepar3;
		Label lblAttributes;
		CheckBox cbReadOnly, cbArchive, cbROM, cbHidden, cbSystem;

		/// <summary>
		/// Owner form: it gives the panel size, the shared fonts, SizeToDisplay and the Graphics
		/// used to measure text.
		/// </summary>
		Form1 parent;

		/// <summary>
		/// Only stores references; no controls exist until Build.
		/// </summary>
		public pFileInfo(Form1 p, System.Resources.ResourceManager r) {
			built = false;
			parent = p;
			resources = r;
		}

		/// <summary>
		/// P/Invoke into coredll, the Windows CE core library; SetLastError lets
		/// Marshal.GetLastWin32Error report a failure after the call.
		/// </summary>
		[DllImport("coredll", SetLastError=true)]
		private static extern uint GetFileAttributes(System.String lpFileName);

		/// <summary>
		/// Uses fixed pixel positions for a 240-pixel-wide screen: captions sit at x=8, 56 wide and
		/// right-aligned, and values sit at x=64, 176 wide, so 64 + 176 = 240.
		/// </summary>
		public void Build() {
			if (built) {
				return;
			}
			built = true;
			pbIcon = new PictureBox();
			lblValFileName = new Label();
			pSepar1 = new Panel();
			lblType = new Label();
			lblValType = new Label();
			lblPath = new Label();
			lblValPath = new Label();
			lblSize = new Label();
			lblValSize = new Label();
			pSepar2 = new Panel();
			lblCreated = new Label();
			lblValCreated = new Label();
			lblModified = new Label();
			lblValModified = new Label();
			lblAccessed = new Label();
			lblValAccessed = new Label();
			pSepar3 = new Panel();
			lblAttributes = new Label();
			cbReadOnly = new CheckBox();
			cbArchive = new CheckBox();
			cbROM = new CheckBox();
			cbHidden = new CheckBox();
			cbSystem = new CheckBox();

			// pFileInfo
			this.Parent = parent;
			this.Size = parent.Size;
			this.Visible = false;

			// pbIcon
			pbIcon.Bounds = new Rectangle(40, 4, 16, 16);
			// The same "fichier" image is shown for every file; SetFileAttributes never changes
			// it.
			pbIcon.Image = (System.Drawing.Image)resources.GetObject("fichier");
			pbIcon.Parent = this;

			// lblValFileName
			lblValFileName.Bounds = new Rectangle(64, 8, 176, 16);
			lblValFileName.Font = new Font("Microsoft Sans Serif", 8.25F, FontStyle.Bold);
			lblValFileName.Parent = this;

			// pSepar1
			pSepar1.Bounds = new Rectangle(0, 24, 240, 1);
			pSepar1.BackColor = Color.Black;
			pSepar1.Parent = this;

			// lblType
			lblType.Bounds = new Rectangle(8, 28, 56, 16);
			lblType.Font = parent.Font_825F_Regular;
			lblType.ForeColor = SystemColors.ActiveCaption;
			lblType.Text = "Type :";
			lblType.TextAlign = ContentAlignment.TopRight;
			lblType.Parent = this;

			// lblValType
			lblValType.Bounds = new Rectangle(64, 28, 176, 16);
			lblValType.Font = parent.Font_825F_Regular;
			lblValType.Parent = this;

			// lblPath
			lblPath.Bounds = new Rectangle(8, 44, 56, 16);
			lblPath.Font = parent.Font_825F_Regular;
			lblPath.ForeColor = SystemColors.ActiveCaption;
			lblPath.Text = "Path :";
			lblPath.TextAlign = ContentAlignment.TopRight;
			lblPath.Parent = this;

			// lblValPath
			lblValPath.Bounds = new Rectangle(64, 44, 176, 16);
			lblValPath.Font = parent.Font_825F_Regular;
			lblValPath.Parent = this;

			// lblSize
			lblSize.Bounds = new Rectangle(8, 60, 56, 16);
			lblSize.Font = parent.Font_825F_Regular;
			lblSize.ForeColor = SystemColors.ActiveCaption;
			lblSize.Text = "Size :";
			lblSize.TextAlign = ContentAlignment.TopRight;
			lblSize.Parent = this;

			// lblValSize
			lblValSize.Bounds = new Rectangle(64, 60, 176, 16);
			lblValSize.Font = parent.Font_825F_Regular;
			lblValSize.Parent = this;

			// pSepar2
			pSepar2.Bounds = new Rectangle(0, 78, 240, 1);
			pSepar2.BackColor = Color.Black;
			pSepar2.Parent = this;

			// lblCreated
			lblCreated.Bounds = new Rectangle(8, 82, 56, 16);
			lblCreated.Font = parent.Font_825F_Regular;
			lblCreated.ForeColor = SystemColors.ActiveCaption;
			lblCreated.Text = "Created :";
			lblCreated.TextAlign = ContentAlignment.TopRight;
			lblCreated.Parent = this;

			// lblValCreated
			lblValCreated.Bounds = new Rectangle(64, 82, 176, 16);
			lblValCreated.Font = parent.Font_825F_Regular;
			lblValCreated.Parent = this;

			// lblModified
			lblModified.Bounds = new Rectangle(8, 98, 56, 16);
			lblModified.Font = parent.Font_825F_Regular;
			lblModified.ForeColor = SystemColors.ActiveCaption;
			lblModified.Text = "Modified :";
			lblModified.TextAlign = ContentAlignment.TopRight;
			lblModified.Parent = this;

			// lblValModified
			lblValModified.Bounds = new Rectangle(64, 98, 176, 16);
			lblValModified.Font = parent.Font_825F_Regular;
			lblValModified.Parent = this;

			// lblAccessed
			lblAccessed.Bounds = new Rectangle(8, 114, 56, 16);
			lblAccessed.Font = parent.Font_825F_Regular;
			lblAccessed.ForeColor = SystemColors.ActiveCaption;
			lblAccessed.Text = "Accessed :";
			lblAccessed.TextAlign = ContentAlignment.TopRight;
			lblAccessed.Parent = this;

			// lblValAccessed
			lblValAccessed.Bounds = new Rectangle(64, 114, 176, 16);
			lblValAccessed.Font = parent.Font_825F_Regular;
			lblValAccessed.Parent = this;

			// pSepar3
			pSepar3.Bounds = new Rectangle(0, 132, 240, 1);
			pSepar3.BackColor = Color.Black;
			pSepar3.Parent = this;

			// lblAttributes
			lblAttributes.Bounds = new Rectangle(8, 136, 56, 16);
			lblAttributes.Font = parent.Font_825F_Regular;
			lblAttributes.ForeColor = SystemColors.ActiveCaption;
			lblAttributes.Text = "Attributes :";
			lblAttributes.TextAlign = ContentAlignment.TopRight;
			lblAttributes.Parent = this;

			// cbReadOnly
			cbReadOnly.Bounds = new Rectangle(64, 136, 80, 16);
			cbReadOnly.Font = parent.Font_825F_Regular;
			cbReadOnly.Text = "Read-only";
			cbReadOnly.Enabled = false;
			cbReadOnly.Parent = this;

			// cbArchive
			cbArchive.Bounds = new Rectangle(64, 152, 80, 16);
			cbArchive.Font = parent.Font_825F_Regular;
			cbArchive.Text = "Archive";
			cbArchive.Enabled = false;
			cbArchive.Parent = this;

			// cbROM
			cbROM.Bounds = new Rectangle(64, 168, 80, 16);
			cbROM.Font = parent.Font_825F_Regular;
			cbROM.Text = "ROM";
			cbROM.Enabled = false;
			cbROM.Parent = this;

			// cbHidden
			cbHidden.Bounds = new Rectangle(152, 136, 80, 16);
			cbHidden.Font = parent.Font_825F_Regular;
			cbHidden.Text = "Hidden";
			cbHidden.Enabled = false;
			cbHidden.Parent = this;

			// cbSystem
			cbSystem.Bounds = new Rectangle(152, 152, 80, 16);
			cbSystem.Font = parent.Font_825F_Regular;
			cbSystem.Text = "System";
			cbSystem.Enabled = false;
			cbSystem.Parent = this;
		}

		/// <summary>
		/// Fills every value field from fi. Reading fi.Length throws FileNotFoundException if the
		/// file does not exist.
		/// </summary>
		public void SetFileAttributes(FileInfo fi) {

			// Fix the displayed name so that it fits in its space
			string sFileName = fi.Name;
			// One Graphics serves both text measurements and is disposed after the path is
			// trimmed.
			Graphics g = parent.CreateGraphics();
			// Drops one trailing character per pass until the text fits. A name measuring 200 px
			// in the 176 px label loses characters until it is 176 px or less. No ellipsis is
			// added, and the Length check stops the loop at an empty string.
			while (g.MeasureString(sFileName, lblValFileName.Font).Width > lblValFileName.Width && sFileName.Length > 0) {
				sFileName = sFileName.Substring(0, sFileName.Length - 1);
			}
			lblValFileName.Text = sFileName;

			// Get the type info by registry look-up
			lblValType.Text = "";
			// Two-step lookup: the default value of the extension key names a class key, and the
			// default value of that key is shown. For example, ".txt" may name "txtfile", whose
			// default value is the description. A handle of 0 means the key could not be opened.
			uint hKey = GalleBex.Registry.OpenKey(GalleBex.Registry.RootKey.ClassesRoot, fi.Extension);
			if (hKey != 0) {
				string sKeyTemp = GalleBex.Registry.ReadString(hKey, "");
				// Closed before the second key is opened, so only one handle is open at a time.
				GalleBex.Registry.CloseKey(hKey);
				if (sKeyTemp != "") {
					uint hKeyType = GalleBex.Registry.OpenKey(GalleBex.Registry.RootKey.ClassesRoot, sKeyTemp);
					if (hKeyType != 0) {
						lblValType.Text = GalleBex.Registry.ReadString(hKeyType, "");		
						GalleBex.Registry.CloseKey(hKeyType);
					}
				}
			}

			// Fix the displayed path so that it fits in its space
			string sDirName = fi.DirectoryName;
			while (g.MeasureString(sDirName, lblValPath.Font).Width > lblValPath.Width && sDirName.Length > 0) {
				sDirName = sDirName.Substring(0, sDirName.Length - 1);
			}
			lblValPath.Text = sDirName;
			g.Dispose();

			// Sorts the size out
			long iTemp = fi.Length;
			// SizeToDisplay gives the short form, and the exact count is appended, for example "2
			// KB (2048 bytes)" if that is what SizeToDisplay returns.
			string sTemp = parent.SizeToDisplay(iTemp);
			lblValSize.Text = sTemp + " (" + Convert.ToString(iTemp) + " bytes)";

			// Set the values and checkboxs
			lblValCreated.Text = Convert.ToString(fi.CreationTime);
			lblValModified.Text = Convert.ToString(fi.LastWriteTime);
			lblValAccessed.Text = Convert.ToString(fi.LastAccessTime);
			// Each flag is masked out of the integer form of Attributes; any set bit gives a value
			// above 0.
			cbReadOnly.Checked = (((int)fi.Attributes & (int)FileAttributes.ReadOnly) > 0);
			cbArchive.Checked = (((int)fi.Attributes & (int)FileAttributes.Archive) > 0);
			cbROM.Checked = ((GetFileAttributes(fi.FullName) & FILE_ATTRIBUTE_INROM) != 0x00);
			cbHidden.Checked = (((int)fi.Attributes & (int)FileAttributes.Hidden) > 0);
			cbSystem.Checked = (((int)fi.Attributes & (int)FileAttributes.System) > 0);
		}

		/// <summary>
		/// Explicit interface members that only forward to Control.Show and Control.Hide, so
		/// GalleBex code can stack the panel through the interface.
		/// </summary>
		void GalleBex.StackablePanel.Show() {
			base.Show();
		}

		void GalleBex.StackablePanel.Hide() {
			base.Hide();
		}

	}

	/// <summary>
	/// Build must run before SetFont, SetListView or SetMapView, because they use controls that
	/// Build creates.
	/// </summary>
	public class pNav : Panel, GalleBex.StackablePanel {

        bool built;
        System.Resources.ResourceManager resources;
        Settings settings;
        /// <summary>
        /// False until SetListView is called; ListView() reports it.
        /// </summary>
        bool bListView;

		public Panel pList;
        public pGraphicalNav pMap;
        public TextBox tbCurrentDir;
        public ListView lvDirContent;
        ColumnHeader Nom, Taille;
        ImageList il;
        public Bitmap bGoIn;

		Form1 parent;

		public pNav(Form1 p, Settings s, System.Resources.ResourceManager r) {
            built = false;
			parent = p;
            resources = r;
            settings = s;
        }

		/// <summary>
		/// Makes the path box, the list and the map in the same place under it, and the map's
		/// drawing buffers, which Form1 keeps; runs once, like pFileInfo.Build.
		/// </summary>
		public void Build() {
			if (built) {
				return;
			}
			built = true;
			tbCurrentDir = new TextBox();
			pList = new Panel();
			lvDirContent = new ListView();
			Nom = new ColumnHeader();
			Taille = new ColumnHeader();
			il = new ImageList();
			pMap = new pGraphicalNav();

			// pNav
			this.Parent = parent;
			// The path box takes y 0 to 20, and pList starts at y 20 with height 248.
			this.Size = parent.Size;
			this.Visible = false;

			// tbCurrentDir
			tbCurrentDir.Bounds = new Rectangle(0, 0, 240, 20);
			tbCurrentDir.ReadOnly = true;
			tbCurrentDir.Parent = this;

			// il: folder, card and file, the indexes that UpdateListView sets
			il.Images.Add((System.Drawing.Image)resources.GetObject("dossier"));
			il.Images.Add((System.Drawing.Image)resources.GetObject("carte"));
			il.Images.Add((System.Drawing.Image)resources.GetObject("fichier"));
			bGoIn = (Bitmap)resources.GetObject("go_in");

			// pList
			pList.Bounds = new Rectangle(0, 20, 240, 248);
			pList.Parent = this;

			// lvDirContent
			Nom.Text = "Name";
			Nom.Width = 160;
			Taille.Text = "Size";
			Taille.Width = 76;
			Taille.TextAlign = HorizontalAlignment.Right;
			// The list fills pList; the column widths 160 + 76 use 236 of its 240 pixels.
			lvDirContent.Bounds = new Rectangle(0, 0, pList.Width, pList.Height);
			lvDirContent.View = View.Details;
			lvDirContent.FullRowSelect = true;
			lvDirContent.Columns.Add(Nom);
			lvDirContent.Columns.Add(Taille);
			lvDirContent.SmallImageList = il;
			// Form1 handles selection changes, so its handler must be public.
			lvDirContent.SelectedIndexChanged += new EventHandler(parent.lvDirContent_SelectedIndexChanged);
			lvDirContent.Parent = pList;
			// Must come after the list exists, because SetFont sets lvDirContent.Font.
			SetFont(settings.Font());

			// pMap
			pMap.Bounds = pList.Bounds;
			pMap.Paint += new PaintEventHandler(parent.pMap_Paint);
			pMap.MouseDown += new MouseEventHandler(parent.pMap_MouseDown);
			pMap.Parent = this;

			// The plain map is drawn in bm, the cushion map in bmEx, both the size of pMap.
			parent.bm = new Bitmap(pMap.ClientSize.Width, pMap.ClientSize.Height);
			parent.bmEx = new OpenNETCF.Drawing.BitmapEx(pMap.ClientSize.Width, pMap.ClientSize.Height);
			parent.Rectangle_bmEx = new Rectangle(0, 0, parent.bmEx.Width, parent.bmEx.Height);
		}

		/// <summary>
		/// Maps a size name to one of three shared fonts; an unknown or null name falls to the
		/// default case, the Small font.
		/// </summary>
		public void SetFont(string size) {
			switch (size) {
				case "Small":
					lvDirContent.Font = parent.Font_825F_Regular;
					break;
				case "Medium":
					lvDirContent.Font = parent.Font_9F_Regular;
					break;
				case "Large":
					lvDirContent.Font = parent.Font_1125F_Regular;
					break;
				default:
					lvDirContent.Font = parent.Font_825F_Regular;
					break;
			}
		}

		/// <summary>
		/// The list and the map share bounds, so this pair of methods shows exactly one of them and
		/// records which in bListView.
		/// </summary>
		public void SetListView() {
			pMap.Visible = false;
			pList.Visible = true;
			bListView = true;
		}

		public void SetMapView() {
			pList.Visible = false;
			pMap.Visible = true;
			bListView = false;
		}

		/// <summary>
		/// Returns the view last chosen; false before either setter has been called.
		/// </summary>
		public bool ListView() {
			return bListView;
		}

		void GalleBex.StackablePanel.Show() {
			base.Show();
		}

		void GalleBex.StackablePanel.Hide() {
			base.Hide();
		}

    }

	/// <summary>
	/// The empty OnPaintBackground means no background fill happens before the Paint handler on
	/// Form1 draws the map.
	/// </summary>
	public class pGraphicalNav : Panel {

		protected override void OnPaintBackground(PaintEventArgs e) {}

	}
}
