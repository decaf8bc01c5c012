using System;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Settings panel for a third-generation box. Each control writes straight into the driver,
	/// which sends the parameters to the box between two frames.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class DriverBoitierV3UI : Gtk.Bin
	{
		DriverBoitierV3 drv;

		private Gtk.VBox vbox2;
		private Gtk.Label label1;
		private Gtk.Table table1;
		private Gtk.ComboBox cbUnivers;
		private Gtk.SpinButton spinBreak;
		private Gtk.SpinButton spinMab;
		private Gtk.SpinButton spinCircuits;
		private Gtk.SpinButton spinDmxInterval;
		private Gtk.SpinButton spinUsbRefresh;
		private Gtk.CheckButton chkMerge;
		private Gtk.CheckButton chkSync;
		private Gtk.HBox hbox1;
		private Gtk.Button btnReInit;

		private ListStore lsCbUnivers = new ListStore(typeof(UniversDMX));

		public DriverBoitierV3UI (DriverBoitierV3 _drv)
		{
			drv=_drv;
			this.Build ();
			ConstruitCBUnivers();
			spinBreak.Value = drv.Break;
			spinMab.Value = drv.Mab;
			spinCircuits.Value = drv.NbCircuits;
			spinDmxInterval.Value = drv.DmxInterval;
			spinUsbRefresh.Value = drv.UsbRefresh;
			chkMerge.Active = drv.Merge;
			chkSync.Active = drv.Sync;
			// Handlers come after the initial values, so showing the panel changes nothing.
			cbUnivers.Changed += new EventHandler (OnCbUniversChanged);
			spinBreak.ValueChanged += delegate { drv.Break = spinBreak.ValueAsInt; };
			spinMab.ValueChanged += delegate { drv.Mab = spinMab.ValueAsInt; };
			spinCircuits.ValueChanged += delegate { drv.NbCircuits = spinCircuits.ValueAsInt; };
			spinDmxInterval.ValueChanged += delegate { drv.DmxInterval = (byte)spinDmxInterval.ValueAsInt; };
			spinUsbRefresh.ValueChanged += delegate { drv.UsbRefresh = spinUsbRefresh.ValueAsInt; };
			chkMerge.Toggled += delegate { drv.Merge = chkMerge.Active; };
			chkSync.Toggled += delegate { drv.Sync = chkSync.Active; };
			btnReInit.Clicked += delegate { drv.ReInit(); };
		}

		private void ConstruitCBUnivers()
		{
			cbUnivers.Model=lsCbUnivers;
			CellRendererText cell = new CellRendererText();
			cbUnivers.PackStart(cell,false);
			cbUnivers.SetCellDataFunc(cell,new CellLayoutDataFunc(RenderUniversName));

			int curInt=0;
			int cpt=0;
			foreach (UniversDMX u in Conduite.Courante.Patches)
			{
				lsCbUnivers.AppendValues(u);
				if(u==drv.patch1)
				{
					curInt=cpt;
				}
				cpt++;
			}
			cbUnivers.Active=curInt;
		}

		private void RenderUniversName(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell,Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX u = tree_model.GetValue (iter,0) as UniversDMX;
			if (u!=null)
			{
				(cell as Gtk.CellRendererText).Text  = u.Nom;
			}
		}

		protected void OnCbUniversChanged (object sender, EventArgs e)
		{
			TreeIter iter;
			if(cbUnivers.GetActiveIter(out iter))
			{
				drv.patch1 = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
		}

		/// <summary>
		/// Adds one "label : control" row to the table.
		/// </summary>
		void Ligne (uint row, string texte, Widget w)
		{
			Label l = new Label (texte);
			l.Xalign = 0f;
			table1.Attach (l, 0, 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			table1.Attach (w, 1, 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
		}

		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			this.Name = "DMX2.DriverBoitierV3UI";

			vbox2 = new VBox ();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;

			label1 = new Label ();
			label1.Name = "label1";
			label1.LabelProp = "Driver Boitier V3";
			vbox2.Add (label1);
			Box.BoxChild bcLabel1 = (Box.BoxChild)vbox2 [label1];
			bcLabel1.Position = 0;
			bcLabel1.Expand = false;
			bcLabel1.Fill = false;

			table1 = new Table (8, 2, false);
			table1.Name = "table1";
			table1.RowSpacing = 6;
			table1.ColumnSpacing = 6;

			cbUnivers = new ComboBox ();
			cbUnivers.Name = "cbUnivers";
			Ligne (0, "Univers DMX :", cbUnivers);
			// Break and Mab go to the box as one byte each; the circuit count as pairs.
			spinBreak = new SpinButton (0, 255, 1);
			spinBreak.Name = "spinBreak";
			Ligne (1, "Break :", spinBreak);
			spinMab = new SpinButton (0, 255, 1);
			spinMab.Name = "spinMab";
			Ligne (2, "Mab :", spinMab);
			spinCircuits = new SpinButton (2, 512, 2);
			spinCircuits.Name = "spinCircuits";
			Ligne (3, "Nb circuits :", spinCircuits);
			spinDmxInterval = new SpinButton (0, 255, 1);
			spinDmxInterval.Name = "spinDmxInterval";
			Ligne (4, "Intervalle DMX :", spinDmxInterval);
			spinUsbRefresh = new SpinButton (1, 1000, 1);
			spinUsbRefresh.Name = "spinUsbRefresh";
			Ligne (5, "Rafraichissement USB (ms) :", spinUsbRefresh);
			chkMerge = new CheckButton ("Merge");
			chkMerge.Name = "chkMerge";
			Ligne (6, "Entrée DMX :", chkMerge);
			chkSync = new CheckButton ("Sync");
			chkSync.Name = "chkSync";
			Ligne (7, "Synchronisation :", chkSync);

			vbox2.Add (table1);
			Box.BoxChild bcTable = (Box.BoxChild)vbox2 [table1];
			bcTable.Position = 1;

			hbox1 = new HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			btnReInit = new Button ();
			btnReInit.CanFocus = true;
			btnReInit.Name = "btnReInit";
			btnReInit.UseUnderline = true;
			btnReInit.Label = "Réinitialiser le boitier";
			hbox1.Add (btnReInit);
			Box.BoxChild bcReInit = (Box.BoxChild)hbox1 [btnReInit];
			bcReInit.Position = 0;
			bcReInit.Expand = false;
			bcReInit.Fill = false;

			vbox2.Add (hbox1);
			Box.BoxChild bcHbox = (Box.BoxChild)vbox2 [hbox1];
			bcHbox.Position = 2;
			bcHbox.Expand = false;
			bcHbox.Fill = false;

			this.Add (vbox2);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.Hide ();
		}
	}
}
