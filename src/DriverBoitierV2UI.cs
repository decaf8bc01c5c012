/*
 * Settings panel for a second-generation box. Build lays out a title, a table with two universe
 * combos and a Valider button. The constructor then fills one ListStore with the universes of
 * Conduite.Courante.Patches, which both combos share. Pressing Valider writes the chosen universes
 * into the driver's patch1 and patch2, which CalculTrame reads when it builds the next frame. The
 * list is filled once, when the panel is built.
 */
using System;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Settings panel for a second-generation box: which universes of Conduite.Courante.Patches
	/// its two outputs carry.
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class DriverBoitierV2UI : Gtk.Bin
	{
		DriverBoitierV2 drv;

		private Gtk.VBox vbox2;
		private Gtk.Label label1;
		private Gtk.Table table1;
		private Gtk.ComboBox cbUnivers1;
		private Gtk.ComboBox cbUnivers2;
		private Gtk.Label label4;
		private Gtk.Label label6;
		private Gtk.Label label5;
		private Gtk.Label lblEtat;
		private Gtk.HBox hbox1;
		private Gtk.Button btnValider;

		/// <summary>
		/// One column holding the UniversDMX objects themselves; RenderUniversName shows their Nom.
		/// </summary>
		private ListStore lsCbUnivers = new ListStore(typeof(UniversDMX));

		public DriverBoitierV2UI (DriverBoitierV2 _drv)
		{
			drv=_drv;
			// Build must run first because it creates the combos that ConstruitCBUnivers fills.
			this.Build ();
			ConstruitCBUnivers();
		}

		/// <summary>
		/// Both combos share one list of the universes; each preselects its output's universe.
		/// </summary>
		private void ConstruitCBUnivers()
		{
			// Rows follow the order of Patches, so a row index equals the universe's index in
			// Patches, which PrepareCombo relies on.
			foreach (UniversDMX u in Conduite.Courante.Patches)
				lsCbUnivers.AppendValues(u);
			PrepareCombo(cbUnivers1, lsCbUnivers, drv.patch1);
			PrepareCombo(cbUnivers2, lsCbUnivers, drv.patch2);
		}

		/// <summary>
		/// Shows the universes of the list in the combo and selects cur (the first one when cur
		/// is not in Conduite.Courante.Patches). The V3 panel uses it too.
		/// </summary>
		internal static void PrepareCombo(ComboBox cb, ListStore ls, UniversDMX cur)
		{
			cb.Model=ls;
			CellRendererText cell = new CellRendererText();
			// Adds a new renderer on every call, so each combo is prepared once.
			cb.PackStart(cell,false);
			cb.SetCellDataFunc(cell,new CellLayoutDataFunc(RenderUniversName));
			// IndexOf gives -1 when cur is null or not in Patches, and Max turns that into row 0;
			// for example, the third universe selects row 2.
			cb.Active=Math.Max(0, Conduite.Courante.Patches.IndexOf(cur));
		}

		static void RenderUniversName(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell,Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			// The as cast yields null for a value that is not a universe, leaving the cell text
			// unchanged.
			UniversDMX u = tree_model.GetValue (iter,0) as UniversDMX;
			if (u!=null)
			{
				(cell as Gtk.CellRendererText).Text  = u.Nom;
			}
		}

		/// <summary>
		/// Writes the chosen universes into the driver; a combo with no active row leaves its
		/// output unchanged.
		/// </summary>
		protected void OnBtnValiderClicked (object sender, EventArgs e)
		{
			TreeIter iter;
			// GetActiveIter returns false when no row is active, which leaves that output as it
			// was.
			if(cbUnivers1.GetActiveIter(out iter))
			{
				drv.patch1 = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
			if(cbUnivers2.GetActiveIter(out iter))
			{
				drv.patch2 = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
		}

		protected virtual void Build ()
		{
			// Stetic setup runs before any child is added to the bin.
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			this.Name = "DMX2.DriverBoitierV2UI";

			vbox2 = new VBox ();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;

			label1 = new Label ();
			label1.Name = "label1";
			label1.LabelProp = "Driver Boitier V2";
			vbox2.Add (label1);
			Box.BoxChild bcLabel1 = (Box.BoxChild)vbox2 [label1];
			bcLabel1.Position = 0;
			bcLabel1.Expand = false;
			bcLabel1.Fill = false;

			// Three rows by two columns: row 0 holds the state label, rows 1 and 2 the two combos
			// with their labels.
			table1 = new Table (3, 2, false);
			table1.Name = "table1";
			table1.RowSpacing = 6;
			table1.ColumnSpacing = 6;

			label5 = new Label ();
			label5.Name = "label5";
			label5.LabelProp = "Etat :";
			table1.Attach (label5, 0, 1, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			lblEtat = new Label ();
			lblEtat.Name = "lblEtat";
			lblEtat.LabelProp = "Univers associés";
			table1.Attach (lblEtat, 1, 2, 0, 1, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			label4 = new Label ();
			label4.Name = "label4";
			label4.LabelProp = "Univers DMX 1 :";
			table1.Attach (label4, 0, 1, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			cbUnivers1 = new ComboBox ();
			cbUnivers1.Name = "cbUnivers1";
			table1.Attach (cbUnivers1, 1, 2, 1, 2, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			label6 = new Label ();
			label6.Name = "label6";
			label6.LabelProp = "Univers DMX 2 :";
			table1.Attach (label6, 0, 1, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			cbUnivers2 = new ComboBox ();
			cbUnivers2.Name = "cbUnivers2";
			table1.Attach (cbUnivers2, 1, 2, 2, 3, AttachOptions.Fill, AttachOptions.Fill, 0, 0);

			vbox2.Add (table1);
			Box.BoxChild bcTable = (Box.BoxChild)vbox2 [table1];
			bcTable.Position = 1;

			hbox1 = new HBox ();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			btnValider = new Button ();
			btnValider.CanFocus = true;
			btnValider.Name = "btnValider";
			btnValider.UseUnderline = true;
			btnValider.Label = "Valider";
			hbox1.Add (btnValider);
			Box.BoxChild bcValider = (Box.BoxChild)hbox1 [btnValider];
			bcValider.Position = 0;
			bcValider.Expand = false;
			bcValider.Fill = false;

			vbox2.Add (hbox1);
			Box.BoxChild bcHbox = (Box.BoxChild)vbox2 [hbox1];
			bcHbox.Position = 2;
			bcHbox.Expand = false;
			bcHbox.Fill = false;

			this.Add (vbox2);
			if (this.Child != null) {
				// The children are shown, but the panel itself stays hidden until its container
				// shows it.
				this.Child.ShowAll ();
			}
			this.Hide ();

			// Connected after the button exists.
			btnValider.Clicked += new EventHandler (OnBtnValiderClicked);
		}
	}
}
