/*
 * Builds and drives a GTK panel for one linear sequencer. The panel has an editable list of
 * effects, a master slider, two progress bars, toolbars, and one vertical fader per circuit placed
 * by coordinates in a Fixed area. Update pulls state from the sequencer: it rebuilds the fader
 * area when a rebuild is flagged or asked for, then refreshes fader values, styles, timers and the
 * list selection. Fader and master moves push values back to the sequencer, except while
 * UpdateValues is writing them, which the `updating` flag marks. Toolbar actions change the
 * sequencer's effect list, then rebuild the list store and call Update(false). Durations and
 * transitions are shown and typed in tenths of a second.
 */
using System;
using Gtk;
using System.Collections.Generic;
using System.ComponentModel;

namespace DMX2
{
	[ToolboxItem(true)]
	public class SeqLinUI : SequenceurUI
	{
		/// <summary>
		/// Same object handed to the base constructor; every read and write of sequencer state in
		/// this panel goes through it.
		/// </summary>
		private SequenceurLineaire sequenceur;
		/// <summary>
		/// One-column store holding the Effet objects themselves; the render functions read their
		/// fields at draw time, so the store only needs rebuilding when the list's order or
		/// membership changes.
		/// </summary>
		private ListStore lsEffets;
		private TreeViewColumn nomCol;
		/// <summary>
		/// Set by EffetChange and after list edits; Update consumes it by moving the list cursor to
		/// the current effect, and only SelectionneEffet clears it.
		/// </summary>
		private bool effetChange;
		/// <summary>
		/// Width of zoneWid at the last layout; size allocations with an unchanged width do not
		/// trigger a rebuild.
		/// </summary>
		private int lastKnownWidth;
		/// <summary>
		/// Starts true so the first Update builds the faders; FullUpdate also holds it true while
		/// running, so allocations caused by the rebuild itself are ignored.
		/// </summary>
		private bool fullUpdFlag = true;
		/// <summary>
		/// True only inside UpdateValues, so ValueChanged handlers do not write programmatic values
		/// back to the sequencer.
		/// </summary>
		private bool updating;
		/// <summary>
		/// Fader per circuit; FullUpdate clears and refills it, and UpdateValues iterates its keys.
		/// </summary>
		private Dictionary<Circuit, Gtk.VScale> tirettes = new Dictionary<Circuit, Gtk.VScale>();
		/// <summary>
		/// Last widget name applied to each circuit's fader, so UpdateValues renames only when the
		/// state changes.
		/// </summary>
		private Dictionary<Circuit, string> tirettesNames = new Dictionary<Circuit, string>();
		/// <summary>
		/// Keys into each fader's Data: this one holds its Circuit, labKey holds the value label
		/// shown above it.
		/// </summary>
		private object circuitKey = new object();
		private object labKey = new object();
		/// <summary>
		/// A single helper attached to every fader; TirettePopup tells the faders apart through the
		/// circuit stored in the widget's Data.
		/// </summary>
		private ContextMenuHelper tirettesContextHelper = new ContextMenuHelper();

		private Gtk.UIManager UIManager;
		private Gtk.Action goBackAction;
		private Gtk.Action goForwardAction;
		private Gtk.Action applyAction;
		private Gtk.Action mediaPauseAction;
		private Gtk.Action mediaNextAction;
		private Gtk.Action saveAction;
		private Gtk.Action saveAfterAction;
		private Gtk.Action deleteAction;
		private Gtk.Action moveUpAction;
		private Gtk.Action moveDownAction;
		private Gtk.Action circuitsAction;
		private Gtk.Action closeAction;
		private Gtk.ToggleAction pourcentBtn;
		private Gtk.Frame frame1;
		private Gtk.Alignment GtkAlignment;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.VBox vbox4;
		private Gtk.EventBox evBBox;
		private Gtk.HBox hbox2;
		private Gtk.Label posLabel;
		private Gtk.Label timeLabel;
		private Gtk.HScale seqMasterScale;
		private Gtk.ProgressBar pbTrans;
		private Gtk.ProgressBar pbDuree;
		private Gtk.Toolbar toolbar1;
		private Gtk.Toolbar toolbar2;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.TreeView effetsListe;
		private Gtk.Toolbar toolbar3;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		private Gtk.Fixed zoneWid;
		private Gtk.Label titreLabel;
		
		/// <summary>
		/// Build must run first because every widget used below is created there.
		/// </summary>
		public SeqLinUI(SequenceurLineaire s) : base(s)
		{
			this.Build();
			titreLabel.Text = s.Name;
			sequenceur = s;
			tirettesContextHelper.ContextMenu += TirettePopup;
			new ContextMenuHelper(seqMasterScale, MasterPopup);
			new ContextMenuHelper(evBBox, CompteurPopup);
			new ContextMenuHelper(frame1, RenamePopup);
			
			TreeViewColumn colNum = new TreeViewColumn();
			nomCol = new TreeViewColumn();
			TreeViewColumn colDuree = new TreeViewColumn();
			TreeViewColumn colTrans = new TreeViewColumn();

			colNum.Title = "N°";
			nomCol.Title = "Effet";
			colDuree.Title = "Duree";
			colTrans.Title = "Transition";
			
			CellRendererText cellNum = new CellRendererText();
			CellRendererText cellNom = new CellRendererText();
			CellRendererText cellDuree = new CellRendererText();
			CellRendererText cellTrans = new CellRendererText();
			
			colNum.PackEnd(cellNum, true);
			nomCol.PackStart(cellNom, true);
			colDuree.PackEnd(cellDuree, true);
			colTrans.PackEnd(cellTrans, true);
			
			colNum.SetCellDataFunc(cellNum, new Gtk.TreeCellDataFunc(RenderNum));
			nomCol.SetCellDataFunc(cellNom, new Gtk.TreeCellDataFunc(RenderNom));
			colDuree.SetCellDataFunc(cellDuree, new Gtk.TreeCellDataFunc(RenderDuree));
			colTrans.SetCellDataFunc(cellTrans, new Gtk.TreeCellDataFunc(RenderTrans));
			
			nomCol.MinWidth = 150;
			nomCol.Expand = true;
			
			colDuree.MaxWidth = 50;
			colTrans.MaxWidth = 50;
			
			// Columns are shown as number, name, transition, duration, whatever order they were
			// created in.
			effetsListe.AppendColumn(colNum);
			effetsListe.AppendColumn(nomCol);
			effetsListe.AppendColumn(colTrans);
			effetsListe.AppendColumn(colDuree);
			
			lsEffets = new ListStore ( typeof (SequenceurLineaire.Effet) );
			effetsListe.Model = lsEffets;
			
			cellNom.Editable = true;
			cellDuree.Editable = true;
			cellTrans.Editable = true;
			
			cellNom.Edited += EditNom;
			cellDuree.Edited += EditDuree;
			cellTrans.Edited += EditTrans;
			
			// Fills the list once; the fader area waits for the first Update because fullUpdFlag
			// starts true.
			UpdListeEffets();
		}
		
		/// <summary>
		/// Only raises the flag; the selection and position label change on the next Update call.
		/// </summary>
		public void EffetChange()
		{
			effetChange = true;
		}

		private void RenamePopup (object sender, ContextMenuEventArgs e)
		{
			Gtk.Menu
				menu = new Gtk.Menu ();
			Gtk.MenuItem
				menuItem;
			
			menuItem = new Gtk.MenuItem ("Renommer le Sequenceur");
			menuItem.ButtonPressEvent += OnRenameItemButtonPressed;
			menu.Add (menuItem);
			menu.ShowAll ();
			menu.Popup ();

		}
		
		/// <summary>
		/// Runs a modal dialog that blocks until answered; Enter in the entry triggers the default
		/// OK button, and only OK applies the new name.
		/// </summary>
		private void OnRenameItemButtonPressed(object o, Gtk.ButtonPressEventArgs args)
		{
			Gtk.Dialog
				dlg = new Gtk.Dialog ("Nouveau Nom ?", this.GetAncestor(Gtk.Window.GType) as Gtk.Window, Gtk.DialogFlags.Modal); 
			Gtk.Entry
				entry = new Gtk.Entry(sequenceur.Name);
			
			dlg.AddButton (Gtk.Stock.Ok, Gtk.ResponseType.Ok).GrabDefault ();
			dlg.AddButton (Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);
			dlg.VBox.Add (entry);
			dlg.VBox.ShowAll ();
			entry.ActivatesDefault = true;
			if (dlg.Run () == (int)Gtk.ResponseType.Ok) 
			{
				sequenceur.Name = entry.Text;
				titreLabel.Text = sequenceur.Name;
			}
			dlg.Destroy ();

		}

		/// <summary>
		/// Converts the renderer's path string to an iter and writes the new name straight into the
		/// Effet object held in the row.
		/// </summary>
		private void EditNom (object o, EditedArgs args)
		{
			Gtk.TreeIter iter;
			lsEffets.GetIter (out iter, new TreePath(args.Path));
			SequenceurLineaire.Effet e = lsEffets.GetValue(iter, 0) as SequenceurLineaire.Effet;
			e.Nom = args.NewText;
		}

		/// <summary>
		/// Input is in tenths of a second: "25" becomes 2500 ms, that is 2.5 s. Text that is not an
		/// integer, such as "2.5", is ignored and the old value stays.
		/// </summary>
		private void EditDuree (object o, EditedArgs args)
		{
			Gtk.TreeIter iter;
			lsEffets.GetIter (out iter, new TreePath(args.Path));
			SequenceurLineaire.Effet e = lsEffets.GetValue(iter, 0) as SequenceurLineaire.Effet;
			int i;
			if (int.TryParse(args.NewText, out i))
				e.Duree = TimeSpan.FromMilliseconds(i*100);
		}

		/// <summary>
		/// Same tenths-of-a-second rule as EditDuree, applied to the transition time.
		/// </summary>
		private void EditTrans (object o, EditedArgs args)
		{
			Gtk.TreeIter iter;
			lsEffets.GetIter (out iter, new TreePath(args.Path));
			SequenceurLineaire.Effet e = lsEffets.GetValue(iter, 0) as SequenceurLineaire.Effet;
			int i;
			if (int.TryParse(args.NewText, out i))
				e.Transition = TimeSpan.FromMilliseconds(i*100);
		}
		
		/// <summary>
		/// Shows the 1-based position found by IndexOf in the sequencer's list on each draw, so
		/// numbers follow reordering without storing them.
		/// </summary>
		private void RenderNum (Gtk.TreeViewColumn tree_column, 
                      			Gtk.CellRenderer cell, 
                     			Gtk.TreeModel tree_model, 
                      			Gtk.TreeIter iter)
		{
			SequenceurLineaire.Effet e = tree_model.GetValue(iter, 0) as SequenceurLineaire.Effet;
			(cell as Gtk.CellRendererText).Text = (sequenceur.Effets.IndexOf(e)+1).ToString();
		}
		
		private void RenderNom (Gtk.TreeViewColumn tree_column, 
                      			Gtk.CellRenderer cell, 
                     			Gtk.TreeModel tree_model, 
                      			Gtk.TreeIter iter)
		{
			SequenceurLineaire.Effet e = tree_model.GetValue(iter, 0) as SequenceurLineaire.Effet;
			(cell as Gtk.CellRendererText).Text = e.Nom;
		}

		/// <summary>
		/// Converts to tenths of a second: 5 s shows as 50, and a duration that is not a whole
		/// number of tenths shows decimals.
		/// </summary>
		private void RenderDuree (Gtk.TreeViewColumn tree_column, 
                      			Gtk.CellRenderer cell, 
                     			Gtk.TreeModel tree_model, 
                      			Gtk.TreeIter iter)
		{
			SequenceurLineaire.Effet e = tree_model.GetValue(iter, 0) as SequenceurLineaire.Effet;
			(cell as Gtk.CellRendererText).Text = (e.Duree.TotalMilliseconds/100).ToString();
		}
		
		private void RenderTrans (Gtk.TreeViewColumn tree_column, 
                      			Gtk.CellRenderer cell, 
                     			Gtk.TreeModel tree_model, 
                      			Gtk.TreeIter iter)
		{
			SequenceurLineaire.Effet e = tree_model.GetValue(iter, 0) as SequenceurLineaire.Effet;
			(cell as Gtk.CellRendererText).Text = (e.Transition.TotalMilliseconds/100).ToString();
		}

		/// <summary>
		/// Rebuilds the store in the sequencer's order; clearing drops the selection, so callers
		/// set effetChange to reselect the current effect.
		/// </summary>
		void UpdListeEffets ()
		{
			lsEffets.Clear();
			foreach(SequenceurLineaire.Effet e in sequenceur.Effets)
			{
				lsEffets.AppendValues(e);
			}
		}
		
		/// <summary>
		/// Rebuilds first so that UpdateValues below fills the new faders.
		/// </summary>
		public override void Update(bool full)
		{
			if (fullUpdFlag || full)
				FullUpdate();
			UpdateValues();
			// The escaped dot is a literal, so the value is rounded to an integer and a dot is
			// placed before its last digit: 12345 ms gives 123.45, shown as 12.3 seconds.
			timeLabel.LabelProp = string.Format("{0:0\\.0}", sequenceur.TimeStamp.TotalMilliseconds/100);
			// Elapsed fraction of the current effect, capped at 1: 2 s into a 5 s effect gives
			// 0.4. A zero duration shows 0 instead of dividing by zero.
			if (sequenceur.EffetCourrant.Duree != TimeSpan.Zero)
				pbDuree.Fraction = Math.Min(1, sequenceur.TimeStamp.TotalMilliseconds/sequenceur.EffetCourrant.Duree.TotalMilliseconds);
			else
				pbDuree.Fraction = 0;
			// Same ratio against the transition time.
			if (sequenceur.TempsTransition != TimeSpan.Zero)
				pbTrans.Fraction = Math.Min(1, sequenceur.TimeStamp.TotalMilliseconds/sequenceur.TempsTransition.TotalMilliseconds);
			else
				pbTrans.Fraction = 0;
			if (effetChange)
			{
				SelectionneEffet(sequenceur.IndexEffetCourrant);
				posLabel.Text = string.Format("n°{0}", sequenceur.IndexEffetCourrant+1);
			}
		}
		
		/// <summary>
		/// A negative index returns early without clearing effetChange, so each later Update
		/// retries until a valid index appears.
		/// </summary>
		private void SelectionneEffet (int index)
		{
			if (index < 0)
				return;
			
			// Moves cursor and selection to the row; the row index matches the effect index
			// because UpdListeEffets keeps the sequencer's order.
			this.effetsListe.SetCursor(new TreePath (new int []{index}), null, false);
			effetChange = false;
		}
		/// <summary>
		/// fullUpdFlag is set even on cancel, so the fader area is rebuilt on the next Update.
		/// </summary>
		protected void OnCircuitsActionActivated (object sender, System.EventArgs e)
		{
			Gtk.Window parent = this.GetAncestor(Gtk.Window.GType) as Gtk.Window;
			SelSeqCircuits dlg = new SelSeqCircuits (sequenceur.Circuits, parent);
			if (dlg.Run() == (int)ResponseType.Ok)
				sequenceur.ChangeCircuits(dlg.GetResultList());
			dlg.Destroy();
			fullUpdFlag = true;
		}

		protected void OnCloseActionActivated (object sender, System.EventArgs e)
		{
			this.Destroy();
		}
		
		/// <summary>
		/// Fader range tops at 255 to match the raw circuit value written by UpdateValues; Inverted
		/// puts high values at the top.
		/// </summary>
		private static Gtk.VScale NouvelleTirette ()
		{
			Gtk.VScale v = new Gtk.VScale((Gtk.Adjustment)null);
			v.WidthRequest = 25;
			v.HeightRequest = 130;
			v.CanFocus = true;
			v.Inverted = true;
			v.Adjustment.Upper = 255;
			v.Adjustment.PageIncrement = 10;
			v.Adjustment.StepIncrement = 1;
			v.DrawValue = true;
			v.Digits = 0;
			v.Name = "sclTirette";
			
			return v;
		}
		
		/// <summary>
		/// Reads the circuit stored on the clicked fader and shows the event manager's menu for it;
		/// TirettePopupEnd binds the chosen event.
		/// </summary>
		private void TirettePopup (object sender, ContextMenuEventArgs e)
		{
			Circuit circuit = e.Widget.Data[circuitKey] as Circuit;
			Gtk.Menu
				menu = Conduite.Courante.EventManager.GetMenu (circuit, TirettePopupEnd);
			menu.ShowAll ();
			menu.Popup ();
		}
		
		/// <summary>
		/// Gets the circuit back from the state argument and binds the event id to that circuit in
		/// the sequencer.
		/// </summary>
		private void TirettePopupEnd (object state, string eventId)
		{
			Circuit circuit = state as Circuit;
			sequenceur.BindCircuitEvent(circuit, eventId);
		}
		
		/// <summary>
		/// Passes null state; the callback ignores it and binds the chosen event to the master.
		/// </summary>
		private void MasterPopup (object sender, ContextMenuEventArgs e)
		{
			Gtk.Menu
				menu = Conduite.Courante.EventManager.GetMenu (null, delegate(object o, string eventId) {
					sequenceur.BindMasterEvent(eventId);
				});
			menu.ShowAll ();
			menu.Popup ();
		}

		/// <summary>
		/// Builds two items whose submenus come from the event manager, binding the chosen event to
		/// next-effect or previous-effect.
		/// </summary>
		private void CompteurPopup (object sender, ContextMenuEventArgs e)
		{
			Gtk.Menu
				menu = new Gtk.Menu ();
			Gtk.MenuItem
				menuItem;
			
			menuItem = new Gtk.MenuItem ("Effet Suivant");
			menu.Add (menuItem);
			menuItem.Submenu = Conduite.Courante.EventManager.GetMenu (null, delegate(object o, string eventId) {
					sequenceur.BindEffetSuivantEvent(eventId);
				});

			menuItem = new Gtk.MenuItem ("Effet Precedent");
			menu.Add (menuItem);
			menuItem.Submenu = Conduite.Courante.EventManager.GetMenu (null, delegate(object o, string eventId) {
					sequenceur.BindEffetPrecedentEvent(eventId);
				});

			menu.ShowAll ();
			menu.Popup ();
		}

		/// <summary>
		/// Name label drawn under each fader, rotated 65 degrees and right-aligned so the circuit's
		/// ID and short name fit the narrow 30 px column.
		/// </summary>
		private static Gtk.Label NouveauLabel ()
		{
			Gtk.Label l = new Gtk.Label();
			l.WidthRequest = 50;
			l.HeightRequest = 66;
			l.Xalign = 1;
			l.Yalign = 0;
			l.UseMarkup = true;
			l.Angle = 65;
			l.Name = "lblTirette";
			return l;
		}

		/// <summary>
		/// Sets the flag at entry so size allocations caused by the rebuild are ignored in
		/// OnZoneWidSizeAllocated.
		/// </summary>
		protected void FullUpdate ()
		{
			fullUpdFlag = true;
			lastKnownWidth = zoneWid.Allocation.Width;
			// No vertical scrollbar when the panel sits in a VBox; otherwise automatic.
			GtkScrolledWindow1.VscrollbarPolicy = this.Parent is Gtk.VBox ? Gtk.PolicyType.Never : Gtk.PolicyType.Automatic;
			// Below 50 px the layout is skipped and the flag cleared, so the next allocation with
			// a different width retries.
			if (lastKnownWidth < 50)
			{
				fullUpdFlag = false;
				return;
			}
			// Copies the children first because removing them changes the collection being walked.
			foreach (Widget w in new List <Widget>(zoneWid.Children))
				zoneWid.Remove(w);
			tirettes.Clear();
			// Each row is 215 px high: value label at posY, fader at posY+20 (130 high) and name
			// label at posY+150.
			int posX = 10, posY = 0;
			Gtk.Label l;
			Gtk.VScale v;
			Gtk.Fixed.FixedChild fixChild;
			foreach (Circuit c in sequenceur.Circuits)
			{
				l = new Gtk.Label();
				// Placeholder text only; TiretteActionee overwrites it with the formatted value.
				if (pourcentBtn.Active)
					l.LabelProp = "00";
				else
					l.LabelProp = "00,0";
				l.WidthRequest = 25;
				l.HeightRequest = 25;
				zoneWid.Add(l);
				fixChild = zoneWid [l] as Gtk.Fixed.FixedChild;
				fixChild.X = posX;
				fixChild.Y = posY;
				l.Name = "sclTirette";
				l.Justify = Justification.Left;
				
				// Every rebuilt circuit starts with the plain style name, so UpdateValues restyles
				// it when its state differs.
				tirettes[c] = v = NouvelleTirette();
				tirettesNames[c] = "sclTirette";
				zoneWid.Add(v);
				fixChild = zoneWid [v] as Gtk.Fixed.FixedChild;
				fixChild.X = posX;
				fixChild.Y = posY+20;
				v.ValueChanged += TiretteActionee;
				// Fresh fader each time, so adding these keys to its Data cannot collide.
				v.Data.Add(circuitKey, c);
				v.Data.Add(labKey, l);
				tirettesContextHelper.AttachToWidget(v);
				v.TooltipText = c.Name;
				// Overrides the DrawValue set in NouvelleTirette; the value is shown in the label
				// above instead.
				v.DrawValue = false;
				l = NouveauLabel();
				zoneWid.Add(l);
				fixChild = zoneWid [l] as Gtk.Fixed.FixedChild;
				fixChild.X = posX - 30;
				fixChild.Y = posY+150;
				l.LabelProp = String.Format("{0}-{1}", c.ID, c.ShortName);
				// Columns are 30 px apart and wrap when the next one would pass the width: with
				// width 100, faders go at x 10, 40 and 70; then posX is 100, 100 < 130, so the
				// next row starts at x 10, y 215.
				posX += 30;
				if (lastKnownWidth < (posX+30))
				{
					posX = 10;
					posY += 215;
				}
			}
			
			// Fills the new faders; `updating` keeps these writes from going back to the
			// sequencer.
			UpdateValues();
			zoneWid.ShowAll();
			posLabel.Text = string.Format("n°{0}", sequenceur.IndexEffetCourrant+1);
			fullUpdFlag = false;
		}

		/// <summary>
		/// The label is refreshed before the `updating` check, so it also tracks values set by
		/// UpdateValues.
		/// </summary>
		private void TiretteActionee (object sender, EventArgs e)
		{
			Gtk.VScale v = sender as Gtk.VScale;
			Gtk.Label l = v.Data[labKey] as Gtk.Label;
			// When the toggle is active the raw 0–255 value shows; otherwise a percentage with one
			// decimal: 128 gives 100*128/255 = 50.196, shown as 50.2.
			if (pourcentBtn.Active)
				l.LabelProp = string.Format("{0:00}", v.Value);
			else
				l.LabelProp = string.Format("{0:00.0}", 100*v.Value/255);

			if (updating)
				return;
			Circuit c = v.Data[circuitKey] as Circuit;
			sequenceur.ChangeValeur(c, (int)v.Value);
		}

		/// <summary>
		/// Writes each circuit's raw value into its fader and picks a widget name from the
		/// circuit's state: changed and captured, changed only, in transition, or plain.
		/// </summary>
		protected void UpdateValues()
		{
			updating = true;
			foreach (Circuit c in tirettes.Keys)
			{
				tirettes[c].Value = sequenceur.ValeurBruteCircuit(c);
				string IDName;
				if (sequenceur.EstChange(c))
				{
					if (sequenceur.EstCapture(c))
						IDName = "sclTiretteM";
					else
						IDName = "sclTiretteC";
				}
				else if (sequenceur.EnTransition(c))
					IDName = "sclTiretteT";
				else
					IDName = "sclTirette";

				// The name is reassigned to both the fader and its value label only on change, and
				// the cache is updated in the same step.
				if (tirettesNames[c] != IDName)
				{
					tirettes[c].Name = tirettesNames[c] = IDName;
					((tirettes[c].Data[labKey]) as Label).Name = IDName;
				}
			}
			// The master slider is set inside the flag too, so OnSeqMasterScaleValueChanged does
			// not echo it back.
			seqMasterScale.Value = sequenceur.Master;
			updating = false;
		}

		/// <summary>
		/// Rebuilds only when no rebuild is in progress or pending and the width has actually
		/// changed.
		/// </summary>
		protected void OnZoneWidSizeAllocated (object o, Gtk.SizeAllocatedArgs args)
		{
			if (!fullUpdFlag)
			{
				if (lastKnownWidth != args.Allocation.Width)
					FullUpdate();
			}
		}
		
		/// <summary>
		/// Returns the first index of the first selected row, or -1 when nothing is selected.
		/// </summary>
		private int IndexEffetSelectionne ()
		{
			TreePath[] selectedRows = this.effetsListe.Selection.GetSelectedRows();
			if (selectedRows.Length == 0)
				return -1;
			
			return this.effetsListe.Selection.GetSelectedRows()[0].Indices[0];
			
		}

		/// <summary>
		/// Appends an effect named "Nouvel Effet" with zero duration and a 5 s transition. Update
		/// selects the current effect, then the cursor jumps to the new row with the name cell
		/// opened for editing.
		/// </summary>
		protected void OnSaveActionActivated (object sender, System.EventArgs e)
		{
			int i = sequenceur.SauveEffet("Nouvel Effet", TimeSpan.Zero, TimeSpan.FromSeconds(5));
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
			effetsListe.SetCursor(new TreePath(new int[]{i}), nomCol, true);
		}

		
		
		/// <summary>
		/// Advances when the selected row is already the current effect; otherwise jumps to the
		/// selected row.
		/// </summary>
		protected void OnGoForwardActionActivated (object sender, System.EventArgs e)
		{
			if (sequenceur.IndexEffetCourrant == IndexEffetSelectionne())
				sequenceur.IndexEffetCourrant++;
			else
				sequenceur.IndexEffetCourrant = IndexEffetSelectionne();
		}

		protected void OnGoBackActionActivated (object sender, System.EventArgs e)
		{
			sequenceur.IndexEffetCourrant--;
		}

		protected void OnMediaPauseActionActivated (object sender, System.EventArgs e)
		{
			sequenceur.Paused = !sequenceur.Paused;
		}

		protected void OnMediaNextActionActivated (object sender, System.EventArgs e)
		{
			sequenceur.FinDeTransition();
		}

		/// <summary>
		/// Overwrites the selected effect through RemplaceEffet; does nothing when no row is
		/// selected.
		/// </summary>
		protected void OnApplyActionActivated (object sender, System.EventArgs e)
		{
			int i = IndexEffetSelectionne();
			if (i == -1)
				return;
			sequenceur.RemplaceEffet(i);
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
		}

		/// <summary>
		/// Passes the selected index as is, -1 included, and puts the cursor on the inserted row's
		/// name cell in edit mode.
		/// </summary>
		protected void OnSaveAfterActionActivated (object sender, System.EventArgs e)
		{
			int i = sequenceur.InsereEffetApres(IndexEffetSelectionne(), "Nouvel Effet", TimeSpan.Zero, TimeSpan.FromSeconds(5));
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
			effetsListe.SetCursor(new TreePath(new int[]{i}), nomCol, true);
		}

		/// <summary>
		/// Nothing happens without a selection; after deletion the list is rebuilt and the cursor
		/// returns to the current effect.
		/// </summary>
		protected void OnDeleteActionActivated (object sender, System.EventArgs e)
		{
			int i = IndexEffetSelectionne();
			if (i == -1)
				return;
			sequenceur.SupprimeEffet(i);
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
		}

		/// <summary>
		/// After moving, the rebuilt list's cursor goes to the current effect, not to the row that
		/// moved.
		/// </summary>
		protected void OnMoveUpActionActivated (object sender, System.EventArgs e)
		{
			int i = IndexEffetSelectionne();
			if (i == -1)
				return;
			i = sequenceur.MonteEffet(i);
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
		}

		protected void OnMoveDownActionActivated (object sender, System.EventArgs e)
		{
			int i = IndexEffetSelectionne();
			if (i == -1)
				return;
			i = sequenceur.BaisseEffet(i);
			UpdListeEffets();
			effetChange = true;
			this.Update(false);
		}

		/// <summary>
		/// Ignored while UpdateValues sets the slider, so only user moves reach the sequencer.
		/// </summary>
		protected void OnSeqMasterScaleValueChanged (object sender, System.EventArgs e)
		{
			if (updating)
				return;
			sequenceur.Master = (int)seqMasterScale.Value;
		}

		/// <summary>
		/// Only flags a rebuild; fader labels switch format on the next Update.
		/// </summary>
		protected void OnPourcentBtnToggled (object sender, System.EventArgs e)
		{
			fullUpdFlag = true;
		}

		/// <summary>
		/// Creates the actions, the widget tree and the layout, and connects the handlers last, so
		/// setting initial values such as the master's 100 fires no handler.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize(this);
			Stetic.BinContainer binContainer = Stetic.BinContainer.Attach(this);
			UIManager = new Gtk.UIManager();
			Gtk.ActionGroup actionGroup = new Gtk.ActionGroup("Default");
			goBackAction = new Gtk.Action("goBackAction", null, null, "gtk-go-back");
			actionGroup.Add(goBackAction, null);
			goForwardAction = new Gtk.Action("goForwardAction", null, null, "gtk-go-forward");
			actionGroup.Add(goForwardAction, null);
			applyAction = new Gtk.Action("applyAction", null, "Ecrase l'effet selectionné.", "gtk-apply");
			actionGroup.Add(applyAction, null);
			mediaPauseAction = new Gtk.Action("mediaPauseAction", null, "Pause", "gtk-media-pause");
			actionGroup.Add(mediaPauseAction, null);
			mediaNextAction = new Gtk.Action("mediaNextAction", null, "Fin de transition", "gtk-media-next");
			actionGroup.Add(mediaNextAction, null);
			saveAction = new Gtk.Action("saveAction", null, "Enregistre l'effet à la fin.", "gtk-save");
			actionGroup.Add(saveAction, null);
			saveAfterAction = new Gtk.Action("saveAfterAction", null, "Insère un effet sous celui selectionné.", "gtk-save-as");
			actionGroup.Add(saveAfterAction, null);
			deleteAction = new Gtk.Action("deleteAction", null, "Supprime l'effet selectionné.", "gtk-delete");
			actionGroup.Add(deleteAction, null);
			moveUpAction = new Gtk.Action("moveUpAction", null, "", "gtk-go-up");
			actionGroup.Add(moveUpAction, null);
			moveDownAction = new Gtk.Action("moveDownAction", null, null, "gtk-go-down");
			actionGroup.Add(moveDownAction, null);
			circuitsAction = new Gtk.Action("circuitsAction", null, "Association des circuits\nau sequenceur", "circuits");
			actionGroup.Add(circuitsAction, null);
			closeAction = new Gtk.Action("closeAction", null, null, "gtk-close");
			actionGroup.Add(closeAction, null);
			pourcentBtn = new Gtk.ToggleAction("pourcentBtn", null, null, "gtk-zoom-100");
			actionGroup.Add(pourcentBtn, null);
			UIManager.InsertActionGroup(actionGroup, 0);
			this.Name = "DMX2.SeqLinUI";

			frame1 = new Gtk.Frame();
			frame1.Name = "frame1";
			frame1.ShadowType = Gtk.ShadowType.In;

			GtkAlignment = new Gtk.Alignment(0F, 0F, 1F, 1F);
			GtkAlignment.Name = "GtkAlignment";
			GtkAlignment.LeftPadding = 12;

			vbox2 = new Gtk.VBox();
			vbox2.Name = "vbox2";
			vbox2.Spacing = 6;

			hbox1 = new Gtk.HBox();
			hbox1.Name = "hbox1";
			hbox1.Spacing = 6;

			vbox4 = new Gtk.VBox();
			vbox4.Name = "vbox4";

			evBBox = new Gtk.EventBox();
			evBBox.Name = "evBBox";

			hbox2 = new Gtk.HBox();
			hbox2.Name = "hbox2";
			hbox2.Spacing = 6;

			posLabel = new Gtk.Label();
			posLabel.HeightRequest = 33;
			posLabel.Name = "posLabel";
			posLabel.Xpad = 15;
			posLabel.Xalign = 0F;
			posLabel.LabelProp = "<big>n°0</big>";
			posLabel.UseMarkup = true;
			hbox2.Add(posLabel);
			Gtk.Box.BoxChild posLabelChild = (Gtk.Box.BoxChild)hbox2[posLabel];
			posLabelChild.Position = 0;
			posLabelChild.Expand = false;
			posLabelChild.Fill = false;

			timeLabel = new Gtk.Label();
			timeLabel.HeightRequest = 33;
			timeLabel.Name = "timeLabel";
			timeLabel.Xpad = 15;
			timeLabel.Xalign = 1F;
			timeLabel.LabelProp = "<big>0.00</big>";
			timeLabel.UseMarkup = true;
			timeLabel.Justify = Gtk.Justification.Right;
			hbox2.Add(timeLabel);
			Gtk.Box.BoxChild timeLabelChild = (Gtk.Box.BoxChild)hbox2[timeLabel];
			timeLabelChild.PackType = Gtk.PackType.End;
			timeLabelChild.Position = 1;
			timeLabelChild.Expand = false;
			timeLabelChild.Fill = false;
			evBBox.Add(hbox2);
			vbox4.Add(evBBox);
			Gtk.Box.BoxChild evBBoxChild = (Gtk.Box.BoxChild)vbox4[evBBox];
			evBBoxChild.Position = 0;
			evBBoxChild.Expand = false;
			evBBoxChild.Fill = false;

			seqMasterScale = new Gtk.HScale((Gtk.Adjustment)null);
			seqMasterScale.CanFocus = true;
			seqMasterScale.Name = "seqMasterScale";
			seqMasterScale.Adjustment.Upper = 100;
			seqMasterScale.Adjustment.PageIncrement = 10;
			seqMasterScale.Adjustment.StepIncrement = 1;
			seqMasterScale.Adjustment.Value = 100;
			seqMasterScale.DrawValue = true;
			seqMasterScale.Digits = 0;
			seqMasterScale.ValuePos = Gtk.PositionType.Right;
			vbox4.Add(seqMasterScale);
			Gtk.Box.BoxChild masterChild = (Gtk.Box.BoxChild)vbox4[seqMasterScale];
			masterChild.Position = 1;
			masterChild.Expand = false;
			masterChild.Fill = false;

			pbTrans = new Gtk.ProgressBar();
			pbTrans.HeightRequest = 15;
			pbTrans.Name = "pbTrans";
			vbox4.Add(pbTrans);
			Gtk.Box.BoxChild pbTransChild = (Gtk.Box.BoxChild)vbox4[pbTrans];
			pbTransChild.Position = 2;
			pbTransChild.Expand = false;
			pbTransChild.Fill = false;

			pbDuree = new Gtk.ProgressBar();
			pbDuree.HeightRequest = 15;
			pbDuree.Name = "pbDuree";
			vbox4.Add(pbDuree);
			Gtk.Box.BoxChild pbDureeChild = (Gtk.Box.BoxChild)vbox4[pbDuree];
			pbDureeChild.Position = 3;
			pbDureeChild.Expand = false;
			pbDureeChild.Fill = false;

			// Toolbars are built from UI strings whose action attributes name actions in the group
			// inserted above.
			UIManager.AddUiFromString("<ui><toolbar name='toolbar1'><toolitem name='goForwardAction' action='goForwardAction'/><toolitem name='goBackAction' action='goBackAction'/><toolitem name='mediaPauseAction' action='mediaPauseAction'/><toolitem name='mediaNextAction' action='mediaNextAction'/></toolbar></ui>");
			toolbar1 = (Gtk.Toolbar)UIManager.GetWidget("/toolbar1");
			toolbar1.Name = "toolbar1";
			toolbar1.ShowArrow = false;
			toolbar1.ToolbarStyle = Gtk.ToolbarStyle.Icons;
			toolbar1.IconSize = Gtk.IconSize.SmallToolbar;
			vbox4.Add(toolbar1);
			Gtk.Box.BoxChild toolbar1Child = (Gtk.Box.BoxChild)vbox4[toolbar1];
			toolbar1Child.Position = 4;
			toolbar1Child.Expand = false;
			toolbar1Child.Fill = false;

			UIManager.AddUiFromString("<ui><toolbar name='toolbar2'><toolitem name='saveAction' action='saveAction'/><toolitem name='saveAfterAction' action='saveAfterAction'/><toolitem name='applyAction' action='applyAction'/><toolitem name='deleteAction' action='deleteAction'/></toolbar></ui>");
			toolbar2 = (Gtk.Toolbar)UIManager.GetWidget("/toolbar2");
			toolbar2.Name = "toolbar2";
			toolbar2.ShowArrow = false;
			toolbar2.IconSize = Gtk.IconSize.SmallToolbar;
			vbox4.Add(toolbar2);
			Gtk.Box.BoxChild toolbar2Child = (Gtk.Box.BoxChild)vbox4[toolbar2];
			toolbar2Child.Position = 5;
			toolbar2Child.Expand = false;
			toolbar2Child.Fill = false;
			hbox1.Add(vbox4);
			Gtk.Box.BoxChild vbox4Child = (Gtk.Box.BoxChild)hbox1[vbox4];
			vbox4Child.Position = 0;
			vbox4Child.Expand = false;
			vbox4Child.Fill = false;

			GtkScrolledWindow = new Gtk.ScrolledWindow();
			GtkScrolledWindow.Name = "GtkScrolledWindow";
			GtkScrolledWindow.HscrollbarPolicy = Gtk.PolicyType.Never;
			GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;

			effetsListe = new Gtk.TreeView();
			effetsListe.CanFocus = true;
			effetsListe.Name = "effetsListe";
			effetsListe.RulesHint = true;
			GtkScrolledWindow.Add(effetsListe);
			hbox1.Add(GtkScrolledWindow);
			Gtk.Box.BoxChild scrolledChild = (Gtk.Box.BoxChild)hbox1[GtkScrolledWindow];
			scrolledChild.Position = 1;

			UIManager.AddUiFromString("<ui><toolbar name='toolbar3'><toolitem name='closeAction' action='closeAction'/><toolitem name='circuitsAction' action='circuitsAction'/><toolitem name='moveUpAction' action='moveUpAction'/><toolitem name='moveDownAction' action='moveDownAction'/><toolitem name='pourcentBtn' action='pourcentBtn'/></toolbar></ui>");
			toolbar3 = (Gtk.Toolbar)UIManager.GetWidget("/toolbar3");
			toolbar3.Name = "toolbar3";
			toolbar3.Orientation = Gtk.Orientation.Vertical;
			toolbar3.ShowArrow = false;
			toolbar3.ToolbarStyle = Gtk.ToolbarStyle.Icons;
			toolbar3.IconSize = Gtk.IconSize.SmallToolbar;
			hbox1.Add(toolbar3);
			Gtk.Box.BoxChild toolbar3Child = (Gtk.Box.BoxChild)hbox1[toolbar3];
			toolbar3Child.Position = 2;
			toolbar3Child.Expand = false;
			toolbar3Child.Fill = false;
			vbox2.Add(hbox1);
			Gtk.Box.BoxChild hbox1Child = (Gtk.Box.BoxChild)vbox2[hbox1];
			hbox1Child.Position = 0;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;

			GtkScrolledWindow1 = new Gtk.ScrolledWindow();
			GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			Gtk.Viewport viewport = new Gtk.Viewport();
			viewport.ShadowType = Gtk.ShadowType.None;

			// Fixed area in a viewport where FullUpdate places faders and labels by coordinates; a
			// height request of 0 lets its children set the height.
			zoneWid = new Gtk.Fixed();
			zoneWid.HeightRequest = 0;
			zoneWid.Name = "zoneWid";
			zoneWid.HasWindow = false;
			viewport.Add(zoneWid);
			GtkScrolledWindow1.Add(viewport);
			vbox2.Add(GtkScrolledWindow1);
			Gtk.Box.BoxChild scrolled1Child = (Gtk.Box.BoxChild)vbox2[GtkScrolledWindow1];
			scrolled1Child.Position = 1;
			GtkAlignment.Add(vbox2);
			frame1.Add(GtkAlignment);

			titreLabel = new Gtk.Label();
			titreLabel.Name = "titreLabel";
			titreLabel.LabelProp = "Sequenceur Lineaire";
			titreLabel.UseMarkup = true;
			frame1.LabelWidget = titreLabel;
			this.Add(frame1);
			if (this.Child != null)
				this.Child.ShowAll();
			binContainer.SetUiManager(UIManager);
			this.Show();

			// Handler connections come after every widget exists, since the handlers use several
			// of them.
			goBackAction.Activated += OnGoBackActionActivated;
			goForwardAction.Activated += OnGoForwardActionActivated;
			applyAction.Activated += OnApplyActionActivated;
			mediaPauseAction.Activated += OnMediaPauseActionActivated;
			mediaNextAction.Activated += OnMediaNextActionActivated;
			saveAction.Activated += OnSaveActionActivated;
			saveAfterAction.Activated += OnSaveAfterActionActivated;
			deleteAction.Activated += OnDeleteActionActivated;
			moveUpAction.Activated += OnMoveUpActionActivated;
			moveDownAction.Activated += OnMoveDownActionActivated;
			circuitsAction.Activated += OnCircuitsActionActivated;
			closeAction.Activated += OnCloseActionActivated;
			pourcentBtn.Toggled += OnPourcentBtnToggled;
			seqMasterScale.ValueChanged += OnSeqMasterScaleValueChanged;
			zoneWid.SizeAllocated += OnZoneWidSizeAllocated;
		}
	}
}
