/*
 * Builds and runs an options panel with four tabs: General, List/Map, Colors and About. It reads
 * its starting values from a Settings object and writes each change back to that object straight
 * away. Build must run once before ReadSettings, because ReadSettings fills in controls that only
 * Build creates. After ReadSettings, each change the user makes sets one of four private flags:
 * recompute, list view, map view or highlight. The caller can read these flags through Recompute,
 * ListView, MapView and Selection to decide what to refresh. The eight colour buttons share a rule
 * that at most one colour palette stays open at a time, and switching tabs closes any open
 * palette.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

namespace DirMap
   {
   /// <summary>
   /// Takes part in the GalleBex.StackablePanel scheme, whose Show and Hide members are implemented
   /// explicitly at the end of the class and forward to the Panel versions.
   /// </summary>
   public class pOptions : Panel, GalleBex.StackablePanel
      {
      /// <summary>
      /// Makes Build run only once: a second call would otherwise create a second set of controls
      /// and attach every event handler twice.
      /// </summary>
      bool built = false;
      ResourceManager resources;
      TabControl tcOptions;
      TabPage tpGeneral;
      Label lbGeneral1, lbGeneral2, lbGeneral21, lbGeneral3;
      PictureBox pbSepar1, pbSepar2;
      Button bCurrent;
      TextBox tbDefaultLocation;
      CheckBox cbROM, cbCards;
      TabPage tpList;
      Label lbUnit;
      ComboBox cbUnit;
      Label lbFont;
      ComboBox cbFont;
      TabPage tpTreeMap;
      Label lbListView;
      PictureBox pbSepar3;
      public GalleBex.ColorButton bColorSelected, bColorFolder, bColorApplication, bColorImage, bColorArchive, bColorOffice, bColorMultimedia, bColorOther;
      Label lbColorSelected, lbColorFolder, lbColorApplication, lbColorImage,lbColorArchive, lbColorOffice, lbColorMultimedia, lbColorOther;
      Label lbMapView;
      PictureBox pbSepar4;
      CheckBox cbCushion;
      TabPage tpAbout;
      PictureBox pbIcon;
      Label lbVersion, lbAuthor, lbWebSite;
      
      /// <summary>
      /// The owning form supplies the panel's parent, its size, the shared fonts and the version
      /// string shown on the About tab.
      /// </summary>
      Form1 parent;
      Settings settings;
      
      /// <summary>
      /// Holds the folder passed to ReadSettings, which the "Use current folder" button copies into
      /// the starting-folder setting.
      /// </summary>
      string current_dir;
      Pen pBlack;
      /// <summary>
      /// The four dirty flags below are set by the change handlers and cleared at the end of
      /// ReadSettings, so they record only the changes made since the last ReadSettings call.
      /// </summary>
      bool _listview = false;
      bool _highlight = false;
      bool _mapview = false;
      bool _recompute = false;
      
      /// <summary>
      /// Only stores its three dependencies and creates no controls, so Build must be called before
      /// ReadSettings or any other member that touches a control.
      /// </summary>
      public pOptions(Form1 p, Settings s, System.Resources.ResourceManager r)
         {
         this.parent = p;
         this.settings = s;
         resources = r;
         }
         
      /// <summary>
      /// Creates every control first, then gives each one its bounds, text and handlers, and
      /// attaches it to its tab page. The tab pages appear in the order their Parent is set:
      /// General, List/Map, Colors, About.
      /// </summary>
      public void Build()
         {
         if (built) return;
         built = true;
         
         // Define tabcontrol
         tcOptions = new TabControl();
         
         // First tab: General
         tpGeneral = new TabPage();
         
         lbGeneral1 = new Label();
         pbSepar1 = new PictureBox();
         lbGeneral2 = new Label();
         lbGeneral21 = new Label();
         tbDefaultLocation = new TextBox();
         bCurrent = new Button();
      
         lbGeneral3 = new Label();
         pbSepar2 = new PictureBox();
         cbCards = new CheckBox();
         cbROM = new CheckBox();
         
         // Second tab: List view
         tpList = new TabPage();
         
         lbUnit = new Label();
         cbUnit = new ComboBox();
         lbFont = new Label();
         cbFont = new ComboBox();
         
         // Third tab: Colors
         tpTreeMap = new TabPage();
         
         lbListView = new Label();
         pbSepar3 = new PictureBox();
         bColorSelected = new GalleBex.ColorButton();
         bColorFolder = new GalleBex.ColorButton();
         bColorApplication = new GalleBex.ColorButton();
         bColorImage = new GalleBex.ColorButton();
         bColorArchive = new GalleBex.ColorButton();
         bColorOffice = new GalleBex.ColorButton();
         bColorMultimedia = new GalleBex.ColorButton();
         bColorOther = new GalleBex.ColorButton();
         lbColorSelected = new Label();
         lbColorFolder = new Label();
         lbColorApplication = new Label();
         lbColorImage = new Label();
         lbColorArchive = new Label();
         lbColorOffice = new Label();
         lbColorMultimedia = new Label();
         lbColorOther = new Label();
        
         lbMapView = new Label();
         pbSepar4 = new PictureBox();
         cbCushion = new CheckBox();
                 
         // Fourth tab: About
         tpAbout = new TabPage();
         
         pbIcon = new PictureBox();
         lbVersion = new Label();
         lbAuthor = new Label();
         lbWebSite = new Label();
         
         pBlack = new Pen(Color.Black);

         // Finalize definition of Panel
         Parent = parent;
         // The panel copies the parent's size once, here, and starts hidden until the stack shows
         // it.
         Size = parent.Size;
         Visible = false;
         
         // Finalize definition of tabcontrol
         tcOptions.Font = new Font("Tahoma", 9, FontStyle.Regular);
         // The handler is attached here, while the TabControl has no pages yet, so the selection
         // changes caused by adding the pages also call HideColorPalettes. Those calls are
         // harmless, because every colour button already exists by then.
         tcOptions.SelectedIndex = 0;
         tcOptions.SelectedIndexChanged += new EventHandler(tcOptions_SelectedIndexChanged);
         // One pixel taller than the panel.
         tcOptions.Size = new Size(Width, Height+1);
         tcOptions.Parent = this;
         

         //***************************************************
         // First tab: General parameters
         //***************************************************

         tpGeneral.Text = "General";
         // Setting a TabPage's Parent to the TabControl adds the page to the control's tabs.
         tpGeneral.Parent = tcOptions;
         
         lbGeneral1.Bounds = new Rectangle(8, 8, 224, 16);
         lbGeneral1.Text = "Starting folder";
         lbGeneral1.Font = parent.Font_9F_Bold;
         lbGeneral1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         lbGeneral1.Parent = tpGeneral;

         // Each section heading is followed by a separator picture one pixel tall, loaded from the
         // resource named "separ".
         pbSepar1.Bounds = new Rectangle(0, 24, 240, 1);
         pbSepar1.Image = (System.Drawing.Image)(resources.GetObject("separ"));
         pbSepar1.Parent = tpGeneral;
         
         lbGeneral2.Bounds = new Rectangle(8, 28, 232, 16);
         lbGeneral2.Text = "When application starts, display content";
         lbGeneral2.Parent = tpGeneral;
         
         lbGeneral21.Bounds = new Rectangle(8, 52, 16, 16);
         lbGeneral21.Text = "of:";
         lbGeneral21.Parent = tpGeneral;
         
         tbDefaultLocation.Bounds = new Rectangle(28, 48, 204, 22);
         tbDefaultLocation.Text = "";
         tbDefaultLocation.Parent = tpGeneral;
         // The starting folder cannot be typed in; it changes only through the "Use current
         // folder" button.
         tbDefaultLocation.ReadOnly = true;

         bCurrent.Bounds = new Rectangle(112, 72, 120, 20);
         bCurrent.Text = "Use current folder";
         bCurrent.Parent = tpGeneral;
         // The three check boxes on the General and List/Map tabs use CheckStateChanged, so
         // assigning Checked from code, as ReadSettings does, also runs these handlers whenever
         // the value actually changes.
         bCurrent.Click += new EventHandler(bCurrent_Click);
         
         lbGeneral3.Bounds = new Rectangle(8, 104, 160, 16);
         lbGeneral3.Text = "Display options:";
         lbGeneral3.Font = parent.Font_9F_Bold;
         lbGeneral3.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         lbGeneral3.Parent = tpGeneral;
         
         pbSepar2.Bounds = new Rectangle(0, 120, 240, 1);
         pbSepar2.Image = (System.Drawing.Image)(resources.GetObject("separ"));
         pbSepar2.Parent = tpGeneral;
         
         cbCards.Bounds = new Rectangle(8, 124, 216, 16);
         cbCards.Text = "Show files in expansion cards";
         cbCards.Parent = tpGeneral;
         cbCards.CheckStateChanged += new EventHandler(cbCards_CheckStateChanged);
         
         cbROM.Bounds = new Rectangle(8, 144, 216, 16);
         cbROM.Text = "Show files in ROM";
         cbROM.Parent = tpGeneral;
         cbROM.CheckStateChanged += new EventHandler(cbROM_CheckStateChanged);

         
         //***************************************************
         // Second tab: List view
         //***************************************************

         tpList.Text = "List/Map";
         tpList.Parent = tcOptions;
         
         lbListView.Bounds = new Rectangle(8, 8, 224, 16);
         lbListView.Text = "List view";
         lbListView.Font = parent.Font_9F_Bold;
         lbListView.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         lbListView.Parent = tpList;

         pbSepar3.Bounds = new Rectangle(0, 24, 240, 1);
         pbSepar3.Image = (System.Drawing.Image)(resources.GetObject("separ"));
         pbSepar3.Parent = tpList;
         
         lbUnit.Bounds = new Rectangle(8, 36, 104, 16);
         lbUnit.Text = "Units :";
         lbUnit.Parent = tpList;
         
         // The unit choices are the fixed strings Bytes, KBytes, MBytes and Auto. The chosen text
         // is stored in the settings exactly as shown.
         cbUnit.Items.Add("Bytes");
         cbUnit.Items.Add("KBytes");
         cbUnit.Items.Add("MBytes");
         cbUnit.Items.Add("Auto");
         cbUnit.Bounds = new Rectangle(112, 32, 120, 20);
         // Setting Text to "Auto" matches the fourth item and gives the default before
         // ReadSettings loads the stored unit.
         cbUnit.Text = "Auto";
         cbUnit.Parent = tpList;
         cbUnit.SelectedValueChanged += new EventHandler(cbUnit_SelectedValueChanged);
         
         lbFont.Bounds = new Rectangle(8, 60, 104, 16);
         lbFont.Text = "Font :";
         lbFont.Parent = tpList;
         
         cbFont.Items.Add("Small");
         cbFont.Items.Add("Medium");
         cbFont.Items.Add("Large");
         cbFont.Bounds = new Rectangle(112, 56, 120, 20);
         // Small, Medium and Large are the font choices, and the default "Medium" is likewise
         // replaced when ReadSettings runs.
         cbFont.Text = "Medium";
         cbFont.Parent = tpList;
         cbFont.SelectedValueChanged += new EventHandler(cbFont_SelectedValueChanged);
         
         lbMapView.Bounds = new Rectangle(8, 108, 224, 16);
         lbMapView.Text = "Map view";
         lbMapView.Font = parent.Font_9F_Bold;
         lbMapView.ForeColor = System.Drawing.SystemColors.ActiveCaption;
         lbMapView.Parent = tpList;

         pbSepar4.Bounds = new Rectangle(0, 124, 240, 1);
         pbSepar4.Image = (System.Drawing.Image)(resources.GetObject("separ"));
         pbSepar4.Parent = tpList;
         
         cbCushion.Bounds = new Rectangle(8, 132, 216, 16);
         cbCushion.Text = "Cushion view";
         cbCushion.Parent = tpList;
         cbCushion.CheckStateChanged += new EventHandler(cbCushion_CheckStateChanged);
         
         //***************************************************
         // Third tab: Colors
         //***************************************************

         tpTreeMap.Text = "Colors";
         // Each of the eight colour buttons gets a ValueChanged handler, which stores the colour,
         // and a CloseUp handler, which closes the other palettes. Each button sits at x 8 with
         // its label at x 32, in rows 20 pixels apart starting at y 8.
         tpTreeMap.Parent = tcOptions;

         bColorSelected.Bounds = new Rectangle(8, 8, 16, 16);
         bColorSelected.ValueChanged += new EventHandler(bColorSelected_ValueChanged);
         bColorSelected.CloseUp += new EventHandler(bColorSelected_CloseUp);
         bColorSelected.Parent = tpTreeMap;

         lbColorSelected.Bounds = new Rectangle(32, 8, 208, 16);
         lbColorSelected.Text = "Selected file or folder";
         lbColorSelected.Parent = tpTreeMap;

         bColorFolder.Bounds = new Rectangle(8, 28, 16, 16);
         bColorFolder.ValueChanged += new EventHandler(bColorFolder_ValueChanged);
         bColorFolder.CloseUp += new EventHandler(bColorFolder_CloseUp);
         bColorFolder.Parent = tpTreeMap;

         lbColorFolder.Bounds = new Rectangle(32, 28, 208, 16);
         lbColorFolder.Text = "Folders";
         lbColorFolder.Parent = tpTreeMap;

         bColorApplication.Bounds = new Rectangle(8, 48, 16, 16);
         bColorApplication.ValueChanged += new EventHandler(bColorApplication_ValueChanged);
         bColorApplication.CloseUp += new EventHandler(bColorApplication_CloseUp);
         bColorApplication.Parent = tpTreeMap;

         lbColorApplication.Bounds = new Rectangle(32, 48, 208, 16);
         lbColorApplication.Text = "Applications";
         lbColorApplication.Parent = tpTreeMap;

         bColorImage.Bounds = new Rectangle(8, 68, 16, 16);
         bColorImage.ValueChanged += new EventHandler(bColorImage_ValueChanged);
         bColorImage.CloseUp += new EventHandler(bColorImage_CloseUp);
         bColorImage.Parent = tpTreeMap;

         lbColorImage.Bounds = new Rectangle(32, 68, 208, 16);
         lbColorImage.Text = "Image files";
         lbColorImage.Parent = tpTreeMap;

         bColorArchive.Bounds = new Rectangle(8, 88, 16, 16);
         bColorArchive.ValueChanged += new EventHandler(bColorArchive_ValueChanged);
         bColorArchive.CloseUp += new EventHandler(bColorArchive_CloseUp);
         bColorArchive.Parent = tpTreeMap;

         lbColorArchive.Bounds = new Rectangle(32, 88, 208, 16);
         lbColorArchive.Text = "Archive files";
         lbColorArchive.Parent = tpTreeMap;

         bColorOffice.Bounds = new Rectangle(8, 108, 16, 16);
         bColorOffice.ValueChanged += new EventHandler(bColorOffice_ValueChanged);
         bColorOffice.CloseUp += new EventHandler(bColorOffice_CloseUp);
         bColorOffice.Parent = tpTreeMap;

         lbColorOffice.Bounds = new Rectangle(32, 108, 208, 16);
         lbColorOffice.Text = "Office documents";
         lbColorOffice.Parent = tpTreeMap;

         bColorMultimedia.Bounds = new Rectangle(8, 128, 16, 16);
         bColorMultimedia.ValueChanged += new EventHandler(bColorMultimedia_ValueChanged);
         bColorMultimedia.CloseUp += new EventHandler(bColorMultimedia_CloseUp);
         bColorMultimedia.Parent = tpTreeMap;

         lbColorMultimedia.Bounds = new Rectangle(32, 128, 208, 16);
         lbColorMultimedia.Text = "Multimedia files";
         lbColorMultimedia.Parent = tpTreeMap;

         bColorOther.Bounds = new Rectangle(8, 148, 16, 16);
         bColorOther.ValueChanged += new EventHandler(bColorOther_ValueChanged);
         bColorOther.CloseUp += new EventHandler(bColorOther_CloseUp);
         bColorOther.Parent = tpTreeMap;

         lbColorOther.Bounds = new Rectangle(32, 148, 208, 16);
         lbColorOther.Text = "Other files";
         lbColorOther.Parent = tpTreeMap;


         //***************************************************
         // Fourth tab: About
         //***************************************************

         tpAbout.Text = "About";
         tpAbout.Parent = tcOptions;
         
         pbIcon.Bounds = new Rectangle(8, 8, 32, 32);
         pbIcon.Image = (System.Drawing.Image)(resources.GetObject("Icon32"));
         pbIcon.Parent = tpAbout;
         
         // A Graphics object from the parent form is used only to measure the version text, and it
         // is disposed right after.
         Graphics g = parent.CreateGraphics();
         
         // The measured width is truncated to an int. For example, a width of 120.7 becomes 120,
         // so the version label is 130 wide and the label below it is 121.
         int width1 = (int)(g.MeasureString(parent.DirMapVersion, parent.Font_18F_Bold)).Width;
         
         g.Dispose();

         lbVersion.Bounds = new Rectangle(48, 8, width1+10, 32);
         lbVersion.Font = parent.Font_18F_Bold;
         lbVersion.Text = parent.DirMapVersion;
         lbVersion.Parent = tpAbout;
         
         // Because this label is about as wide as the version text and uses TopCenter, its text is
         // centred under the version label.
         lbAuthor.Bounds = new Rectangle(48, 40, width1+1, 16);
         lbAuthor.Font = parent.Font_9F_Regular;
         lbAuthor.Text = "JC.Tools";
         lbAuthor.TextAlign = ContentAlignment.TopCenter;
         lbAuthor.Parent = tpAbout;

         lbWebSite.Bounds = new Rectangle(48, 96, 224, 16);
         lbWebSite.Font = parent.Font_9F_Regular;
         lbWebSite.Text = "http://www.author-site.example";
         lbWebSite.Parent = tpAbout;
         }
         
      /// <summary>
      /// Copies every stored setting into its control and keeps the folder passed in for later use
      /// by bCurrent_Click. Build must have run first.
      /// </summary>
      public void ReadSettings(string cd)
         {
         current_dir = cd;
         // Assigning values here can raise the change handlers, which write the same values back
         // into the settings and set dirty flags.
         tbDefaultLocation.Text = settings.DefaultLocation();
         cbCards.Checked = settings.ShowFilesInCards();
         cbROM.Checked = settings.ShowFilesInROM();
         cbUnit.Text = settings.Unit();
         cbFont.Text = settings.Font();
         bColorSelected.Value = settings.ColorSelected();
         bColorFolder.Value = settings.ColorFolder();
         bColorApplication.Value = settings.ColorApplication();
         bColorImage.Value = settings.ColorImage();
         bColorArchive.Value = settings.ColorArchive();
         bColorOffice.Value = settings.ColorOffice();
         bColorMultimedia.Value = settings.ColorMultimedia();
         bColorOther.Value = settings.ColorOther();
         cbCushion.Checked = settings.Cushion();
         
         // The flags are cleared only after all the controls are filled in. This undoes any flags
         // that the assignments above set through the handlers, so a freshly loaded panel reports
         // no changes.
         _listview = false;
         _highlight = false;
         _mapview = false;
         _recompute = false;
         }
         
      /// <summary>
      /// Copies the folder given to the last ReadSettings call into both the read-only box and the
      /// starting-folder setting.
      /// </summary>
      private void bCurrent_Click(object sender, EventArgs e)
         {
         tbDefaultLocation.Text = current_dir;

         settings.DefaultLocation(tbDefaultLocation.Text);
         }
      
      /// <summary>
      /// The card and ROM options change which files are included, so they set the recompute flag
      /// rather than a display-only flag.
      /// </summary>
      private void cbCards_CheckStateChanged(object sender, EventArgs e)
         {
         settings.ShowFilesInCards(cbCards.Checked);
         _recompute = true;
         }

      private void cbROM_CheckStateChanged(object sender, EventArgs e)
         {
         settings.ShowFilesInROM(cbROM.Checked);
         _recompute = true;
         }

      /// <summary>
      /// The unit and font choices only change how the list is shown, so they mark only the list
      /// view as changed.
      /// </summary>
      private void cbUnit_SelectedValueChanged(object sender, EventArgs e)
         {
         settings.Unit(cbUnit.Text);
         _listview = true;
         }

      private void cbFont_SelectedValueChanged(object sender, EventArgs e)
         {
         settings.Font(cbFont.Text);
         _listview = true;
         }

      /// <summary>
      /// Cushion view changes only how the map is drawn, so it marks the map view as changed.
      /// </summary>
      private void cbCushion_CheckStateChanged(object sender, EventArgs e)
         {
         settings.Cushion(cbCushion.Checked);
         _mapview = true;
         }

      /// <summary>
      /// The colour for the selected item sets the highlight flag, while the seven colours for
      /// folders and file types set the map-view flag.
      /// </summary>
      private void bColorSelected_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorSelected(bColorSelected.Value);
         _highlight = true;
         }

      private void bColorFolder_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorFolder(bColorFolder.Value);
         _mapview = true;
         }
      
      private void bColorApplication_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorApplication(bColorApplication.Value);
         _mapview = true;
         }

      private void bColorImage_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorImage(bColorImage.Value);
         _mapview = true;
         }

      private void bColorArchive_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorArchive(bColorArchive.Value);
         _mapview = true;
         }

      private void bColorOffice_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorOffice(bColorOffice.Value);
         _mapview = true;
         }

      private void bColorMultimedia_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorMultimedia(bColorMultimedia.Value);
         _mapview = true;
         }

      private void bColorOther_ValueChanged(object sender, EventArgs e)
         {
         settings.ColorOther(bColorOther.Value);
         _mapview = true;
         }

      /// <summary>
      /// The four queries below report whether a change of that kind has been made since the last
      /// ReadSettings call. None of them clears its flag.
      /// </summary>
      public bool Recompute()
         {
         return _recompute;
         }
         
      public bool ListView()
         {
         return _listview;
         }

      public bool MapView()
         {
         return _mapview;
         }

      public bool Selection()
         {
         return _highlight;
         }

      /// <summary>
      /// Each CloseUp handler closes the other seven palettes, but only while this button's own
      /// palette is showing. As a result, opening one palette leaves it as the only one open.
      /// </summary>
      private void bColorSelected_CloseUp(object sender, EventArgs e)
         {
         if (bColorSelected.PaletteVisible)
            {
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorFolder_CloseUp(object sender, EventArgs e)
         {
         if (bColorFolder.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorApplication_CloseUp(object sender, EventArgs e)
         {
         if (bColorApplication.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorImage_CloseUp(object sender, EventArgs e)
         {
         if (bColorImage.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorArchive_CloseUp(object sender, EventArgs e)
         {
         if (bColorArchive.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorOffice_CloseUp(object sender, EventArgs e)
         {
         if (bColorOffice.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorMultimedia_CloseUp(object sender, EventArgs e)
         {
         if (bColorMultimedia.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorOther.HideColorPalette();
            }
         }

      private void bColorOther_CloseUp(object sender, EventArgs e)
         {
         if (bColorOther.PaletteVisible)
            {
            bColorSelected.HideColorPalette();
            bColorFolder.HideColorPalette();
            bColorApplication.HideColorPalette();
            bColorImage.HideColorPalette();
            bColorArchive.HideColorPalette();
            bColorOffice.HideColorPalette();
            bColorMultimedia.HideColorPalette();
            }
         }

      /// <summary>
      /// Switching tabs closes any open palette so it does not stay on screen over another tab.
      /// </summary>
      private void tcOptions_SelectedIndexChanged(object sender, EventArgs e)
         {
         HideColorPalettes();
         }

      /// <summary>
      /// Closes every colour palette that is open, checking each button's PaletteVisible first, and
      /// can be called from outside the panel.
      /// </summary>
      public void HideColorPalettes()
         {
         if (bColorSelected.PaletteVisible)
            bColorSelected.HideColorPalette();
         if (bColorFolder.PaletteVisible)
            bColorFolder.HideColorPalette();
         if (bColorApplication.PaletteVisible)
            bColorApplication.HideColorPalette();
         if (bColorImage.PaletteVisible)
            bColorImage.HideColorPalette();
         if (bColorArchive.PaletteVisible)
            bColorArchive.HideColorPalette();
         if (bColorOffice.PaletteVisible)
            bColorOffice.HideColorPalette();
         if (bColorMultimedia.PaletteVisible)
            bColorMultimedia.HideColorPalette();
         if (bColorOther.PaletteVisible)
            bColorOther.HideColorPalette();
         }
      
      /// <summary>
      /// Explicit interface implementations that forward to Control.Show and Control.Hide. Code
      /// that holds a StackablePanel reference reaches the Panel's own visibility through these.
      /// </summary>
      void GalleBex.StackablePanel.Show()
         {
         base.Show();
         }
      
      void GalleBex.StackablePanel.Hide()
         {
         base.Hide();
         }

   }
   }
