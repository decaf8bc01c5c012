/*
 * Builds a small GTK panel that lets the user choose which DMX universe a DriverBoitierV1 driver
 * is bound to. The constructor keeps the driver, lays out the widgets in Build, then fills the
 * combo box from Conduite.Courante.Patches with the driver's current patch preselected. Each row
 * stores the UniversDMX object itself, and RenderUniversName draws it from its Nom. Pressing
 * Valider writes the selected universe back to the driver's patch field.
 */
using System;
using Gtk;

namespace DMX2
{
	[System.ComponentModel.ToolboxItem(true)]
	public class DriverBoitierV1UI : Gtk.Bin
	{
		/// <summary>
		/// Driver edited by this panel; its patch field is read to preselect a row and is
		/// overwritten by the handlers.
		/// </summary>
		DriverBoitierV1 drv;

		private Gtk.VBox vbox2;
		private Gtk.Label label1;
		private Gtk.Table table1;
		private Gtk.ComboBox cbUnivers;
		private Gtk.Label label4;
		private Gtk.Label label5;
		private Gtk.Label lblEtat;
		private Gtk.HBox hbox1;
		private Gtk.Button btnValider;

		/// <summary>
		/// Single-column store holding UniversDMX objects rather than their names, so the chosen
		/// row can be assigned straight to the driver.
		/// </summary>
		private ListStore lsCbUnivers = new ListStore(typeof(UniversDMX));
		
		public DriverBoitierV1UI (DriverBoitierV1 _drv)
		{
			drv=_drv;
			// Build must run first because it creates cbUnivers, which ConstruitCBUnivers
			// dereferences.
			this.Build ();
			ConstruitCBUnivers();
		}
		
		
		private void ConstruitCBUnivers()
		{
			cbUnivers.Model=lsCbUnivers;
			CellRendererText cell = new CellRendererText();
			
			
			cbUnivers.PackStart(cell,false);
			// The store holds objects, not strings, so this data function supplies the visible
			// text for each row.
			cbUnivers.SetCellDataFunc(cell,new CellLayoutDataFunc(RenderUniversName));
			
			// curInt ends as the index of the driver's current patch. With patches [A, B, C] and
			// patch B, cpt is 1 at B, so curInt becomes 1. If the patch is not in the list, curInt
			// stays 0 and the first universe is selected.
			int curInt=0;
			int cpt=0;
			foreach (UniversDMX u in Conduite.Courante.Patches)
			{
				lsCbUnivers.AppendValues(u);
				
				if(u==drv.patch)
				{
					curInt=cpt;
				}
				cpt++;
			}
			
			TreeIter iter;
			// With an empty patch list there is no first row, so nothing is selected here.
			if (lsCbUnivers.GetIterFirst(out iter))
				cbUnivers.SetActiveIter(iter);
			
			cbUnivers.Active=curInt;
		}		
		
		private void RenderUniversName(Gtk.CellLayout cell_layout, Gtk.CellRenderer cell,Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX u = tree_model.GetValue (iter,0) as UniversDMX;
			// Rows whose value is not a UniversDMX leave the cell text untouched.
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
				// Sets the driver's patch to the active row's universe; with no active row the
				// patch keeps its old value.
				drv.patch = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
		}
		
		protected void OnBtnValiderClicked (object sender, EventArgs e)
		{
			TreeIter iter;
			// Commits the selection: the object in column 0 of the active row becomes the driver's
			// patch, and nothing changes when no row is active.
			if(cbUnivers.GetActiveIter(out iter))
			{
				drv.patch = lsCbUnivers.GetValue(iter,0) as UniversDMX;
			}
		}

		
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			Stetic.BinContainer.Attach (this);
			this.Name = "DMX2.DriverBoitierV1UI";
			
			vbox2 = new VBox ();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;
			
			label1 = new Label ();
			label1.Name = "label1";
			label1.LabelProp = "Driver Boitier V1";
			vbox2.Add (label1);
			Box.BoxChild bcLabel1 = (Box.BoxChild)vbox2 [label1];
			bcLabel1.Position = 0;
			bcLabel1.Expand = false;
			bcLabel1.Fill = false;
			
			// Three rows by two columns. Row 0 holds the Etat label and lblEtat, row 1 holds the
			// universe label and combo box, and row 2 stays empty. Attach values left unset
			// default to row 0, column 0.
			table1 = new Table (3, 2, false);
			table1.Name = "table1";
			table1.RowSpacing = 6;
			table1.ColumnSpacing = 6;
			
			cbUnivers = new ComboBox ();
			cbUnivers.Name = "cbUnivers";
			table1.Add (cbUnivers);
			Table.TableChild tcUnivers = (Table.TableChild)table1 [cbUnivers];
			tcUnivers.TopAttach = 1;
			tcUnivers.BottomAttach = 2;
			tcUnivers.LeftAttach = 1;
			tcUnivers.RightAttach = 2;
			tcUnivers.XOptions = AttachOptions.Fill;
			tcUnivers.YOptions = AttachOptions.Fill;
			
			label4 = new Label ();
			label4.Name = "label4";
			label4.LabelProp = "Univers DMX :";
			table1.Add (label4);
			Table.TableChild tcLabel4 = (Table.TableChild)table1 [label4];
			tcLabel4.TopAttach = 1;
			tcLabel4.BottomAttach = 2;
			tcLabel4.XOptions = AttachOptions.Fill;
			tcLabel4.YOptions = AttachOptions.Fill;
			
			label5 = new Label ();
			label5.Name = "label5";
			label5.LabelProp = "Etat :";
			table1.Add (label5);
			Table.TableChild tcLabel5 = (Table.TableChild)table1 [label5];
			tcLabel5.XOptions = AttachOptions.Fill;
			tcLabel5.YOptions = AttachOptions.Fill;
			
			lblEtat = new Label ();
			lblEtat.Name = "lblEtat";
			lblEtat.LabelProp = "Univer associé";
			table1.Add (lblEtat);
			Table.TableChild tcEtat = (Table.TableChild)table1 [lblEtat];
			tcEtat.LeftAttach = 1;
			tcEtat.RightAttach = 2;
			tcEtat.XOptions = AttachOptions.Fill;
			tcEtat.YOptions = AttachOptions.Fill;
			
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
			bcValider.Position = 1;
			bcValider.Expand = false;
			bcValider.Fill = false;
			
			vbox2.Add (hbox1);
			Box.BoxChild bcHbox = (Box.BoxChild)vbox2 [hbox1];
			bcHbox.Position = 2;
			bcHbox.Expand = false;
			bcHbox.Fill = false;
			
			this.Add (vbox2);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			// Children are shown but the panel itself is hidden, so it only appears once its
			// container shows it.
			this.Hide ();
			
			// Valider's click runs OnBtnValiderClicked, which commits the combo box selection to
			// the driver.
			btnValider.Clicked += new EventHandler (OnBtnValiderClicked);
		}
	}
}
