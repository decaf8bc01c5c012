/*
 * Runs a dialog for attaching DMX drivers to USB serial devices. The device list is read from
 * /dev/serial/by-id/ into a store of FileInfo objects, and each row's state column asks
 * Conduite.Courante for a driver registered under the file name. Selecting a row loads that
 * driver, or null, into the drv field, and AfficheDriverUI then toggles the connect controls and
 * embeds the driver's own settings panel. Connect builds a V1, V2 or V3 driver from the combo box
 * choice and registers it; disconnect disposes and unregisters it. The controls start insensitive
 * and are enabled once a row has been selected.
 */
using System;
using System.IO;
using Gtk;

namespace DMX2
{
	public class GestionDriversUI : Gtk.Dialog
	{
		/// <summary>
		/// Driver of the currently selected device, or null when that device has none; set by the
		/// cursor and button handlers and read by AfficheDriverUI.
		/// </summary>
		DriverDMX drv;

		private Gtk.VBox vbox2;
		private Gtk.TreeView listeUsb;
		private Gtk.HBox hbox1;
		private Gtk.ComboBox comboDriver;
		private Gtk.Button btnDisconnect;
		private Gtk.Button btnConnect;
		private Gtk.Frame frmDrvUI;
		private Gtk.Alignment frmDrvChild;
		private Gtk.Label GtkLabel2;
		private Gtk.Button buttonOk;

		/// <summary>
		/// Rows are FileInfo objects: FullName is the device path passed to new drivers, and Name
		/// is the ID used to look them up.
		/// </summary>
		ListStore ls = new ListStore(typeof(FileInfo));
		ListStore lsDriver = new ListStore(typeof(string));
		
		public GestionDriversUI ()
		{
			this.Build ();
			// The three labels follow the order of the cases in OnBtnConnectClicked, so indexes 0,
			// 1 and 2 create V1, V2 and V3 drivers.
			lsDriver = new ListStore(typeof(string));
			lsDriver.AppendValues("V1  256/0/0/8");
			lsDriver.AppendValues("V2 1024/512/16/16");
			lsDriver.AppendValues("V3 512/512");
			// comboDriver came from ComboBox.NewText, whose text cell reads column 0, so a single
			// string-column store displays directly.
			comboDriver.Model = lsDriver;
			
			Gtk.TreeViewColumn col=new TreeViewColumn();
			Gtk.CellRendererText cell = new CellRendererText();
			
			col.Title="Id. USB";
			col.PackStart(cell,true);
			col.SetCellDataFunc(cell,new TreeCellDataFunc(RenderIDUsb));
			listeUsb.AppendColumn(col);
			
			Gtk.TreeViewColumn col2=new TreeViewColumn();
			Gtk.CellRendererText cell2 = new CellRendererText();
			col2.Title="Etat";
			col2.PackStart(cell2,true);
			col2.SetCellDataFunc(cell2,new TreeCellDataFunc(RenderSt));
			listeUsb.AppendColumn(col2);
			// Right-aligns the header title of the state column.
			col2.Alignment=1.0f;

			ls=new ListStore(typeof(FileInfo));
			
			listeUsb.Model=ls;
			UpdateListeUsb();
		}
		
		
		private void RenderIDUsb(Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell,Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			// Shows at most the first 35 characters of the device ID; a 50-character name is cut
			// to its first 35.
			FileInfo f = tree_model.GetValue (iter,0) as FileInfo;

			(cell as Gtk.CellRendererText).Text  = f.Name.Length>35 ? f.Name.Substring(0,35) : f.Name;
		}
		
		private void RenderSt(Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell,Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			FileInfo f = tree_model.GetValue (iter,0) as FileInfo;
			
			// The state is computed at draw time from the registered drivers, so QueueDraw after
			// connecting or disconnecting is enough to refresh it. A connected device shows its
			// driver's full type name.
			DriverDMX drv = Conduite.Courante.GetDriverByID(f.Name);
			if (drv==null)
			{
				(cell as Gtk.CellRendererText).Text  = "Déconnecté";
				
			}
			else
			{
				(cell as Gtk.CellRendererText).Text  = drv.GetType().ToString();
				
			}		
		}
		
		
		protected void UpdateListeUsb()
		{
		      // Clears first so that a rebuild does not duplicate rows; if the directory does not
		      // exist, the list stays empty.
		      ls.Clear();	
			
			DirectoryInfo di = new DirectoryInfo("/dev/serial/by-id/");
			
			if (di.Exists)
			{
				FileInfo[] fi = di.GetFiles();

				foreach(FileInfo f in fi)
				{
					ls.AppendValues(f);
				}		
					
			}
		}

		
		
		protected void OnButtonOkClicked (object sender, EventArgs e)
		{
			// Destroys the dialog; drivers connected through it stay registered in
			// Conduite.Courante.
			this.Destroy();
		}
		
		
		protected void OnListeUsbCursorChanged (object sender, EventArgs e)
		{
			TreeViewColumn  currentColumn;
			TreePath currentPath;
            // GetCursor gives the focused row's path; if no row maps to it, the handler returns
            // without touching drv.
            listeUsb.GetCursor(out currentPath, out currentColumn);
            TreeIter iter;

            // Get the path and selection iter of the selected row.
            if (!listeUsb.Model.GetIter(out iter, currentPath))
                return;
			
			FileInfo f = listeUsb.Model.GetValue (iter,0) as FileInfo;

            if (f == null)
            {
                return;
            }
			
			// The lookup may return null, in which case AfficheDriverUI offers the connection
			// controls.
			drv = Conduite.Courante.GetDriverByID(f.Name);
			AfficheDriverUI();
		}

		
		protected void OnBtnConnectClicked (object sender, EventArgs e)
		{
			TreeViewColumn  currentColumn;
			TreePath currentPath;
            listeUsb.GetCursor(out currentPath, out currentColumn);
            TreeIter iter;

			
            // Get the path and selection iter of the selected row.
            if (!listeUsb.Model.GetIter(out iter, currentPath))
                return;
			
			FileInfo f = listeUsb.Model.GetValue (iter,0) as FileInfo;

            if (f == null)
            {
                return;
            }
			
			// drv is cleared first. With no driver type chosen (Active is -1), the default case
			// returns, leaving drv null and the display unchanged.
			drv = null;
			switch (this.comboDriver.Active)
			{
			case 0 :
				// Each driver gets the full device path and the file name as its ID, which is the
				// same ID that RenderSt and the cursor handler look up.
				drv = new DriverBoitierV1(f.FullName,f.Name);
				Conduite.Courante.DriversAdd(drv);
				break;			
			case 1 : 
				drv = new DriverBoitierV2(f.FullName,f.Name);
				Conduite.Courante.DriversAdd(drv);
				break;
			case 2 : 
				drv = new DriverBoitierV3(f.FullName,f.Name);
				Conduite.Courante.DriversAdd(drv);
				break;
			default :
				return;
			}
			AfficheDriverUI();
		}

		
		
		protected void OnBtnDisConnectClicked (object sender, EventArgs e)
		{
			if(drv!=null)
			{
				// The driver is disposed before it is unregistered; afterwards the state column
				// reads Déconnecté again.
				drv.Dispose();
				Conduite.Courante.DriversRemove(drv);
			}
			drv=null;
			AfficheDriverUI();
		}

		
		private void AfficheDriverUI()
		{
			// An Alignment holds only one child, so the previous driver panel is removed before
			// another is embedded.
			if(frmDrvChild.Child != null)
			   frmDrvChild.Remove(frmDrvChild.Child);
			
			if(drv==null)
			{
				this.btnConnect.Visible=this.btnConnect.Sensitive=true;
				this.btnDisconnect.Visible=this.btnDisconnect.Sensitive=false;
				this.comboDriver.Sensitive=true;
				// Clears the driver type, so a new connection requires choosing one again.
				this.comboDriver.Active=-1;
				listeUsb.QueueDraw();
				
				return;
			}

			this.btnConnect.Visible=false;
			this.comboDriver.Sensitive=false;
			this.btnDisconnect.Visible=this.btnDisconnect.Sensitive=true;
			// ShowAll is needed because a driver panel may hide itself when built, as
			// DriverBoitierV1UI does.
			frmDrvChild.Child=drv.GetUI();
			frmDrvChild.ShowAll();
			listeUsb.QueueDraw();
		}
		
		
		private void EffaceDriverUI()
		{
			// Resets the buttons like the null branch of AfficheDriverUI, but leaves the embedded
			// panel and the combo box selection in place.
			this.btnConnect.Visible=true;
			this.comboDriver.Sensitive=true;
			this.btnDisconnect.Visible=this.btnDisconnect.Sensitive=false;

		}
		
		
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			this.Name = "DMX2.GestionDriversUI";
			this.WindowPosition = WindowPosition.CenterOnParent;
			
			VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = 2;
			
			vbox2 = new VBox ();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;
			
			listeUsb = new TreeView ();
			listeUsb.HeightRequest = 87;
			listeUsb.CanFocus = true;
			listeUsb.Name = "listeUsb";
			vbox2.Add (listeUsb);
			Box.BoxChild bcListe = (Box.BoxChild)vbox2 [listeUsb];
			bcListe.Position = 0;
			bcListe.Expand = false;
			
			hbox1 = new HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			
			comboDriver = ComboBox.NewText ();
			// The driver combo and both buttons start insensitive; AfficheDriverUI enables them
			// once a row is selected.
			comboDriver.Sensitive = false;
			comboDriver.Name = "comboDriver";
			hbox1.Add (comboDriver);
			Box.BoxChild bcCombo = (Box.BoxChild)hbox1 [comboDriver];
			bcCombo.Position = 0;
			
			btnDisconnect = new Button ();
			btnDisconnect.Sensitive = false;
			btnDisconnect.CanFocus = true;
			btnDisconnect.Name = "btnDisconnect";
			btnDisconnect.UseStock = true;
			btnDisconnect.UseUnderline = true;
			btnDisconnect.Label = "gtk-disconnect";
			hbox1.Add (btnDisconnect);
			Box.BoxChild bcDisconnect = (Box.BoxChild)hbox1 [btnDisconnect];
			// Both buttons are packed from the end, so they sit to the right of the combo box.
			bcDisconnect.PackType = PackType.End;
			bcDisconnect.Position = 1;
			bcDisconnect.Expand = false;
			bcDisconnect.Fill = false;
			
			btnConnect = new Button ();
			btnConnect.Sensitive = false;
			btnConnect.CanFocus = true;
			btnConnect.Name = "btnConnect";
			btnConnect.UseStock = true;
			btnConnect.UseUnderline = true;
			btnConnect.Label = "gtk-connect";
			hbox1.Add (btnConnect);
			Box.BoxChild bcConnect = (Box.BoxChild)hbox1 [btnConnect];
			bcConnect.PackType = PackType.End;
			bcConnect.Position = 2;
			bcConnect.Expand = false;
			bcConnect.Fill = false;
			
			vbox2.Add (hbox1);
			Box.BoxChild bcHbox = (Box.BoxChild)vbox2 [hbox1];
			bcHbox.Position = 1;
			bcHbox.Expand = false;
			bcHbox.Fill = false;
			
			frmDrvUI = new Frame ();
			frmDrvUI.HeightRequest = 200;
			frmDrvUI.Name = "frmDrvUI";
			frmDrvUI.ShadowType = ShadowType.In;
			
			// Alignment that fills the frame; AfficheDriverUI swaps driver panels in and out of
			// it.
			frmDrvChild = new Alignment (0f, 0f, 1f, 1f);
			frmDrvChild.Name = "frmDrvChild";
			frmDrvChild.LeftPadding = 12;
			frmDrvUI.Add (frmDrvChild);
			
			GtkLabel2 = new Label ();
			GtkLabel2.Name = "GtkLabel2";
			GtkLabel2.UseMarkup = true;
			frmDrvUI.LabelWidget = GtkLabel2;
			
			vbox2.Add (frmDrvUI);
			Box.BoxChild bcFrame = (Box.BoxChild)vbox2 [frmDrvUI];
			bcFrame.Position = 2;
			
			dialogVBox.Add (vbox2);
			Box.BoxChild bcVbox = (Box.BoxChild)dialogVBox [vbox2];
			bcVbox.Position = 0;
			
			HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = ButtonBoxStyle.End;
			
			buttonOk = new Button ();
			buttonOk.CanDefault = true;
			buttonOk.CanFocus = true;
			buttonOk.Name = "buttonOk";
			buttonOk.UseStock = true;
			buttonOk.UseUnderline = true;
			buttonOk.Label = "gtk-close";
			// Registered with a Close response, but it is the Clicked handler attached below that
			// destroys the dialog.
			this.AddActionWidget (buttonOk, ResponseType.Close);
			ButtonBox.ButtonBoxChild bcOk = (ButtonBox.ButtonBoxChild)actionArea [buttonOk];
			bcOk.Expand = false;
			bcOk.Fill = false;
			
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 488;
			this.DefaultHeight = 420;
			this.Show ();
			
			// Handlers are attached only after every widget they touch has been created.
			listeUsb.CursorChanged += new EventHandler (OnListeUsbCursorChanged);
			btnConnect.Clicked += new EventHandler (OnBtnConnectClicked);
			btnDisconnect.Clicked += new EventHandler (OnBtnDisConnectClicked);
			buttonOk.Clicked += new EventHandler (OnButtonOkClicked);
		}
	}
}
