/*
 * Shows the conduite's circuits in a modal dialog with a read-only number column and an editable
 * name column. The store holds the Circuit objects themselves, and the cell data functions read ID
 * and Name at each draw, so a rename is written straight onto the circuit. Rows are loaded once in
 * the constructor; the add button creates a circuit through the conduite and opens its name for
 * editing.
 */
using System;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Liste des circuits de la conduite : numero, nom modifiable, et ajout de circuits.
	/// </summary>
	public class GestionCircuits : Gtk.Dialog
	{
		ListStore lsCircuits = new ListStore (typeof(Circuit));
		TreeView tvCircuits;

		public GestionCircuits (Gtk.Window parent) : base ("Gestion des Circuits", parent, DialogFlags.Modal)
		{
			this.Name = "DMX2.GestionCircuits";
			this.DefaultHeight = 400;

			tvCircuits = new TreeView (lsCircuits);
			TreeViewColumn colNum = new TreeViewColumn ();
			CellRendererText cellNum = new CellRendererText ();
			colNum.Title = "Num";
			colNum.PackStart (cellNum, true);
			colNum.SetCellDataFunc (cellNum, RenderNum);
			tvCircuits.AppendColumn (colNum);

			TreeViewColumn colNom = new TreeViewColumn ();
			CellRendererText cellNom = new CellRendererText ();
			colNom.Title = "Nom";
			colNom.PackStart (cellNom, true);
			colNom.SetCellDataFunc (cellNom, RenderNom);
			cellNom.Editable = true;
			cellNom.Edited += OnNomEdited;
			tvCircuits.AppendColumn (colNom);

			ScrolledWindow sw = new ScrolledWindow ();
			sw.ShadowType = ShadowType.In;
			sw.Add (tvCircuits);
			this.VBox.Add (sw);

			Button btnAjout = new Button (Stock.Add);
			btnAjout.Clicked += OnBtnAjoutClicked;
			this.ActionArea.Add (btnAjout);
			this.AddButton (Stock.Close, ResponseType.Close);

			foreach (Circuit c in Conduite.Courante.Circuits)
				lsCircuits.AppendValues (c);
			this.ShowAll ();
		}

		void RenderNum (TreeViewColumn col, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			(cell as CellRendererText).Text = (model.GetValue (iter, 0) as Circuit).ID.ToString ();
		}

		void RenderNom (TreeViewColumn col, CellRenderer cell, TreeModel model, TreeIter iter)
		{
			(cell as CellRendererText).Text = (model.GetValue (iter, 0) as Circuit).Name;
		}

		void OnNomEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			// The edited row is found from the path string given by the renderer.
			lsCircuits.GetIter (out iter, new TreePath (args.Path));
			(lsCircuits.GetValue (iter, 0) as Circuit).Name = args.NewText;
		}

		void OnBtnAjoutClicked (object sender, EventArgs e)
		{
			TreeIter iter = lsCircuits.AppendValues (Conduite.Courante.NouveauCircuit ());
			// Columns[1] is the name column; true starts editing it at once, so the new circuit
			// can be named straight away.
			tvCircuits.SetCursor (lsCircuits.GetPath (iter), tvCircuits.Columns [1], true);
		}
	}
}
