/*
 * A GTK widget for viewing and editing a macro sequencer. It shows a table of the sequencer's
 * lines, a header with the current position, elapsed time and the circuits in use, a master
 * slider, a command entry and two toolbars. Build creates and wires the widgets, then
 * ConstruitMatrice adds the columns and a store of Ligne objects. The cell renderers read those
 * objects on every redraw, and the edit handlers write back into them. Update refreshes the header
 * and slider on each call, and moves the cursor after EffetChange has flagged a line change.
 */
using System;
using System.Text;
using Gtk;
using Gdk;

namespace DMX2
{
	[System.ComponentModel.ToolboxItem(true)]
	public class SeqMacroUI : SequenceurUI
	{
		/// <summary>
		/// Set while Update pushes the sequencer's master value into the slider, so
		/// OnSeqMasterScaleValueChanged does not write that same value straight back.
		/// </summary>
		private bool updating;
		private SequenceurMacro sequenceur;
		/// <summary>
		/// One-column store of Ligne references, rebuilt whole by UpdListeEffets; renderers read
		/// the objects' fields at draw time, so in-place edits show without touching the store.
		/// </summary>
		private ListStore lsEffets;
		
		/// <summary>
		/// Raised by EffetChange and consumed by Update; cleared only in SelectionneEffet, and
		/// while set it also makes OnEffetsListeCursorChanged ignore cursor moves.
		/// </summary>
		private bool effetChange;

		private Gtk.UIManager UIManager;
		private ToggleAction closeAction;
		private Gtk.Action circuitsAction;
		private Gtk.Action goForwardAction;
		private Gtk.Action goBackAction;
		private Gtk.Action mediaPauseAction;
		private Gtk.Action mediaNextAction;
		private Gtk.Action btnAjoutLigne;
		private Gtk.Action btnRetireligne;
		private Frame frame1;
		private Alignment GtkAlignment;
		private Alignment alignment1;
		private VBox vbox2;
		private HBox hbox1;
		private VBox vbox3;
		private EventBox evBBox;
		private HBox hbox2;
		private Label posLabel;
		private Label actLabel;
		private Label timeLabel;
		private HScale seqMasterScale;
		private HBox hbox3;
		private Entry txtCommand;
		private Button btnCommand;
		private Toolbar toolbar;
		private Toolbar toolbar1;
		private ScrolledWindow scrolledwindow1;
		private TreeView effetsListe;
		private Label titreLabel;

		/// <summary>
		/// Starts true so the first Update runs FullUpdate; the circuits dialog handler raises it
		/// again.
		/// </summary>
		private bool fullUpdFlag=true;
		/// <summary>
		/// Earliest time the active-circuits label may be rebuilt; Update pushes it 500 ms ahead
		/// each time it rebuilds.
		/// </summary>
		private DateTime nextMaj=DateTime.Now;

		/// <summary>
		/// Build must run first because ConstruitMatrice and the menu helpers use widgets it
		/// creates; sequenceur is set before ConstruitMatrice because UpdListeEffets reads its
		/// lines.
		/// </summary>
		public SeqMacroUI (SequenceurMacro s):base(s)
		{
			this.Build();
			titreLabel.Text=s.Name;
			
			sequenceur=s;
			ConstruitMatrice ();
			
			// Right-click menus: the slider binds an event to the master, the frame offers
			// renaming, and the header binds next/previous line events.
			new ContextMenuHelper(
			seqMasterScale,MasterPopup);

			new ContextMenuHelper(
			frame1,RenamePopup);

			new ContextMenuHelper(
			evBBox,CompteurPopup);

		}
		
		/// <summary>
		/// Only records the change; the redraw, cursor move and position label happen in the next
		/// Update.
		/// </summary>
		public void EffetChange()
		{
			effetChange=true;
		}
		
		
		private void RenamePopup(object sender, ContextMenuEventArgs e)
		{	
			Menu popup = new Menu();
		
			MenuItem menuItem = new MenuItem ("Renommer le Sequenceur");
			menuItem.ButtonPressEvent += OnRenameItemButtonPressed;
	
			popup.Add (menuItem);
			popup.ShowAll ();
			popup.Popup();
		}
		
		/// <summary>
		/// Run blocks until the modal dialog closes; GrabDefault plus ActivatesDefault lets Enter
		/// in the entry act as Ok. Name and title change only on Ok, and the dialog is destroyed
		/// either way.
		/// </summary>
		void OnRenameItemButtonPressed(object o, ButtonPressEventArgs args)
		{
			Dialog d = new Dialog("Nouveau Nom ?", this.GetAncestor(Gtk.Window.GType) as Gtk.Window, DialogFlags.Modal);
			Gtk.Entry txtNew=new Entry(sequenceur.Name);
			d.AddButton(Gtk.Stock.Ok, ResponseType.Ok).GrabDefault ();
  			d.AddButton(Gtk.Stock.Cancel, ResponseType.Cancel);
			
			d.VBox.Add(txtNew);
			d.VBox.ShowAll ();
			
			txtNew.ActivatesDefault=true;
			if (d.Run()==(int)Gtk.ResponseType.Ok)
			{
				sequenceur.Name=txtNew.Text;
				titreLabel.Text=sequenceur.Name;
			}
			
			d.Destroy ();
		}
		
		/// <summary>
		/// Columns are appended in a fixed order that other handlers rely on:
		/// OnBtnAjoutLigneActivated starts editing Columns[1] (Nom) and OnEffetsListeCursorChanged
		/// tests for Columns[0] (Num). Every column except Num is editable.
		/// </summary>
		protected void ConstruitMatrice()
		{
			effetsListe.EnableGridLines=TreeViewGridLines.Both;
			
			TreeViewColumn column = new TreeViewColumn ();
			CellRendererText cell = new CellRendererText ();
			column.Title = "Num";
			column.PackStart (cell, true);
			column.SetCellDataFunc (cell, RenderMatriceNum);
			effetsListe.AppendColumn(column);

			TreeViewColumn column2 = new TreeViewColumn ();
			CellRendererText cell2 = new CellRendererText ();
			column2.Title="Nom";
			column2.PackStart (cell2, true);
			column2.SetCellDataFunc (cell2, RenderMatriceNom);
			cell2.Editable=true;
			cell2.Edited+=OnNomCellEdited;
			effetsListe.AppendColumn(column2);

			TreeViewColumn column3 = new TreeViewColumn ();
			CellRendererText cell3 = new CellRendererText ();
			column3.Title="Top";
			column3.PackStart (cell3, true);
			column3.SetCellDataFunc (cell3, RenderMatriceTop);
			cell3.Editable=true;
			cell3.Edited+=OnTopCellEdited;
			effetsListe.AppendColumn(column3);
			
			TreeViewColumn column4 = new TreeViewColumn ();
			CellRendererText cell4 = new CellRendererText ();
			column4.Title="Circuits";
			column4.PackStart (cell4, true);
			column4.SetCellDataFunc (cell4, RenderMatriceCircuits);
			cell4.Editable=true;
			cell4.Edited+=OnCircuitsCellEdited;
			effetsListe.AppendColumn(column4);
			
			TreeViewColumn column5 = new TreeViewColumn ();
			CellRendererText cell5 = new CellRendererText ();
			column5.Title="Valeur";
			column5.PackStart (cell5, true);
			column5.SetCellDataFunc (cell5, RenderMatriceValeur);
			cell5.Editable=true;
			cell5.Edited+=OnValeurCellEdited;
			effetsListe.AppendColumn(column5);
			
			TreeViewColumn column6 = new TreeViewColumn ();
			CellRendererText cell6 = new CellRendererText ();
			column6.Title="Temps";
			column6.PackStart (cell6, true);
			column6.SetCellDataFunc (cell6, RenderMatriceTemps);
			cell6.Editable=true;
			cell6.Edited+=OnTempsCellEdited;
			effetsListe.AppendColumn(column6);
			
			// The store holds the Ligne objects themselves rather than copies of their fields,
			// which is why the edit handlers only modify the object.
			lsEffets = new ListStore (typeof (SequenceurMacro.Ligne));
			effetsListe.Model = lsEffets;
			
			UpdListeEffets ();
			
		}
		
		/// <summary>
		/// Shows the 1-based position of the line within sequenceur.Lignes, found by IndexOf rather
		/// than from the row path, prefixed "-&gt;" when it is the current line and "* " when it is
		/// the line to follow; a line at index 2 that is both shows "-&gt;* 3".
		/// </summary>
		void RenderMatriceNum (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			// With no current Conduite the cell is left unset.
			if (Conduite.Courante==null)
				return;
			string label=string.Empty;
			
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter,0) as SequenceurMacro.Ligne;
			if (sequenceur.IndexLigneEnCours==sequenceur.Lignes.IndexOf(eff))
				label+="->";
			if (sequenceur.IndexLigneaSuivre==sequenceur.Lignes.IndexOf(eff))
				label+="* ";
				
			(cell as CellRendererText).Text=label+
				(sequenceur.Lignes.IndexOf(eff)+1).ToString();

		}

		void RenderMatriceNom (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			if (Conduite.Courante==null)
				return;
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter, 0) as SequenceurMacro.Ligne;
			(cell as CellRendererText).Text=eff.Nom;
		}
		
		/// <summary>
		/// A negative Top shows as blank; otherwise it is shown in tenths of a second, so 2500 ms
		/// shows 25.
		/// </summary>
		void RenderMatriceTop (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			if (Conduite.Courante==null)
				return;
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter, 0) as SequenceurMacro.Ligne;
			
			if(eff.Top<TimeSpan.Zero)
				(cell as CellRendererText).Text=string.Empty;
			else
				(cell as CellRendererText).Text=(eff.Top.TotalMilliseconds/100).ToString();
		}
		
		void RenderMatriceCircuits (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			if (Conduite.Courante==null)
				return;
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter, 0) as SequenceurMacro.Ligne;
			(cell as CellRendererText).Text=eff.Circuits;
		}
		
		void RenderMatriceValeur (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			if (Conduite.Courante==null)
				return;
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter, 0) as SequenceurMacro.Ligne;
			(cell as CellRendererText).Text=eff.Valeur.ToString();
		}
		
		/// <summary>
		/// Shown in tenths of a second like Top: 1500 ms shows 15.
		/// </summary>
		void RenderMatriceTemps (TreeViewColumn tree_column, CellRenderer cell, 
			TreeModel tree_model, TreeIter iter)
		{
			if (Conduite.Courante==null)
				return;
			SequenceurMacro.Ligne eff=tree_model.GetValue(iter, 0) as SequenceurMacro.Ligne;
			(cell as CellRendererText).Text=(eff.Temps.TotalMilliseconds/100).ToString();
		}

		/// <summary>
		/// Each edit handler turns the path string from the event into an iter, takes the Ligne
		/// from the store and changes it in place.
		/// </summary>
		void OnNomCellEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			lsEffets.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMacro.Ligne eff = lsEffets.GetValue (iter, 0) as SequenceurMacro.Ligne;
			eff.Nom=args.NewText;

		}
		
		/// <summary>
		/// Empty text stores TimeSpan.MinValue, which RenderMatriceTop shows blank because it is
		/// negative; integer text is read as tenths, so "25" becomes 2500 ms; any other text leaves
		/// Top unchanged.
		/// </summary>
		void OnTopCellEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			lsEffets.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMacro.Ligne eff = lsEffets.GetValue (iter, 0) as SequenceurMacro.Ligne;
			
			if (args.NewText.Length==0)
			{
				eff.Top=TimeSpan.MinValue;
				return;
			}
			int newVal;
			if (int.TryParse(args.NewText,out newVal))
			{
				eff.Top=TimeSpan.FromMilliseconds(newVal*100);
				return;
			}
		}
		
		void OnCircuitsCellEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			lsEffets.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMacro.Ligne eff = lsEffets.GetValue (iter, 0) as SequenceurMacro.Ligne;
			eff.Circuits=args.NewText;
		}
		
		
		/// <summary>
		/// Text that is not an integer is ignored; no range is enforced here.
		/// </summary>
		void OnValeurCellEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			lsEffets.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMacro.Ligne eff = lsEffets.GetValue (iter, 0) as SequenceurMacro.Ligne;
			int newVal;
			if (int.TryParse(args.NewText,out newVal))
				eff.Valeur=newVal;
		}		
		
		/// <summary>
		/// Empty text resets Temps to zero rather than to a negative marker; "15" becomes 1.5
		/// seconds; non-integer text is ignored.
		/// </summary>
		void OnTempsCellEdited (object o, EditedArgs args)
		{
			TreeIter iter;
			lsEffets.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMacro.Ligne eff = lsEffets.GetValue (iter, 0) as SequenceurMacro.Ligne;
			
			if (args.NewText.Length==0)
			{
				eff.Temps=TimeSpan.Zero;
				return;
			}
			int newVal;
			if (int.TryParse(args.NewText,out newVal))
			{
				eff.Temps=TimeSpan.FromMilliseconds(newVal*100);
				return;
			}
		}

		/// <summary>
		/// Refills the store in Lignes order, so a row's path index equals the line's index in
		/// Lignes, which IndexEffetSelectionne and the cursor code assume. Clearing drops the
		/// current selection.
		/// </summary>
		private void UpdListeEffets()
		{
			lsEffets.Clear ();
			foreach (SequenceurMacro.Ligne l in sequenceur.Lignes)
				lsEffets.AppendValues (l);
		}


        /// <summary>
        /// The event manager builds the menu of events; the one picked is bound to the sequencer's
        /// master.
        /// </summary>
        private void MasterPopup(object sender, ContextMenuEventArgs e)
		{		
			Menu menu=Conduite.Courante.EventManager.GetMenu(null,
				delegate(object o,string eventId){
					sequenceur.BindMasterEvent(eventId);
				});
			
			menu.ShowAll();
			menu.Popup();
		}

		/// <summary>
		/// Two items, each with its own event submenu, binding the picked event to next-line or
		/// previous-line on the sequencer.
		/// </summary>
		private void CompteurPopup(object sender, ContextMenuEventArgs e)
		{	
			Menu popup = new Menu();

			MenuItem menuItem = new MenuItem ("Effet Suivant");
			popup.Add (menuItem);
			
			menuItem.Submenu=Conduite.Courante.EventManager.GetMenu(null,
				delegate(object o,string eventId){
					sequenceur.BindEffetSuivantEvent(eventId);
				});

			menuItem = new MenuItem ("Effet Precedent");
			popup.Add (menuItem);
			
			menuItem.Submenu=Conduite.Courante.EventManager.GetMenu(null,
				delegate(object o,string eventId){
					sequenceur.BindEffetPrecedentEvent(eventId);
				});
			
			popup.ShowAll ();
			popup.Popup();

		}

		/// <summary>
		/// Runs FullUpdate when one is pending or the caller asks, then rewrites the time label on
		/// every call.
		/// </summary>
		public override void Update(bool full)
		{
			if (fullUpdFlag || full)
				FullUpdate();

			// The escaped dot is a literal, so both zeros are integer digits: TimeStamp 12345 ms
			// gives 123.45, rounded to 123 and shown as "12.3" seconds; 500 ms shows "0.5".
			timeLabel.LabelProp=string.Format("{0:0\\.0}",
				sequenceur.TimeStamp.TotalMilliseconds/100);


			// QueueDraw re-runs the renderers so the "->" and "*" markers move. If the current
			// index is negative, SelectionneEffet leaves the flag set and it is tried again on the
			// next Update.
			if (effetChange)
			{
				effetsListe.QueueDraw();
				SelectionneEffet(sequenceur.IndexLigneEnCours);
				posLabel.Text=string.Format("n°{0}",
					sequenceur.IndexLigneEnCours+1);

			}

			// The guard stops the slider's ValueChanged handler from echoing this value back to
			// the sequencer.
			updating=true;
			seqMasterScale.Value=sequenceur.Master;
			updating=false;

			// Lists the ID of each circuit whose raw value is above zero. A colour span opens when
			// the active state switches to active and closes when it switches back, so runs of
			// active circuits share one span: inactive 1, active 2 and 3, inactive 4 gives "1
			// <span>2 3 </span>4 ".
			if (DateTime.Now > nextMaj) {
				nextMaj = DateTime.Now.AddMilliseconds (500);
				StringBuilder stb=new StringBuilder();

				bool showSpan=false;
				foreach (Circuit c in sequenceur.Circuits)
				if (sequenceur.ValeurBruteCircuit(c)>0)
				{	
					
					if (sequenceur.EstActif(c)!=showSpan)
					{
						if (!showSpan)
						{
							stb.Append("<span foreground='#FF8888'>");
							showSpan=true;
						}
						else
						{
							stb.Append("</span>");
							showSpan=false;
						}
					}	
					stb.Append(c.ID);
					stb.Append(' ');	
				}
				
				// Closes a span left open by a trailing active circuit so the markup stays
				// balanced.
				if (showSpan)
				{
					stb.Append("</span>");
					showSpan=false;
				}
				
				actLabel.LabelProp = stb.ToString ();
			}
		}

		/// <summary>
		/// A negative index returns early without clearing effetChange; the path has a single index
		/// because the list is flat.
		/// </summary>
		private void SelectionneEffet(int index)
		{
			if (index < 0)
				return;
			TreePath p=new TreePath(new int[]{index});
			effetsListe.SetCursor(p,null, false);
			effetChange=false;
		}

		/// <summary>
		/// Modal circuit picker parented to the enclosing window; the new list is applied only on
		/// Ok, but a full update is requested either way.
		/// </summary>
		protected void OnCircuitsActionActivated(object sender, System.EventArgs e)
		{
			Gtk.Window w = this.GetAncestor(Gtk.Window.GType) as Gtk.Window;
			SelSeqCircuits ssc=new SelSeqCircuits(
				sequenceur.Circuits, w);
			
			if (ssc.Run () == (int)Gtk.ResponseType.Ok) {
				sequenceur.ChangeCircuits(ssc.GetResultList());
			}
			ssc.Destroy ();
			fullUpdFlag=true;
		}

		protected void OnCloseActionActivated(object sender, System.EventArgs e)
		{
			this.Destroy();
		}
		/// <summary>
		/// Refreshes the 1-based position label (an index of -1 shows n°0) and clears the pending
		/// flag.
		/// </summary>
		protected void FullUpdate()
		{
			fullUpdFlag=true;
			posLabel.Text=string.Format("n°{0}",
				sequenceur.IndexLigneEnCours+1);
			fullUpdFlag=false;
		}
	


		/// <summary>
		/// Index of the first selected row, or -1 when nothing is selected.
		/// </summary>
		private int IndexEffetSelectionne()
		{
			TreePath[] p=effetsListe.Selection.GetSelectedRows();
			if (p.Length==0)
				return -1;
			return effetsListe.Selection.GetSelectedRows()[0].Indices[0];
		}

		protected void OnGoForwardActionActivated (object sender, System.EventArgs e)
		{
			sequenceur.LigneSuivante();
		}

		/// <summary>
		/// Steps back by marking the previous line as the one to follow and advancing to it, so
		/// from index 3 it goes to 2; at index 0 or below it does nothing.
		/// </summary>
		protected void OnGoBackActionActivated (object sender, System.EventArgs e)
		{
			if (sequenceur.IndexLigneEnCours<=0)
				return;
			sequenceur.IndexLigneaSuivre=sequenceur.IndexLigneEnCours-1;
			sequenceur.LigneSuivante();
				
		}
		
		protected void OnMediaPauseActionActivated(object sender, System.EventArgs e)
		{
			sequenceur.Paused=!sequenceur.Paused;
		}

		/// <summary>
		/// Ignores changes made by Update itself; the cast truncates the slider value, whose upper
		/// bound is 100.
		/// </summary>
		protected void OnSeqMasterScaleValueChanged(object sender, System.EventArgs e)
		{
			if (updating)
				return;
			sequenceur.Master=(int)seqMasterScale.Value;
		}

		/// <summary>
		/// Inserts after the selected row, or at 0 when none is selected (-1 + 1). After the
		/// rebuild it puts the cursor on the new row in the Nom column with editing started; with
		/// row 2 selected the new line lands at 3.
		/// </summary>
		protected void OnBtnAjoutLigneActivated (object sender, System.EventArgs e)
		{

		    int indexSel=IndexEffetSelectionne()+1;
			sequenceur.AjoutLigne(indexSel);
			UpdListeEffets ();
			
			effetsListe.SetCursor(new Gtk.TreePath (new int[] {indexSel}), 
				effetsListe.Columns[1] , true);
				
		}

		/// <summary>
		/// Without a selection nothing is removed; otherwise the line goes and the table is rebuilt
		/// from Lignes.
		/// </summary>
		protected void OnRemoveLigneActivated(object sender, System.EventArgs e)
		{
			int indexSel=IndexEffetSelectionne();
			if (indexSel==-1)
				return;
			sequenceur.RetireLigne(indexSel);
			UpdListeEffets ();
		}

		/// <summary>
		/// Skipped while effetChange is pending, so the cursor move made by Update does not pick a
		/// line to follow; only a cursor placed in the Num column sets the line to follow.
		/// </summary>
		protected void OnEffetsListeCursorChanged (object sender, System.EventArgs e)
		{
			if (effetChange)
				return;
			TreeViewColumn tvc;
			TreePath tp;
			effetsListe.GetCursor (out tp, out tvc);
			
			if (effetsListe.Columns[0]==tvc)
				sequenceur.IndexLigneaSuivre=IndexEffetSelectionne();
		}

		/// <summary>
		/// The entry text is passed to the sequencer unchanged.
		/// </summary>
		protected void OnBtnCommandClicked(object sender, System.EventArgs e)
		{
			sequenceur.CommandDirecte(txtCommand.Text);
		}

		/// <summary>
		/// Gives the circuits label the header width minus both side labels and 50, but at least
		/// 50: a 400-wide header with labels of 80 and 70 gives 200.
		/// </summary>
		protected void OnHbox2SizeAllocated(object o,
		Gtk.SizeAllocatedArgs args){
			actLabel.SetSizeRequest(Math.Max(50,args.Allocation.Width-posLabel.Allocation.Width-timeLabel.Allocation.Width-50),-1);
		}

		/// <summary>
		/// Builds the action group, then nests the widgets: frame, alignments, vbox2 with hbox1
		/// (vbox3 holding header, master slider, command row and toolbar, plus the vertical
		/// toolbar1) above the scrolled table. Signal handlers are connected only at the end, after
		/// every widget exists.
		/// </summary>
		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer container = Stetic.BinContainer.Attach(this);
			this.UIManager = new Gtk.UIManager();
			ActionGroup group = new ActionGroup("Default");

			this.closeAction = new ToggleAction("closeAction", " ", null, "gtk-close");
			this.closeAction.ShortLabel = " ";
			group.Add(this.closeAction, null);
			this.circuitsAction = new Gtk.Action("circuitsAction", null, "Association des circuits\nau sequenceur", "circuits");
			group.Add(this.circuitsAction, null);
			this.goForwardAction = new Gtk.Action("goForwardAction", null, null, "gtk-go-forward");
			group.Add(this.goForwardAction, null);
			this.goBackAction = new Gtk.Action("goBackAction", null, null, "gtk-go-back");
			group.Add(this.goBackAction, null);
			this.mediaPauseAction = new Gtk.Action("mediaPauseAction", null, null, "gtk-media-pause");
			group.Add(this.mediaPauseAction, null);
			this.mediaNextAction = new Gtk.Action("mediaNextAction", null, null, "gtk-media-next");
			group.Add(this.mediaNextAction, null);
			this.btnAjoutLigne = new Gtk.Action("btnAjoutLigne", null, null, "gtk-add");
			group.Add(this.btnAjoutLigne, null);
			this.btnRetireligne = new Gtk.Action("btnRetireligne", null, null, "gtk-remove");
			group.Add(this.btnRetireligne, null);
			this.UIManager.InsertActionGroup(group, 0);
			this.Name = "DMX2.SeqMacroUI";

			this.frame1 = new Frame();
			this.frame1.Name = "frame1";
			this.frame1.ShadowType = ShadowType.In;

			this.GtkAlignment = new Alignment(0f, 0f, 1f, 1f);
			this.GtkAlignment.Name = "GtkAlignment";
			this.GtkAlignment.LeftPadding = 12;

			this.alignment1 = new Alignment(0.5f, 0.5f, 1f, 1f);
			this.alignment1.Name = "alignment1";

			this.vbox2 = new VBox();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;

			this.hbox1 = new HBox();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			this.vbox3 = new VBox();
			this.vbox3.Name = "vbox3";

			this.evBBox = new EventBox();
			this.evBBox.Name = "evBBox";

			this.hbox2 = new HBox();
			this.hbox2.WidthRequest = 300;
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;

			this.posLabel = new Label();
			this.posLabel.HeightRequest = 33;
			this.posLabel.Name = "posLabel";
			this.posLabel.Xpad = 15;
			this.posLabel.Xalign = 0f;
			this.posLabel.LabelProp = "<big>n° 0</big>";
			this.posLabel.UseMarkup = true;
			this.hbox2.Add(this.posLabel);
			Box.BoxChild posChild = (Box.BoxChild)this.hbox2[this.posLabel];
			posChild.Position = 0;
			posChild.Expand = false;
			posChild.Fill = false;

			this.actLabel = new Label();
			this.actLabel.Name = "actLabel";
			this.actLabel.UseMarkup = true;
			this.actLabel.Wrap = true;
			this.hbox2.Add(this.actLabel);
			Box.BoxChild actChild = (Box.BoxChild)this.hbox2[this.actLabel];
			actChild.Position = 1;
			actChild.Fill = false;

			this.timeLabel = new Label();
			this.timeLabel.HeightRequest = 33;
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Xpad = 15;
			this.timeLabel.LabelProp = "<big>00.0</big>";
			this.timeLabel.UseMarkup = true;
			this.hbox2.Add(this.timeLabel);
			Box.BoxChild timeChild = (Box.BoxChild)this.hbox2[this.timeLabel];
			timeChild.PackType = PackType.End;
			timeChild.Position = 2;
			timeChild.Expand = false;
			timeChild.Fill = false;

			this.evBBox.Add(this.hbox2);
			this.vbox3.Add(this.evBBox);
			Box.BoxChild evChild = (Box.BoxChild)this.vbox3[this.evBBox];
			evChild.Position = 0;
			evChild.Expand = false;
			evChild.Fill = false;

			this.seqMasterScale = new HScale(null);
			this.seqMasterScale.CanFocus = true;
			this.seqMasterScale.Name = "seqMasterScale";
			this.seqMasterScale.Adjustment.Upper = 100;
			this.seqMasterScale.Adjustment.PageIncrement = 10;
			this.seqMasterScale.Adjustment.StepIncrement = 1;
			this.seqMasterScale.Adjustment.Value = 100;
			this.seqMasterScale.DrawValue = true;
			this.seqMasterScale.Digits = 0;
			this.seqMasterScale.ValuePos = PositionType.Right;
			this.vbox3.Add(this.seqMasterScale);
			Box.BoxChild scaleChild = (Box.BoxChild)this.vbox3[this.seqMasterScale];
			scaleChild.Position = 1;
			scaleChild.Expand = false;
			scaleChild.Fill = false;

			this.hbox3 = new HBox();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			this.txtCommand = new Entry();
			this.txtCommand.CanFocus = true;
			this.txtCommand.Name = "txtCommand";
			this.txtCommand.IsEditable = true;
			this.txtCommand.InvisibleChar = '●';
			this.hbox3.Add(this.txtCommand);
			Box.BoxChild cmdChild = (Box.BoxChild)this.hbox3[this.txtCommand];
			cmdChild.Position = 0;

			this.btnCommand = new Button();
			this.btnCommand.CanFocus = true;
			this.btnCommand.Name = "btnCommand";
			this.btnCommand.UseUnderline = true;
			Alignment btnAlign = new Alignment(0.5f, 0.5f, 0f, 0f);
			HBox btnBox = new HBox();
			btnBox.Spacing = 2;
			Gtk.Image btnImage = new Gtk.Image();
			btnImage.Pixbuf = Stetic.IconLoader.LoadIcon(this, "gtk-ok", IconSize.Menu);
			btnBox.Add(btnImage);
			Label btnLabel = new Label();
			btnLabel.LabelProp = "Ok";
			btnLabel.UseUnderline = true;
			btnBox.Add(btnLabel);
			btnAlign.Add(btnBox);
			this.btnCommand.Add(btnAlign);
			this.hbox3.Add(this.btnCommand);
			Box.BoxChild btnChild = (Box.BoxChild)this.hbox3[this.btnCommand];
			btnChild.Position = 1;
			btnChild.Expand = false;
			btnChild.Fill = false;

			this.vbox3.Add(this.hbox3);
			Box.BoxChild hbox3Child = (Box.BoxChild)this.vbox3[this.hbox3];
			hbox3Child.Position = 2;
			hbox3Child.Expand = false;
			hbox3Child.Fill = false;

			// Toolbar items refer to actions by name, so these names must match those added to the
			// group above.
			this.UIManager.AddUiFromString("<ui><toolbar name='toolbar'><toolitem name='goForwardAction' action='goForwardAction'/><toolitem name='goBackAction' action='goBackAction'/><toolitem name='mediaPauseAction' action='mediaPauseAction'/><toolitem name='btnAjoutLigne' action='btnAjoutLigne'/><toolitem name='btnRetireligne' action='btnRetireligne'/></toolbar></ui>");
			this.toolbar = (Toolbar)this.UIManager.GetWidget("/toolbar");
			this.toolbar.Name = "toolbar";
			this.toolbar.ShowArrow = false;
			this.toolbar.ToolbarStyle = ToolbarStyle.Icons;
			this.toolbar.IconSize = IconSize.SmallToolbar;
			this.vbox3.Add(this.toolbar);
			Box.BoxChild toolbarChild = (Box.BoxChild)this.vbox3[this.toolbar];
			toolbarChild.Position = 3;
			toolbarChild.Expand = false;
			toolbarChild.Fill = false;

			this.hbox1.Add(this.vbox3);
			Box.BoxChild vbox3Child = (Box.BoxChild)this.hbox1[this.vbox3];
			vbox3Child.Position = 0;

			this.UIManager.AddUiFromString("<ui><toolbar name='toolbar1'><toolitem name='closeAction' action='closeAction'/><toolitem name='circuitsAction' action='circuitsAction'/></toolbar></ui>");
			this.toolbar1 = (Toolbar)this.UIManager.GetWidget("/toolbar1");
			this.toolbar1.Name = "toolbar1";
			this.toolbar1.Orientation = Orientation.Vertical;
			this.toolbar1.ShowArrow = false;
			this.toolbar1.ToolbarStyle = ToolbarStyle.Icons;
			this.toolbar1.IconSize = IconSize.SmallToolbar;
			this.hbox1.Add(this.toolbar1);
			Box.BoxChild toolbar1Child = (Box.BoxChild)this.hbox1[this.toolbar1];
			toolbar1Child.PackType = PackType.End;
			toolbar1Child.Position = 1;
			toolbar1Child.Expand = false;
			toolbar1Child.Fill = false;

			this.vbox2.Add(this.hbox1);
			Box.BoxChild hbox1Child = (Box.BoxChild)this.vbox2[this.hbox1];
			hbox1Child.Position = 0;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;

			this.scrolledwindow1 = new ScrolledWindow();
			this.scrolledwindow1.CanFocus = true;
			this.scrolledwindow1.Name = "scrolledwindow1";
			this.scrolledwindow1.ShadowType = ShadowType.In;

			this.effetsListe = new TreeView();
			this.effetsListe.CanFocus = true;
			this.effetsListe.Name = "effetsListe";
			this.effetsListe.RulesHint = true;
			this.scrolledwindow1.Add(this.effetsListe);
			this.vbox2.Add(this.scrolledwindow1);
			Box.BoxChild scrollChild = (Box.BoxChild)this.vbox2[this.scrolledwindow1];
			scrollChild.Position = 1;

			this.alignment1.Add(this.vbox2);
			this.GtkAlignment.Add(this.alignment1);
			this.frame1.Add(this.GtkAlignment);

			this.titreLabel = new Label();
			this.titreLabel.Name = "titreLabel";
			this.titreLabel.LabelProp = "Séquenceur Macro";
			this.titreLabel.UseMarkup = true;
			this.frame1.LabelWidget = this.titreLabel;
			this.Add(this.frame1);
			// Children are shown but the widget itself is hidden, leaving its visibility to
			// whoever adds it.
			if (this.Child != null)
				this.Child.ShowAll();
			container.SetUiManager(this.UIManager);
			this.Hide();

			this.closeAction.Activated += OnCloseActionActivated;
			this.circuitsAction.Activated += OnCircuitsActionActivated;
			this.goForwardAction.Activated += OnGoForwardActionActivated;
			this.goBackAction.Activated += OnGoBackActionActivated;
			this.mediaPauseAction.Activated += OnMediaPauseActionActivated;
			this.btnAjoutLigne.Activated += OnBtnAjoutLigneActivated;
			this.btnRetireligne.Activated += OnRemoveLigneActivated;
			this.hbox2.SizeAllocated += OnHbox2SizeAllocated;
			this.seqMasterScale.ValueChanged += OnSeqMasterScaleValueChanged;
			this.btnCommand.Clicked += OnBtnCommandClicked;
			this.effetsListe.CursorChanged += OnEffetsListeCursorChanged;
		}

	}
}
