/*
 * Edits how the current show's DMX universes map their dimmers to circuits, transfer functions and
 * two numeric parameters. Choosing a universe sets universEdite and rebuilds the dimmer list.
 * Choosing a dimmer, by spin or by list cursor, makes MajDimmerSelectione load that dimmer into
 * the editors while majencour is set. Each editor handler then writes straight into
 * universEdite.Dimmers[currDimm] and rebuilds the list. The quick-patch tab assigns dimmers to a
 * circuit by typing their numbers. A forced test light is set through AllumageForce and cleared on
 * dimmer change, universe change and dialog destruction.
 */
using System;
using System.Collections.Generic;

namespace DMX2
{
	public partial class EditionUnivers : Gtk.Dialog
	{
		/// <summary>
		/// Universe being edited. It is null until a universe is selected, and every handler that
		/// writes to it checks for null first.
		/// </summary>
		private UniversDMX universEdite;
		/// <summary>
		/// Zero-based index of the selected dimmer, always the spin value minus one. All editor
		/// handlers write to Dimmers at this index.
		/// </summary>
		private int currDimm;

		private Gtk.ListStore lsCbUnivers = new Gtk.ListStore(typeof(UniversDMX));
		private Gtk.ListStore lsCbCircuits = new Gtk.ListStore(typeof(Circuit));
		/// <summary>
		/// Column 0 holds the function's name and column 1 its enum value. Only column 0 is read
		/// back, by OnCbFTChanged.
		/// </summary>
		private Gtk.ListStore lsCbFT = new Gtk.ListStore(typeof(string),typeof(UniversDMX.FTransfer));
		/// <summary>
		/// Column 0 holds the 1-based dimmer number and column 1 the Dimmer object itself. The
		/// renderers read live fields from that object, so edits show after a rebuild or redraw.
		/// </summary>
		private Gtk.ListStore lsDimmers = new Gtk.ListStore(typeof(int),typeof(UniversDMX.Dimmer));
		private Gtk.ListStore lsCircuits = new Gtk.ListStore(typeof(Circuit));


		// constructeur
		public EditionUnivers(Gtk.Window parent)
			: base ("Edition Univers", parent,
			        Gtk.DialogFlags.DestroyWithParent)
		{
			// Must come first: the Construit methods use widgets that Build creates.
			this.Build ();
			ConstruitCBUnivers();
			ConstruitCBCircuits();
			ConstruitCBFT();
			ConstruitListeDimmer();
			ConstruitListeCircuits();
		}

		private void ConstruitCBUnivers(){
			cbUnivers.Model = lsCbUnivers;
			Gtk.CellRendererText cell = new Gtk.CellRendererText();
			cbUnivers.PackStart(cell, false);
			cbUnivers.SetCellDataFunc(cell, RenderUniversName);

			foreach (UniversDMX u in Conduite.Courante.Patches)
			{
				lsCbUnivers.AppendValues(u);
			}
			Gtk.TreeIter iter;
			// Selecting the first universe fires OnCbUniversChanged, connected at the end of
			// Build, which sets universEdite. With no patches nothing is selected and universEdite
			// stays null, which every handler below allows for.
			if (lsCbUnivers.GetIterFirst(out iter))
				cbUnivers.SetActiveIter(iter);
			// Hooked to Destroyed so that closing the dialog by any route clears the forced test
			// light.
			this.Destroyed += HandleDestroyed;
		}

		private void HandleDestroyed (object sender, EventArgs e)
		{
			if (universEdite != null)
				universEdite.AllumageForce=-1;
		}

		private void RenderUniversName (Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			// Reads the universe object stored in column 0 and shows its Nom.
			UniversDMX univ = tree_model.GetValue(iter, 0) as UniversDMX;
			if (univ != null){
				(cell as Gtk.CellRendererText).Text = univ.Nom;
			}
		}
		private void ConstruitCBCircuits(){
			cbCircuit.Model = lsCbCircuits;
			Gtk.CellRendererText cell = new Gtk.CellRendererText();
			cbCircuit.PackStart(cell, true);
			cbCircuit.SetCellDataFunc(cell, RenderCircuitName);

			// The first row holds a value that is not a Circuit. RenderCircuitName shows it as
			// "--Aucun--", and because "as Circuit" turns it into null, MajDimmerSelectione
			// matches it for an unpatched dimmer. Choosing it in OnCbCircuitChanged clears the
			// dimmer's circuit.
			lsCbCircuits.AppendValues("toto");
			foreach (Circuit c in Conduite.Courante.Circuits){
				lsCbCircuits.AppendValues(c);
			}
		}

		private void RenderCircuitName (Gtk.CellLayout cell_layout, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			Circuit cct = tree_model.GetValue(iter, 0) as Circuit;
			if (cct != null){
				(cell as Gtk.CellRendererText).Text = cct.ID+"-"+cct.Name;
			}else{
				(cell as Gtk.CellRendererText).Text = "--Aucun--";
			}
		}

		private void ConstruitCBFT(){
			Array enumv = Enum.GetValues(typeof(UniversDMX.FTransfer));
			cbFT.Model = lsCbFT;
			foreach (object v in enumv)
			{
				// One row per enum member: its ToString name for display, plus the value.
				lsCbFT.AppendValues(v.ToString(),(UniversDMX.FTransfer)v);
			}
		}

		protected void OnCbUniversChanged (object sender, EventArgs e)
		{
			Gtk.TreeIter iter;
			if (cbUnivers.GetActiveIter(out iter)){
				// The test light of the universe left is cleared too.
				if (universEdite != null)
					universEdite.AllumageForce=-1;
				universEdite = lsCbUnivers.GetValue(iter,0) as UniversDMX;
				// The list is rebuilt for the new universe before the dimmer selection is reset.
				MajListeDimmer();
				spinDimmer.Value=1;
				// Setting the spin to 1 only raises ValueChanged when the value actually changes.
				// This explicit call reloads the editors when the spin was already at 1.
				MajDimmerSelectione();
			}
		}

		protected void OnBtAddClicked (object sender, EventArgs e)
		{
			Gtk.Dialog diag = new Gtk.Dialog("Nom ?", this, Gtk.DialogFlags.Modal);
			Gtk.Entry nomUniv = new Gtk.Entry("Nouvel Univers");
			// GrabDefault on OK, together with ActivatesDefault on the entry, lets Enter confirm
			// the name.
			diag.AddButton(Gtk.Stock.Ok, Gtk.ResponseType.Ok).GrabDefault();
			diag.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);

			diag.VBox.Add(new Gtk.Label("Nom de la nouvelle Conduite :"));
			diag.VBox.Add(nomUniv);
			diag.VBox.ShowAll();
			nomUniv.ActivatesDefault=true;
			if (diag.Run() == (int)Gtk.ResponseType.Ok)
			{
				// The new universe goes into both the combo store and Patches but is not selected.
				// Any response other than OK adds nothing.
				UniversDMX unv = new UniversDMX();
				unv.Nom = nomUniv.Text;
				lsCbUnivers.AppendValues(unv);
				Conduite.Courante.Patches.Add(unv);
			}
			diag.Destroy();
		}

		protected void OnButtonCancelClicked (object sender, EventArgs e)
		{
			this.Destroy ();
		}

		private void ConstruitListeDimmer(){
			// Every column uses a cell data function rather than an attribute mapping, so the text
			// is computed from the Dimmer object each time a row is drawn.
			Gtk.TreeViewColumn colDimm = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celId = new Gtk.CellRendererText();
			colDimm.Title = "Dimmer";
			colDimm.PackStart(celId, true);
			colDimm.SetCellDataFunc(celId, RenderDimmerID);
			tvDimm.AppendColumn(colDimm);

			Gtk.TreeViewColumn colCircDimm = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celCirc = new Gtk.CellRendererText();
			colCircDimm.Title = "Circuit";
			colCircDimm.PackStart(celCirc, true);
			colCircDimm.SetCellDataFunc(celCirc, RenderDimmerCircuit);
			tvDimm.AppendColumn(colCircDimm);

			Gtk.TreeViewColumn colDimmFT = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celFT = new Gtk.CellRendererText();
			colDimmFT.Title = "Fonction";
			colDimmFT.PackEnd(celFT, true);
			colDimmFT.SetCellDataFunc(celFT, RenderDimmerFT);
			tvDimm.AppendColumn(colDimmFT);

			Gtk.TreeViewColumn colP1 = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celP1 = new Gtk.CellRendererText();
			colP1.Title = "P1";
			colP1.PackEnd(celP1, true);
			colP1.SetCellDataFunc(celP1, RenderDimmerP1);
			tvDimm.AppendColumn(colP1);

			Gtk.TreeViewColumn colP2 = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celP2 = new Gtk.CellRendererText();
			colP2.Title = "P2";
			colP2.PackEnd(celP2, true);
			colP2.SetCellDataFunc(celP2, RenderDimmerP2);
			tvDimm.AppendColumn(colP2);

			tvDimm.Model=lsDimmers;
		}

		private void MajListeDimmer(){
			// Requires universEdite to be non-null. Every dimmer is re-added with a 1-based
			// number, so index 0 appears as 1.
			lsDimmers.Clear();
			for (int i=0;i< universEdite.Dimmers.Length;i++)
			{
				UniversDMX.Dimmer dmr = universEdite.Dimmers[i];
				lsDimmers.AppendValues(i+1,dmr);
			}
			int dimm = (int)spinDimmer.Value;
			// Clearing the store drops the cursor, so it is put back on the spin's dimmer.
			tvDimm.SetCursor(new Gtk.TreePath(new int[]{dimm-1}),null,false);
			// The dimmer column of tvCircuits is computed from universEdite while drawing, so a
			// redraw is enough to show the new assignments.
			tvCircuits.QueueDraw();
		}

		private void RenderDimmerID (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			int id = (int) tree_model.GetValue(iter, 0);
			(cell as Gtk.CellRendererText).Text = id.ToString();
		}
		private void RenderDimmerCircuit (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX.Dimmer dmm = (UniversDMX.Dimmer) tree_model.GetValue(iter, 1);
			(cell as Gtk.CellRendererText).Text = dmm.circuitAssocié==null ? " - " : dmm.circuitAssocié.ID + " - " +dmm.circuitAssocié.Name;
		}
		private void RenderDimmerFT (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX.Dimmer dmm = (UniversDMX.Dimmer) tree_model.GetValue(iter, 1);
			(cell as Gtk.CellRendererText).Text = dmm.fonctionTransfert.ToString();
		}
		private void RenderDimmerP1 (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX.Dimmer dmm = (UniversDMX.Dimmer) tree_model.GetValue(iter, 1);
			(cell as Gtk.CellRendererText).Text = dmm.param1.ToString();
		}
		private void RenderDimmerP2 (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			UniversDMX.Dimmer dmm = (UniversDMX.Dimmer) tree_model.GetValue(iter, 1);
			(cell as Gtk.CellRendererText).Text = dmm.param2.ToString();
		}

		protected void OnSpinDimmerValueChanged (object sender, EventArgs e)
		{
			if (universEdite != null)
				MajDimmerSelectione();
		}
		private void MajDimmerSelectione(){
			// Stays true for the whole method, so the programmatic changes to the toggle, combos
			// and entries are ignored by their own handlers.
			majencour = true;
			int dimm = (int)spinDimmer.Value;
			// Changing dimmer always turns the forced light off and releases the toggle.
			universEdite.AllumageForce=-1;
			btAllume.Active=false;
			currDimm = dimm-1;
			tvDimm.SetCursor(new Gtk.TreePath(new int[]{currDimm}),null,false);
			Gtk.TreeIter iter;
			lsCbCircuits.GetIterFirst(out iter);
			// Searches for the row whose Circuit is the same reference as the dimmer's circuit.
			// For a dimmer with no circuit, the first row matches.
			do{
				if (lsCbCircuits.GetValue(iter,0) as Circuit == universEdite.Dimmers[currDimm].circuitAssocié) break;
			}while(lsCbCircuits.IterNext(ref iter));
			cbCircuit.SetActiveIter(iter);
			lsCbFT.GetIterFirst(out iter);
			do{
				// Function rows are matched by comparing the name string with the dimmer's
				// function name.
				if (lsCbFT.GetValue(iter,0) as string == universEdite.Dimmers[currDimm].fonctionTransfert.ToString()) break;
			}while(lsCbFT.IterNext(ref iter));
			cbFT.SetActiveIter(iter);
			txtParam1.Text = universEdite.Dimmers[currDimm].param1.ToString();
			txtParam2.Text = universEdite.Dimmers[currDimm].param2.ToString();
			majencour = false;
		}

		protected void OnTvDimmCursorChanged (object sender, EventArgs e)
		{
			// The row index is zero-based. Row 9 sets the spin to 10, and OnSpinDimmerValueChanged
			// then sets currDimm to 9.
			Gtk.TreePath[] path = tvDimm.Selection.GetSelectedRows();
			if (path.Length>0)
				spinDimmer.Value=path[0].Indices[0]+1;
		}

		protected void OnBtPatchDroitClicked (object sender, EventArgs e)
		{
			if (universEdite == null) return;
			// With 40 circuits, dimmers 1 to 40 get circuits 1 to 40 in list order, each linear
			// with parameters 100 and 500. Dimmers beyond the circuit count keep their settings,
			// and at most 512 dimmers are patched.
			int nbcircuits = Math.Min(Conduite.Courante.Circuits.Count,512);
			for (int i=0;i<nbcircuits;i++)
			{
				universEdite.Dimmers[i].circuitAssocié = Conduite.Courante.Circuits[i];
				universEdite.Dimmers[i].fonctionTransfert = UniversDMX.FTransfer.lineaire;
				universEdite.Dimmers[i].param1=100;
				universEdite.Dimmers[i].param2=500;
			}
			MajListeDimmer();
		}

		protected void OnCbCircuitChanged (object sender, EventArgs e)
		{
			// Ignore changes made by MajDimmerSelectione itself, and any with no universe.
			if (majencour || universEdite == null)
				return;
			Gtk.TreeIter iter;
			if (cbCircuit.GetActiveIter(out iter)){
				Circuit cct = lsCbCircuits.GetValue(iter,0) as Circuit;
				// The placeholder row gives null here, which unpatches the dimmer.
				universEdite.Dimmers[currDimm].circuitAssocié=cct;
				MajListeDimmer();
			}
		}

		protected void OnCbFTChanged (object sender, EventArgs e)
		{
			if (majencour || universEdite == null)
				return;

			Gtk.TreeIter iter;
			if (cbFT.GetActiveIter(out iter)){
				UniversDMX.FTransfer ft;
				// Recovers the enum value from the name in column 0.
				Enum.TryParse(lsCbFT.GetValue (iter, 0) as string, out ft);
				universEdite.Dimmers[currDimm].fonctionTransfert = ft;
				MajListeDimmer();
			}
		}
		private void ConstruitListeCircuits(){
			Gtk.TreeViewColumn colCirc = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celCirc = new Gtk.CellRendererText();
			colCirc.Title = "Circuit";
			colCirc.PackStart(celCirc, true);
			colCirc.SetCellDataFunc(celCirc, RenderCircuitsCol);
			tvCircuits.AppendColumn(colCirc);

			Gtk.TreeViewColumn colDimm = new Gtk.TreeViewColumn();
			Gtk.CellRendererText celDimm = new Gtk.CellRendererText();
			colDimm.Title = "Dimmers";
			colDimm.PackEnd(celDimm, true);
			colDimm.SetCellDataFunc(celDimm, RenderCircuitsDimmCol);
			// Only the dimmers column is editable. Finished edits go to OnDimmerListEdited.
			celDimm.Editable=true;
			celDimm.Edited+=OnDimmerListEdited;
			tvCircuits.AppendColumn(colDimm);

			tvCircuits.Model=lsCircuits;
			// Only this call fills lsCircuits, so its rows are the circuits that exist when the
			// dialog opens.
			MajListeCircuits();
		}

		private void MajListeCircuits(){
			lsCircuits.Clear();
			foreach (Circuit c in Conduite.Courante.Circuits)
			{
				lsCircuits.AppendValues(c);
			}
		}

		private void RenderCircuitsCol (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			Circuit cct = (Circuit) tree_model.GetValue(iter, 0);
			(cell as Gtk.CellRendererText).Text = cct.Name;
		}
		private void RenderCircuitsDimmCol (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
			Circuit cct = (Circuit) tree_model.GetValue(iter, 0);
			List<string> dimmlist = new List<string>();
			// parcour des dimmers pour voir s'il y est affecté (aucun sans univers)
			for (int i=0;universEdite != null && i< universEdite.Dimmers.Length;i++)
			{
				if (universEdite.Dimmers[i].circuitAssocié==cct)
					dimmlist.Add (string.Format("{0} ",i+1));
			}
			(cell as Gtk.CellRendererText).Text = string.Concat(dimmlist);
		}

		private void OnDimmerListEdited(object o, Gtk.EditedArgs args)
		{
			if (universEdite == null) return;
			Gtk.TreeIter iter;
			// The edit's path string identifies the circuit row that was edited.
			lsCircuits.GetIter(out iter, new Gtk.TreePath(args.Path));
			Circuit cct = lsCircuits.GetValue(iter,0) as Circuit;

			// "1 5.7" splits into "1", "5" and "7". Empty pieces left by repeated separators fail
			// TryParse and are skipped.
			string[] lstdimmers = args.NewText.Split(new[]{' ','.'});
			int id;

			// on reset l'affectation du circuit
			for (int i=0;i< universEdite.Dimmers.Length;i++)
			{
				if (universEdite.Dimmers[i].circuitAssocié==cct)
					universEdite.Dimmers[i].circuitAssocié=null;
			}

			// The typed list replaces the circuit's dimmers rather than adding to them. A listed
			// dimmer drops whatever circuit it had, since each dimmer holds one.
			foreach (string ls in lstdimmers)
			{
				if (Int32.TryParse(ls,out id)){
					// Converts to an index, so "5" becomes 4. Numbers below 1 or past the last
					// dimmer are ignored.
					id--;
					if (id>=0 && id < universEdite.Dimmers.Length)
						universEdite.Dimmers[id].circuitAssocié=cct;
				}
			}

			MajListeDimmer();
		}

		protected void OnBtResetClicked (object sender, EventArgs e)
		{
			if (universEdite == null) return;
			// Clears the circuit, sets linear and sets param1 to 100 on the first 512 dimmers.
			int nbdimmers = 512;
			for (int i=0;i<nbdimmers;i++)
			{
				universEdite.Dimmers[i].circuitAssocié = null;
				universEdite.Dimmers[i].fonctionTransfert = UniversDMX.FTransfer.lineaire;
				universEdite.Dimmers[i].param1=100;
			}
			MajListeDimmer();
		}
		/// <summary>
		/// True only while MajDimmerSelectione is loading the editors. Every editor handler returns
		/// early while it is set.
		/// </summary>
		bool majencour = false;

		protected void OnBtAllumeClicked (object sender, EventArgs e)
		{
			if (majencour || universEdite == null) return;
			// Stores the zero-based index, so dimmer 5 gives 4. Inactive stores -1, and the forced
			// level is 255.
			universEdite.AllumageForce=btAllume.Active ? currDimm : -1;
			universEdite.AllumageForceVal=255;
		}

		protected void OnTxtParam1Changed (object sender, EventArgs e)
		{
			if (majencour || universEdite == null) return;
			float pp;
			// Parsed with the current culture. Text that does not parse leaves the parameter
			// unchanged, and each keystroke that does parse is written immediately.
			if (float.TryParse(txtParam1.Text,out pp)){
				universEdite.Dimmers[currDimm].param1=pp;
				MajListeDimmer();
			}
		}

		protected void OnTxtParam2Changed (object sender, EventArgs e)
		{
			if (majencour || universEdite == null) return;
			float pp;
			if (float.TryParse(txtParam2.Text,out pp)){
				universEdite.Dimmers[currDimm].param2=pp;
				MajListeDimmer();
			}
		}
	}
}
