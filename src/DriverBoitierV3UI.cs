/*
 * Builds a settings panel in a four-by-four table, fills each control from the driver's current
 * values and only then hooks the change handlers, so each later user edit sets one driver
 * property. Build must run first, because every control field stays null until it creates them.
 * The universe combo lists the current conduite's patches and is prepared by the shared helper in
 * DriverBoitierV2UI, with drv.patch1 passed as the selection.
 */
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
		/// <summary>
		/// Driver read for the initial values and written by every handler; it is set before Build
		/// so that ConstruitCBUnivers and the handlers can reach it.
		/// </summary>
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

		/// <summary>
		/// Single column holding UniversDMX objects; OnCbUniversChanged reads the active row back
		/// from column 0.
		/// </summary>
		private ListStore lsCbUnivers = new ListStore(typeof(UniversDMX));

		public DriverBoitierV3UI (DriverBoitierV3 _drv)
		{
			drv=_drv;
			this.Build ();
			// Filled before the Changed handler is attached, so setting up the list does not write
			// drv.patch1.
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
			// The byte cast cannot overflow because spinDmxInterval is limited to 0-255.
			spinDmxInterval.ValueChanged += delegate { drv.DmxInterval = (byte)spinDmxInterval.ValueAsInt; };
			spinUsbRefresh.ValueChanged += delegate { drv.UsbRefresh = spinUsbRefresh.ValueAsInt; };
			chkMerge.Toggled += delegate { drv.Merge = chkMerge.Active; };
			chkSync.Toggled += delegate { drv.Sync = chkSync.Active; };
			btnReInit.Clicked += delegate { drv.ReInit(); };
		}

		private void ConstruitCBUnivers()
		{
			foreach (UniversDMX u in Conduite.Courante.Patches)
				lsCbUnivers.AppendValues(u);
			DriverBoitierV2UI.PrepareCombo(cbUnivers, lsCbUnivers, drv.patch1);
		}

		protected void OnCbUniversChanged (object sender, EventArgs e)
		{
			TreeIter iter;
			// False when no row is active; drv.patch1 then keeps its value.
			if(cbUnivers.GetActiveIter(out iter))
			{
				drv.patch1 = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
		}

		/// <summary>
		/// Puts a "label :" and its control in the given row, in the left or right pair of columns
		/// (the panel must fit the driver frame's 200 pixels).
		/// </summary>
		void Place (uint col, uint row, string texte, Widget w)
		{
			// With a null text, column col stays empty and only the control is placed, as is done
			// for the check-button box and the reset button.
			if (texte != null) {
				Label l = new Label (texte);
				l.Xalign = 0f;
				table1.Attach (l, col, col + 1, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
			}
			// The control takes the column to the right of its label: Place(2, 1, "Mab :",
			// spinMab) puts the label in column 2 and the spin button in column 3. Fill without
			// Expand sizes the columns to their content.
			table1.Attach (w, col + 1, col + 2, row, row + 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);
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

			table1 = new Table (4, 4, false);
			table1.Name = "table1";
			table1.RowSpacing = 4;
			table1.ColumnSpacing = 6;

			cbUnivers = new ComboBox ();
			cbUnivers.Name = "cbUnivers";
			Place (0, 0, "Univers DMX :", cbUnivers);
			hbox1 = new HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;
			chkMerge = new CheckButton ("Merge");
			chkMerge.Name = "chkMerge";
			hbox1.PackStart (chkMerge, false, false, 0);
			chkSync = new CheckButton ("Sync");
			chkSync.Name = "chkSync";
			hbox1.PackStart (chkSync, false, false, 0);
			Place (2, 0, null, hbox1);
			// Break and Mab go to the box as one byte each, the circuit count as pairs.
			spinBreak = new SpinButton (0, 255, 1);
			spinBreak.Name = "spinBreak";
			Place (0, 1, "Break :", spinBreak);
			spinMab = new SpinButton (0, 255, 1);
			spinMab.Name = "spinMab";
			Place (2, 1, "Mab :", spinMab);
			// A step of 2 keeps the arrow buttons on even circuit counts, from 2 up to 512.
			spinCircuits = new SpinButton (2, 512, 2);
			spinCircuits.Name = "spinCircuits";
			Place (0, 2, "Circuits :", spinCircuits);
			spinDmxInterval = new SpinButton (0, 255, 1);
			spinDmxInterval.Name = "spinDmxInterval";
			Place (2, 2, "Intervalle :", spinDmxInterval);
			spinUsbRefresh = new SpinButton (1, 1000, 1);
			spinUsbRefresh.Name = "spinUsbRefresh";
			Place (0, 3, "USB (ms) :", spinUsbRefresh);

			btnReInit = new Button ();
			btnReInit.CanFocus = true;
			btnReInit.Name = "btnReInit";
			btnReInit.UseUnderline = true;
			btnReInit.Label = "Réinitialiser";
			Place (2, 3, null, btnReInit);

			vbox2.Add (table1);
			Box.BoxChild bcTable = (Box.BoxChild)vbox2 [table1];
			bcTable.Position = 1;

			this.Add (vbox2);
			// ShowAll makes every child widget visible, then the panel itself is hidden, so it
			// appears only when its container shows it.
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.Hide ();
		}
	}
}
