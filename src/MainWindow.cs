/*
 * Builds and runs the application's main window. It lays out its widgets and actions in code,
 * opens, saves and closes the current Conduite, and shows the master sequencer's lines in an
 * editable grid. Almost every handler reads or changes the shared Conduite.Courante, and
 * MajWidgets must run after that changes so controls are enabled or disabled and the grid is built
 * or torn down. Other code calls ScheduleUpdate to queue a single Update on the GTK main loop,
 * which copies the current state into labels, circuit bars, sequencer panels and the grid;
 * NextUpdateFull makes that Update rebuild structure too. Unsaved changes are detected by
 * comparing a hash of the serialized XML with the one recorded at the last load or save.
 */
using Gtk;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System.Xml;

namespace DMX2 {

	public class MainWindow : Gtk.Window {

		/// <summary>
		/// Set to the newly built window in the constructor and returned by Win, so code elsewhere
		/// can reach this window without holding a reference to it.
		/// </summary>
		private static MainWindow win;

		/// <summary>
		/// Folder the open and save-as dialogs start in; each accepted open or save-as stores the
		/// dialog's current folder back here.
		/// </summary>
		public string CurFolder { get; set; }
		public static MainWindow Win { get { return win; } }

		/// <summary>
		/// Grid model with a single column holding SequenceurMaitre.Ligne objects; the cell data
		/// functions read the row object and format it, so the model stores no text of its own.
		/// </summary>
		private ListStore lsMatrice;
		/// <summary>
		/// File behind the current Conduite; null means it was neither opened from nor saved to
		/// disk, which makes Save behave as Save As.
		/// </summary>
		private FileInfo conduiteFile;
		/// <summary>
		/// Hash of the XML text at the last load or save; VerifSauvegarde hashes a fresh
		/// serialization and treats any difference as unsaved changes.
		/// </summary>
		private int lastSaveHash;

		/// <summary>
		/// Holds one panel per sequencer; the constructor makes it a Notebook, so AddSeqUI takes
		/// its Notebook branch.
		/// </summary>
		private Container seqCtn;

		/// <summary>
		/// Private keys for widgets' Data dictionaries: circuitKey ties each progress bar to its
		/// Circuit, and seqkey ties each sequencer column's renderer to its Sequenceur and marks
		/// that column as removable.
		/// </summary>
		private static object circuitKey = new object ();
		private static object seqkey = new object ();

		/// <summary>
		/// True from ScheduleUpdate until Update finishes, so repeated requests queue only one
		/// Update; OnMasterScaleValueChanged also reads it to tell its own writes from user moves.
		/// </summary>
		private bool updScheduled;
		/// <summary>
		/// Asks the next Update to rebuild circuit bars and sequencer columns and to fully update
		/// the sequencer panels; that Update clears it.
		/// </summary>
		private bool fullUpdateFlag;
		/// <summary>
		/// Kept by ToggleFullscreen itself rather than read back from the window state.
		/// </summary>
		private bool isfullscreen;

		// dialogues
		private EditionUnivers uDlg;
		/// <summary>
		/// Tool windows kept as single instances: a second activation shows the existing one again,
		/// and the Destroyed handler sets the field back to null so the next activation builds a
		/// new one.
		/// </summary>
		private GestionDriversUI dDlg;
		private GestionMidiUI mDlg;

		// widgets
		private UIManager UIManager;
		private Gtk.Action openAction;
		private Gtk.Action saveAction;
		private Gtk.Action saveAsAction;
		private Gtk.Action quitAction;
		private Gtk.Action closeAction;
		private Gtk.Action TestAction;
		private Gtk.Action circAction;
		private Gtk.Action propertiesAction;
		private Gtk.Action FichierAction;
		private Gtk.Action newAction;
		private Gtk.Action seqLinAction;
		private Gtk.Action fullscreenAction;
		private Gtk.Action fullscreenAction1;
		private Gtk.Action showAllAction;
		private Gtk.Action universAction;
		private Gtk.Action connectAction;
		private Gtk.Action seqMacroAction;
		private Gtk.Action selectColorAction;
		private Gtk.Action aboutAction;
		private Gtk.Action midiAction;
		private Gtk.Action connectAction1;
		private Gtk.Action selectColorAction1;
		private Gtk.Action seqSonAction;
		private VBox vbox1;
		private HBox hbox1;
		private VBox vbox2;
		private Button btnGo;
		private Button btnGoBack;
		private Button btnAjoutLigne;
		private Button btnRetireLigne;
		private ToggleButton btnBlackOut;
		private ToggleButton btnPause;
		private EventBox evBBox;
		private Label timeLabel;
		private VScale masterScale;
		private EventBox evBBox1;
		private VBox vbox3;
		private Label lblPage;
		private Label lblpagesmall;
		private VSeparator vseparator1;
		private HPaned hpaned1;
		private HPaned hpaned2;
		private ScrolledWindow GtkScrolledWindow2;
		private NodeView MatriceUI;
		private ScrolledWindow scrolledwindow2;
		private VBox vboxCircuits;
		private HSeparator hseparator1;
		private HBox hbox4;
		private Toolbar toolbar7;
		private EventBox evInfo;
		private Label lblInfo;
		private Toolbar toolbar8;

		// Dictionnaires
		static Dictionary<String, int> k;
		static Dictionary <String, int> l;
		
		// Event Manager
		static EventManagerMenuCallBack m;
		
		// Constructeur
		public MainWindow() : base(Gtk.WindowType.Toplevel) {
			// win is set before Build so Win already points here during construction; MajWidgets
			// runs after Build, when the action fields exist, but before seqCtn is created, which
			// is why MajWidgets checks seqCtn for null.
			win = this;
			this.Build();
			MajWidgets();
			
			//affiche le menu si on appui sur le bouton droit de la souris pour les bouton 'Go' et 'BackGo', et la barre 'Master'
			ContextMenuHelper cmh = new ContextMenuHelper ();
			// A right-click on Go, Go back or the master fader pops up the event-binding menu
			// built in EventPopup.
			cmh.ContextMenu += this.EventPopup;
			cmh.AttachToWidget (this.btnGo);
			cmh.AttachToWidget (this.btnGoBack);
			cmh.AttachToWidget (this.masterScale);
	
			// cree la liste des sequenceurs
			this.seqCtn = new Notebook ();
			// The Notebook goes into the second pane of hpaned2, beside the scrolled window
			// holding the grid.
			this.hpaned2.Add2 (this.seqCtn);
			this.hpaned2.ShowAll ();
			
		}
		
		// menu popup venant de l'eventManager
		void EventPopup(object sender, ContextMenuEventArgs e){
			// The event manager builds a menu for the clicked widget's name and calls the delegate
			// back with a string and the chosen event id; the switch binds that event to the next
			// effect, the previous effect or the master level, and ignores any other string.
			Gtk.Menu mnu = Conduite.Courante.EventManager.GetMenu  (e.Widget.Name,
                delegate (object o, string eventId) 
                {
                	switch (o as string)
                	{
                		case "btnGo" : Conduite.Courante.SequenceurMaitre.BindEffetSuivant (eventId); break;
						case "btnGoBack" : Conduite.Courante.SequenceurMaitre.BindEffetPrecedent (eventId); break;
						case "masterScale" : Conduite.Courante.BindMaster (eventId); break;
                		default : break;		
                	}
                }
			);
			mnu.ShowAll();
            mnu.Popup ();
		}

		// Creation de 'MatriveUI'

		protected void ConstruitMatrice () {
			// colonnes fixes
			this.MatriceUI.EnableGridLines = TreeViewGridLines.Both;
			// Fixed columns come first, in the order Num, Nom, Durée, so index 0 is Num and index
			// 1 is Nom; OnMatriceUICursorChanged and OnBtnAjoutLigneClicked rely on those indices.
			// Sequencer columns are appended after them by ConstruitMatriceSeqColumns.
			TreeViewColumn colNum = new TreeViewColumn ();
			CellRendererText cellNum = new CellRendererText ();
			colNum.Title = "Num";
			colNum.PackStart (cellNum, true);
			colNum.SetCellDataFunc (cellNum, this.RenderMatriceNum);
			this.MatriceUI.AppendColumn (colNum);

			TreeViewColumn colNom = new TreeViewColumn ();
			CellRendererText cellNom = new CellRendererText ();
			colNom.Title = "Nom";
			colNom.PackStart (cellNom, true);
			colNom.SetCellDataFunc (cellNom, this.RenderMatriceNom);
			cellNom.Editable = true;
			cellNom.Edited += this.OnNomCellEdited;
			this.MatriceUI.AppendColumn (colNom);

			TreeViewColumn colDuree = new TreeViewColumn ();
			CellRendererText cellDuree = new CellRendererText ();
			colDuree.Title = "Durée";
			colDuree.PackStart (cellDuree, true);
			colDuree.SetCellDataFunc (cellDuree, this.RenderMatriceDuree);
			cellDuree.Editable = true;
			cellDuree.Edited += this.OnDureeCellEdited;
			this.MatriceUI.AppendColumn (colDuree);
			
			// The store keeps Ligne references, so the edit handlers change the lines themselves
			// and nothing needs copying back.
			lsMatrice = new ListStore (typeof (SequenceurMaitre.Ligne));
			this.MatriceUI.Model = this.lsMatrice;
			this.FillMatrice ();
		}

		private void DetruitMatrice () {
			// The model is detached before the store is disposed so the view no longer reads from
			// it.
			this.MatriceUI.Model = null;
			if (this.lsMatrice != null) {
				this.lsMatrice.Dispose ();
			}
			// Every column is removed, the fixed ones included, so the next ConstruitMatrice
			// starts from an empty view.
			foreach (TreeViewColumn col in this.MatriceUI.Columns) {
				this.MatriceUI.RemoveColumn (col);
			}
		}

		// met a jour les noms des sequenceurs
		private void ConstruitMatriceSeqColumns () {
			// Only columns whose first renderer carries seqkey are removed, so the three fixed
			// columns stay; then one column per sequencer is appended in the order of
			// Conduite.Courante.Sequenceurs, titled with its name. Update calls this on full
			// updates so added or renamed sequencers show up.
			foreach (TreeViewColumn col in this.MatriceUI.Columns) {
				if (col.CellRenderers[0].Data.ContainsKey (seqkey)) {
					this.MatriceUI.RemoveColumn (col);
				}
			}
			foreach (Sequenceur s in Conduite.Courante.Sequenceurs) {
				TreeViewColumn seqCol = new TreeViewColumn ();
				CellRendererText cellVal = new CellRendererText ();
				seqCol.Title = s.Name;
				seqCol.PackStart (cellVal, true);
				seqCol.SetCellDataFunc (cellVal, this.RenderMatriceSeqVal);
				cellVal.Editable = true;
				cellVal.Edited += this.OnSeqValCellEdited;
				// The renderer carries its Sequenceur, so the shared RenderMatriceSeqVal and
				// OnSeqValCellEdited know which sequencer a cell belongs to.
				cellVal.Data [seqkey] = s;
				this.MatriceUI.AppendColumn (seqCol);
			}
		}

        // rendering des boites 'MatriceUI'

		private void RenderMatriceNum (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter) {
			// Each render callback does nothing while no Conduite is loaded. This one shows the
			// line's one-based position in Lignes, prefixed with '->' for the running line and '*
			// ' for the line queued next; both can apply, so index 2 running and queued shows '->*
			// 3'.
			if (Conduite.Courante == null) {
				return;
			}
			string prefix = string.Empty;
			SequenceurMaitre.Ligne ligne = tree_model.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			if (Conduite.Courante.SequenceurMaitre.IndexLigneEnCours == Conduite.Courante.SequenceurMaitre.Lignes.IndexOf (ligne)) {
				prefix += "->";
			}
			if (Conduite.Courante.SequenceurMaitre.IndexLigneaSuivre == Conduite.Courante.SequenceurMaitre.Lignes.IndexOf (ligne)) {
				prefix += "* ";
			}
			(cell as Gtk.CellRendererText).Text = prefix + (Conduite.Courante.SequenceurMaitre.Lignes.IndexOf (ligne) + 1).ToString ();
		}

		private void RenderMatriceNom (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter) {
			if (Conduite.Courante == null) {
				return;
			}
			SequenceurMaitre.Ligne ligne = tree_model.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			(cell as Gtk.CellRendererText).Text = ligne.Nom;
		}

		private void RenderMatriceDuree (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter) {
			if (Conduite.Courante == null) {
				return;
			}
			// Duration is shown in tenths of a second, with an empty cell for zero: 2500 ms shows
			// 25 and 150 ms shows 1.5.
			SequenceurMaitre.Ligne ligne = tree_model.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			// rend '' pour un temps = zero
			if (ligne.Duree == TimeSpan.Zero) {
				(cell as Gtk.CellRendererText).Text = string.Empty;
			} else {
				(cell as Gtk.CellRendererText).Text = (ligne.Duree.TotalMilliseconds / 100d).ToString ();
			}
		}

		private void RenderMatriceSeqVal (Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, Gtk.TreeModel tree_model, Gtk.TreeIter iter) {
			if (Conduite.Courante == null) {
				return;
			}
			SequenceurMaitre.Ligne ligne = tree_model.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			// The sequencer comes from the renderer's Data, set when its column was built; the
			// cell shows whatever the line's indexer returns for that sequencer.
			Sequenceur s = cell.Data [seqkey] as Sequenceur;
			(cell as Gtk.CellRendererText).Text = ligne [s];
		}

		private void FillMatrice () {
			// Rebuilds the store from Lignes in order, so row index equals line index; called
			// after each add or remove.
			lsMatrice.Clear ();
			foreach (SequenceurMaitre.Ligne l in Conduite.Courante.SequenceurMaitre.Lignes)
				lsMatrice.AppendValues (l);
		}
		
		private void OnNomCellEdited (object o, Gtk.EditedArgs args) {
			TreeIter iter;
			// The edited path is a row index in lsMatrice, which leads back to the Ligne shown on
			// that row.
			lsMatrice.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMaitre.Ligne ligne = lsMatrice.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			ligne.Nom = args.NewText;
		}

		private void OnDureeCellEdited (object o, Gtk.EditedArgs args) {
			TreeIter iter;
			lsMatrice.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMaitre.Ligne ligne = lsMatrice.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			// Input is in tenths of a second, the unit RenderMatriceDuree shows: empty text clears
			// the duration, '25' sets 2500 ms, and text that is not a whole number, such as '2.5'
			// or 'abc', leaves the duration unchanged.
			if (args.NewText.Length == 0) {
				ligne.Duree = TimeSpan.Zero;
			} else {
				int duree;
				if (int.TryParse (args.NewText, out duree)) {
					ligne.Duree = TimeSpan.FromMilliseconds (duree * 100);
				}
			}
		}

		private void OnSeqValCellEdited (object o, Gtk.EditedArgs args) {
			// o is the renderer that raised the edit, and its Data holds the column's Sequenceur;
			// the new text goes straight to the line's indexer for that sequencer.
			Gtk.CellRendererText cellVal = o as CellRendererText;
			Sequenceur s = cellVal.Data [seqkey] as Sequenceur;			
			TreeIter iter;
			lsMatrice.GetIter (out iter, new Gtk.TreePath (args.Path));
			SequenceurMaitre.Ligne ligne = lsMatrice.GetValue (iter, 0) as SequenceurMaitre.Ligne;
			ligne [s] = args.NewText;
		}

		// methodes pour gerer le curseur de edition de 'MatriceUI'

		private int IndexEffetSelectionne () {
			// Returns the first index of the first selected row, or -1 when nothing is selected.
			var selected = this.MatriceUI.Selection.GetSelectedRows();
			if (selected.Length == 0) {
				return -1;
			}
			return this.MatriceUI.Selection.GetSelectedRows ()[0].Indices [0];
		}

		private void SelectionneEffet (int index) {
			// Negative indices, such as the -1 from IndexEffetSelectionne, are ignored.
			if (index < 0) {
				return;
			}
			this.MatriceUI.SetCursor (new TreePath (new int[] {index}), null, false);
		}

		// gestion des signaux

		protected void OnBtnAjoutLigneClicked (object sender, System.EventArgs e) {
			// Inserts after the selected line, or at index 0 when nothing is selected (-1 + 1).
			// After the store is refilled, the cursor goes to the new row in the Nom column with
			// editing started, so the new line can be named at once.
			int index = this.IndexEffetSelectionne () + 1;
			Conduite.Courante.SequenceurMaitre.AjoutLigne (index);
			this.FillMatrice ();
			this.MatriceUI.SetCursor (new TreePath (new int[] { index }), this.MatriceUI.Columns[1], true);
		}

		protected void OnBtnRetireLigneClicked (object sender, System.EventArgs e) {
			// With no selection there is nothing to remove; otherwise the selected line is removed
			// and the grid refilled.
			if (this.IndexEffetSelectionne () == -1) {
				return;
			}
			Conduite.Courante.SequenceurMaitre.RetireLigne (this.IndexEffetSelectionne ());
			this.FillMatrice ();
		}

		protected void OnBtnGoBackClicked (object sender, System.EventArgs e) {
			Conduite.Courante.SequenceurMaitre.EffetPrecedent ();
		}

		protected void OnBtnGoClicked (object sender, System.EventArgs e) {
			Conduite.Courante.SequenceurMaitre.EffetSuivant ();
		}

		/// <summary>
		/// Only a cursor landing in the Num column (index 0) marks the selected line as the next to
		/// play; moving between the editable columns does not change it.
		/// </summary>
		protected void OnMatriceUICursorChanged (object sender, System.EventArgs e) {
			if (Conduite.Courante == null) {
				return;
			}
			TreeViewColumn col;
			TreePath path;
			this.MatriceUI.GetCursor (out path, out col);
			if (this.MatriceUI.Columns [0] == col) {
				Conduite.Courante.SequenceurMaitre.IndexLigneaSuivre = this.IndexEffetSelectionne ();
			}
		}

		protected void OnDeleteEvent (object sender, Gtk.DeleteEventArgs a) {
			// Setting RetVal to true stops the window from closing, so closing is blocked whenever
			// Quit declines.
			a.RetVal = !this.Quit ();
		}

		protected void OnQuitActionActivated (object sender, System.EventArgs e) {
			this.Quit ();
		}

		private bool Quit () {
			// Quit returns false when the user cancels or a Save As is cancelled, and the
			// application keeps running.
			if (!VerifSauvegarde ("Quitter ?", "La conduite n'a pas été sauvegardée.\nQuitter quand même ?")) {
				return false;
			}
			Application.Quit ();
			return true;
		}

		protected void OnNewActionActivated (object sender, System.EventArgs e) {
			// Modal name prompt; Enter in the entry presses Ok because Ok is the default button.
			// Only Ok creates a Conduite, which the next line expects to find as
			// Conduite.Courante; MajWidgets runs on either answer.
			Dialog dlg = new Dialog ("Nom ?", this, DialogFlags.Modal);
			Entry entry = new Entry ("Conduite sans Nom");
			dlg.AddButton (Stock.Ok, ResponseType.Ok).GrabDefault ();
			dlg.AddButton (Stock.Cancel, ResponseType.Cancel);
			dlg.VBox.Add (new Label ("Nom de la nouvelle Conduite :"));
			dlg.VBox.Add (entry);
			dlg.VBox.ShowAll ();

			entry.ActivatesDefault = true;
			if (dlg.Run () == (int)ResponseType.Ok) {
				new Conduite ();
				Conduite.Courante.Name = entry.Text;
			}
			this.MajWidgets ();
			dlg.Destroy ();
		}

		protected void OnCloseActionActivated (object sender, System.EventArgs e) {
			if (!VerifSauvegarde ("Fermer ?", "La conduite n'a pas été sauvegardée.\nFermer quand même ?")) {
				return;
			}
			// Disposes the current Conduite and forgets its file; MajWidgets then disables the
			// controls and clears the grid, circuit bars and sequencer panels.
			Conduite.Courante.Dispose ();
			this.conduiteFile = null;
			this.MajWidgets ();
		}

		protected void OnSaveActionActivated (object sender, System.EventArgs e) {
			// A Conduite with no file yet is saved through Save As.
			if (this.conduiteFile == null) {
				SaveFileAs();
			} else {
				SaveFile();
			}
		}

		/// <summary>
		/// Returns whether the caller may go on. With no Conduite, or a serialization whose hash
		/// matches lastSaveHash, it returns true without asking. Otherwise the dialog offers Quit
		/// or Close, chosen from the title, to discard changes, Save or Save As to save first, and
		/// Cancel, which is the default.
		/// </summary>
		private bool VerifSauvegarde (string titre, string message) {
			if (Conduite.Courante != null && Conduite.Courante.Save ().InnerXml.GetHashCode() != this.lastSaveHash) {
				Dialog dlg = new Dialog (titre, this, DialogFlags.Modal);
				dlg.VBox.Add (new Label (message));
				dlg.AddButton (titre == "Quitter ?" ? Stock.Quit : Stock.Close, ResponseType.Close);
				dlg.AddButton (this.conduiteFile == null ? Stock.SaveAs : Stock.Save, ResponseType.Apply);
				dlg.AddButton (Stock.Cancel, ResponseType.Cancel).GrabDefault ();
				dlg.VBox.ShowAll ();

				ResponseType response = (ResponseType)dlg.Run ();
				// Escape or closing the dialog's window cancels too.
				if (response == ResponseType.Cancel || response == ResponseType.DeleteEvent) {
					dlg.Destroy ();
					return false;
				} else if (response == ResponseType.Apply) {
					// Saving first: a cancelled Save As returns false so the caller stops, while a
					// save to the known file lets the caller go on.
					dlg.Destroy ();
					if (this.conduiteFile == null) {
						return this.SaveFileAs ();
					} else {
						this.SaveFile ();
						return true;
					}
				} else {
					// The discard button: go on without saving.
					dlg.Destroy ();
					return true;
				}
			}
			return true;
		}

		protected void OnSaveAsActionActivated (object sender, System.EventArgs e) {
			this.SaveFileAs ();
		}

		private bool SaveFileAs () {
			// Only files matching *.dmx2 are listed.
			FileChooserDialog dlg = new FileChooserDialog ("Sauver sous ...", this, FileChooserAction.Save, "Annuler", ResponseType.Cancel, "Enregistrer", ResponseType.Accept);
			dlg.Filter = new FileFilter();
			dlg.Filter.AddPattern ("*.dmx2");
			dlg.SetCurrentFolder (this.CurFolder);

			bool goodName = false;
			FileInfo file = null;
			// Loops until the user picks a new name, agrees to overwrite, or cancels (Escape or
			// closing the window included).
			while (!goodName) {
				if (dlg.Run () != (int)ResponseType.Accept) {
					dlg.Destroy ();
					return false;
				}
				// The extension is added when missing, so 'show' becomes 'show.dmx2'; the check is
				// case-sensitive, so 'show.DMX2' becomes 'show.DMX2.dmx2'.
				string s = dlg.Filename;
				if (!s.EndsWith (".dmx2")) {
					s += ".dmx2";
				}
				// conduiteFile takes the name only once it is accepted, so a cancelled Save As
				// leaves it as it was.
				file = new FileInfo (s);
				// An existing file needs confirmation; answering No goes back to the chooser
				// instead of cancelling.
				if (file.Exists) {
					MessageDialog msgDlg = new MessageDialog (dlg, DialogFlags.Modal, MessageType.Warning, ButtonsType.YesNo, "Le fichier existe déja. \nVoulez vous écraser le fichier existant ?");
					if (msgDlg.Run () == (int)ResponseType.Yes) {
						goodName = true;
					}
					msgDlg.Destroy ();
				} else {
					goodName = true;
				}
			}

			// Only an accepted name reaches conduiteFile and CurFolder.
			this.conduiteFile = file;
			this.CurFolder = dlg.CurrentFolder;
			dlg.Destroy ();
			return this.SaveFile ();
		}

		private bool SaveFile () {
			// With no file there is nowhere to write, so it returns false.
			if (this.conduiteFile == null) {
				return false;
			}
			// FileInfo garde l'etat lu a sa creation : sans Refresh, un fichier ecrit depuis n'aurait pas de copie.
			this.conduiteFile.Refresh ();
			// Before it is overwritten, the current file is copied beside itself under a name
			// ending in its last write time as yyyyMMdd-HHmm and .bak; an older backup with the
			// same name, from a file last written in the same minute, is overwritten.
			if (this.conduiteFile.Exists) {
				this.conduiteFile.CopyTo (string.Format ("{0}.{1:yyyyMMdd-HHmm}.bak", this.conduiteFile.FullName, this.conduiteFile.LastWriteTime), true);
			}
			// FileMode.Create truncates an existing file. The hash comes from the same XmlDocument
			// that is written, so VerifSauvegarde sees no changes right after a save.
			using (FileStream fs = conduiteFile.Open (FileMode.Create, FileAccess.Write)) {
				XmlDocument xmldoc = Conduite.Courante.Save ();
				xmldoc.Save (fs);
				this.lastSaveHash = xmldoc.InnerXml.GetHashCode ();
				fs.Close ();
				return true;
			}
		}

		protected void OnOpenActionActivated (object sender, System.EventArgs e) {
			FileChooserDialog dlg = new FileChooserDialog ("Ouvrir ...", this, FileChooserAction.Open, "Annuler", ResponseType.Cancel, "Ouvrir", ResponseType.Accept);
			dlg.Filter = new FileFilter();
			dlg.Filter.AddPattern ("*.dmx2");
			dlg.SetCurrentFolder (this.CurFolder);

			if (dlg.Run () != (int)ResponseType.Accept || dlg.Filename == null) {
				dlg.Destroy ();
				return;
			}
			FileInfo file = new FileInfo (dlg.Filename);
			this.CurFolder = dlg.CurrentFolder;
			dlg.Destroy ();
			this.OpenFile (file);
		}

		public void OpenFile (FileInfo file) {
			// A file that does not exist is ignored without a message.
			if (!file.Exists) {
				return;
			}
			try {
				XmlDocument xmldoc;
				using (FileStream fs = file.OpenRead ()) {
					xmldoc = new XmlDocument ();
					// With no resolver the loader does not fetch external DTDs or entities named
					// in the document.
					xmldoc.XmlResolver = null;
					xmldoc.Load (fs);
					fs.Close ();
				}
				// The Conduite is built inside the try so a malformed file reaches the error
				// dialog; the file and hash are recorded only after it succeeds, and the hash
				// makes the just-opened state count as saved.
				new Conduite(xmldoc);
				this.conduiteFile = file;
				this.lastSaveHash = xmldoc.InnerXml.GetHashCode ();
			} catch (Exception ex) {
				// On failure any current Conduite is disposed so the window goes back to its empty
				// state.
				if (Conduite.Courante != null)
					Conduite.Courante.Dispose ();
				MessageDialog msgDlg = new MessageDialog (this, DialogFlags.Modal, MessageType.Error, ButtonsType.Close, false, "Impossible d'ouvrir {0} :\n{1}", file.Name, ex.Message);
				msgDlg.Run ();
				msgDlg.Destroy ();
				return;
			}
			// Sequencer panels are added only after a successful load; on failure the method
			// shows the error and returns before touching the panels.
			foreach (Sequenceur s in Conduite.Courante.Sequenceurs) {
				this.AddSeqUI (s);
			}
			this.MajWidgets ();
			this.NextUpdateFull ();
		}

		protected void OnCircuitsActionActivated (object sender, System.EventArgs e) {
			// Circuit changes can alter the list of bars, so the next Update rebuilds it.
			GestionCircuits dlgCirc = new GestionCircuits (this);
			dlgCirc.Run ();
			dlgCirc.Destroy ();
			this.NextUpdateFull ();
		}

		protected void OnSeqLinActionActivated (object sender, System.EventArgs e) {
			// Each add-sequencer handler follows the same order: create the sequencer, register it
			// with the Conduite, add its panel, then request a full update so the grid gains its
			// column.
			Sequenceur s = new SequenceurLineaire ();
			Conduite.Courante.AjoutSequenceur (s);
			this.AddSeqUI (s);
			this.NextUpdateFull ();
		}

		private void AddSeqUI (Sequenceur s) {
			// A Notebook page gets a tab labelled with the sequencer's name; a VBox would stack
			// the panels instead.
			if (this.seqCtn is Notebook) {
				((Notebook)this.seqCtn).AppendPage (s.GetUI (), new Label (s.Name));
			} else if (this.seqCtn is VBox) {
				((VBox)this.seqCtn).Add (s.GetUI ());
			}
			this.seqCtn.ShowAll ();
		}

		protected void OnShowAllActionActivated (object sender, System.EventArgs e) {
			// Destroys every panel and builds a fresh one per sequencer, in the Conduite's order.
			foreach (Widget w in this.seqCtn.Children) {
				w.Destroy ();
			}
			foreach (Sequenceur sequenceur in Conduite.Courante.Sequenceurs) {
				this.AddSeqUI (sequenceur);
			}

		}

		protected void OnSeqMacroActionActivated (object sender, System.EventArgs e) {
			Sequenceur s = new SequenceurMacro ();
			Conduite.Courante.AjoutSequenceur (s);
			this.AddSeqUI (s);
			this.NextUpdateFull ();
		}

		protected void OnSeqSonActionActivated (object sender, System.EventArgs e) {
			Sequenceur s = new SequenceurSon ();
			Conduite.Courante.AjoutSequenceur (s);
			this.AddSeqUI (s);
			this.NextUpdateFull ();
		}

		public void NextUpdateFull () {
			this.fullUpdateFlag = true;
		}

		public void ScheduleUpdate () {
			// Coalesces requests: while an Update is pending, further calls do nothing.
			// Application.Invoke runs Update on the GTK main loop, so callers on other threads
			// never touch widgets directly.
			if (this.updScheduled) {
				return;
			}
			this.updScheduled = true;
			Application.Invoke (this.Update);
		}

		private void Update (object sender, System.EventArgs e) {
			// The info label is refreshed even when no Conduite is loaded.
			this.lblInfo.Text = Info.GetInfo ();
			if (Conduite.Courante == null) {
				// Sans ce reset, une mise a jour arrivee apres la fermeture bloquerait toutes les suivantes.
				this.updScheduled = false;
				return;
			}
			// Each child that is a SequenceurUI receives the full flag; any other child is
			// skipped.
			foreach (Widget w in this.seqCtn.Children) {
				SequenceurUI ui = w as SequenceurUI;
				if (ui != null) {
					ui.Update (this.fullUpdateFlag);
				}
			}
			this.MajCircuits (this.fullUpdateFlag);
			// The escaped dot is a literal, so the value is rounded to a whole number of tenths
			// and a dot is placed before its last digit: 12345 ms gives 123.45, rounds to 123 and
			// shows 12.3, while 500 ms shows 0.5.
			this.timeLabel.LabelProp = String.Format ("{0:0\\.0}", Conduite.Courante.SequenceurMaitre.TimeStamp.TotalMilliseconds / 100d);
			this.lblPage.LabelProp = Conduite.Courante.Midi.CurrentPage.ToString ();
			// Sequencer columns are rebuilt only on full updates; otherwise the grid is redrawn
			// only when the master sequencer reports an effect change.
			if (this.fullUpdateFlag) {
				this.ConstruitMatriceSeqColumns ();
			}
			if (Conduite.Courante.SequenceurMaitre.EffetChange ()) {
				this.MatriceUI.QueueDraw ();
			}
			// The flag is cleared only after every reader above has used it.
			this.fullUpdateFlag = false;
			// This assignment raises ValueChanged while updScheduled is still true, which tells
			// OnMasterScaleValueChanged not to write the value back; updScheduled is cleared only
			// afterwards.
			this.masterScale.Value = Conduite.Courante.Master;
			this.updScheduled = false;
		}

		protected void MajWidgets () {
			// With a Conduite, every editing control is enabled, New and Open are disabled so no
			// second Conduite can be started from the toolbar, the title shows its name and the
			// grid is built. Without one it does the reverse and also tears down the grid, circuit
			// bars and sequencer panels.
			if (Conduite.Courante != null) {
				this.btnAjoutLigne.Sensitive = this.closeAction.Sensitive = this.saveAsAction.Sensitive = this.midiAction.Sensitive = this.connectAction.Sensitive = this.seqSonAction.Sensitive = this.btnBlackOut.Sensitive = this.btnPause.Sensitive =
					this.saveAction.Sensitive = this.circAction.Sensitive = this.seqMacroAction.Sensitive = this.seqLinAction.Sensitive = this.masterScale.Sensitive = this.universAction.Sensitive = this.showAllAction.Sensitive =
					this.btnGoBack.Sensitive = this.btnGo.Sensitive = this.btnRetireLigne.Sensitive = true;
				this.openAction.Sensitive = this.newAction.Sensitive = false;
				this.Title = "Loupiottes - " + Conduite.Courante.Name;
				this.ConstruitMatrice ();
			} else {
				this.btnAjoutLigne.Sensitive = this.closeAction.Sensitive = this.saveAsAction.Sensitive = this.midiAction.Sensitive = this.connectAction.Sensitive = this.seqSonAction.Sensitive = this.btnBlackOut.Sensitive = this.btnPause.Sensitive =
					this.saveAction.Sensitive = this.circAction.Sensitive = this.seqMacroAction.Sensitive = this.seqLinAction.Sensitive = this.masterScale.Sensitive = this.universAction.Sensitive = this.showAllAction.Sensitive =
					this.btnGoBack.Sensitive = this.btnGo.Sensitive = this.btnRetireLigne.Sensitive = false;
				this.openAction.Sensitive = this.newAction.Sensitive = true;
				this.Title = "Loupiottes";
				this.DetruitMatrice ();
				// Bars are removed from the box, not destroyed.
				foreach (Widget w in this.vboxCircuits.Children) {
					this.vboxCircuits.Remove (w);
				}
				if (this.seqCtn != null) {
					foreach (Widget w in this.seqCtn.Children) {
						w.Destroy ();
					}	
				}
			}
		}

		/// <summary>
		/// A full pass rebuilds one bar per circuit, labelled with its one-based position and name,
		/// such as '3 - name'. Every pass then sets each bar's fraction from the circuit's current
		/// value out of 255: 255 fills the bar and 128 gives about 0.5.
		/// </summary>
		protected void MajCircuits (bool full) {
			ProgressBar progressbar;
			int i = 0;
			if (full) {
				foreach (Widget w in this.vboxCircuits.Children) {
					this.vboxCircuits.Remove (w);
				}
				foreach (Circuit circuit in Conduite.Courante.Circuits) {
					this.vboxCircuits.PackStart (progressbar = new ProgressBar (), false, false, 0);
					progressbar.Text = (++i).ToString () + " - " + circuit.Name;
					progressbar.HeightRequest = 14;
					progressbar.Data [circuitKey] = circuit;
					progressbar.Name = "pb";
				}
				this.vboxCircuits.ShowAll ();
			}
			foreach (Widget w in this.vboxCircuits.Children) {
				// Every child is taken to be a bar built above, with its Circuit in Data.
				progressbar = (ProgressBar)w;
				progressbar.Fraction = (progressbar.Data [circuitKey] as Circuit).ValeurCourante / 255d;
			}
		}

		protected void OnMasterScaleValueChanged (object sender, System.EventArgs e) {
			// Only user moves reach Conduite.Master; changes made by Update, which runs with
			// updScheduled set, are not written back. The int cast drops any fraction.
			if (!this.updScheduled) {
				Conduite.Courante.Master = (int)this.masterScale.Value;
			}
			this.ChangeCouleurInfo ();
		}

		public void ToggleFullscreen () {
			// The toolbar icon switches between enter and leave fullscreen to match the new state.
			if (!this.isfullscreen) {
				this.Fullscreen ();
				this.isfullscreen = true;
				this.fullscreenAction1.StockId = "gtk-leave-fullscreen";
			} else {
				this.Unfullscreen ();
				this.isfullscreen = false;
				this.fullscreenAction1.StockId = "gtk-fullscreen";
			}
		}

		protected void OnFullscreenAction1Activated (object sender, System.EventArgs e) {
			this.ToggleFullscreen ();
		}

		protected void OnUniversActionActivated (object sender, System.EventArgs e) {
			// Reuses the open window if there is one; udlgDestroyed clears the field when it
			// closes.
			if (this.uDlg != null) {
				this.uDlg.Show ();
				return;
			}
			this.uDlg = new EditionUnivers (this);
			this.uDlg.ShowAll ();
			this.uDlg.Destroyed += this.udlgDestroyed;
		}

		private void udlgDestroyed (object sender, EventArgs e) {
			this.uDlg = null;
		}

		protected void OnConnectActionActivated (object sender, System.EventArgs e) {
			if (this.dDlg != null) {
				this.dDlg.Show ();
				return;
			}
			this.dDlg = new GestionDriversUI ();
			this.dDlg.ShowAll ();
			this.dDlg.Destroyed += (a, b) => { this.dDlg = null; };
		}

		protected void OnBtnPauseToggled (object sender, System.EventArgs e) {
			Conduite.Courante.Pause = this.btnPause.Active;
			this.ChangeCouleurInfo ();
		}

		protected void OnBtnBlackOutToggled (object sender, System.EventArgs e) {
			Conduite.Courante.BlackOut = this.btnBlackOut.Active;
			this.ChangeCouleurInfo ();
		}

		private void ChangeCouleurInfo () {
			// The colour shows the state that matters most: red for blackout, then yellow for
			// pause, then pale blue when master is not 100, otherwise the normal background.
			if (Conduite.Courante.BlackOut) {
				this.evInfo.ModifyBg (StateType.Normal, new Gdk.Color (255, 100, 100));
			} else if (Conduite.Courante.Pause) {
				this.evInfo.ModifyBg (StateType.Normal, new Gdk.Color (255, 255, 100));
			} else if (Conduite.Courante.Master != 100) {
				this.evInfo.ModifyBg (StateType.Normal, new Gdk.Color (205, 205, 255));
			} else {
				this.evInfo.ModifyBg (StateType.Normal, this.Style.Background (StateType.Normal));
			}
		}

		protected void OnSelectColorActionActivated (object sender, System.EventArgs e) {
			// A style.gtkrc in the working directory takes precedence over the copy embedded in
			// the assembly; ResetRcStyles then applies the parsed styles to this window's widgets
			// again.
			if (File.Exists ("style.gtkrc")) {
				Rc.Parse ("style.gtkrc");
			} else {
				using (Stream s = Assembly.GetExecutingAssembly ().GetManifestResourceStream ("style.gtkrc")) {
					using (TextReader tr = new StreamReader (s)) {
						Rc.ParseString (tr.ReadToEnd ());
					}
				}
			}
			this.ResetRcStyles ();
		}

		protected void OnAboutActionActivated (object sender, System.EventArgs e) {
			About aboutDlg = new About ();
			aboutDlg.Show ();
			aboutDlg.Run ();
		}

		protected void OnMidiActionActivated (object sender, System.EventArgs e) {
			// The MIDI window is only opened while a Conduite is loaded.
			if (Conduite.Courante == null) {
				return;
			}
			if (this.mDlg != null) {
				this.mDlg.Show ();
				return;
			}
			this.mDlg = new GestionMidiUI ();
			this.mDlg.ShowAll ();
			this.mDlg.Destroyed += (a, b) => { this.mDlg = null; };
		}

		// construction de l'interface

		private void AjouteIcone (Button btn, string icone) {
			// Centres an icon at drag-and-drop size, with an empty label beside it two pixels
			// apart, inside the button.
			Alignment align = new Alignment (0.5f, 0.5f, 0f, 0f);
			HBox box = new HBox ();
			box.Spacing = 2;
			Image img = new Image ();
			img.Pixbuf = Stetic.IconLoader.LoadIcon (this, icone, IconSize.Dnd);
			box.Add (img);
			box.Add (new Label ());
			align.Add (box);
			btn.Add (align);
		}

		/// <summary>
		/// Packs w so it keeps its requested size, with no expand and no fill inside the box.
		/// </summary>
		private static void AjouteFixe (Box box, Widget w) {
			box.Add (w);
			Box.BoxChild child = (Box.BoxChild)box [w];
			child.Expand = false;
			child.Fill = false;
		}

		protected virtual void Build () {
			// Builds the window in code: actions and their initial sensitivity first, then the
			// left column of buttons, time, master fader and MIDI page, then the grid and circuit
			// panes, then the two toolbars; signal handlers are connected last, after Show.
			// Actions left insensitive here are the ones MajWidgets enables once a Conduite
			// exists.
			Stetic.Gui.Initialize (this);
			// actions
			this.UIManager = new UIManager ();
			ActionGroup grp = new ActionGroup ("Default");
			this.openAction = new Gtk.Action ("openAction", "_Ouvrir", "Ouvrir", "gtk-open");
			this.openAction.ShortLabel = "_Ouvrir";
			grp.Add (this.openAction, null);
			this.saveAction = new Gtk.Action ("saveAction", null, "Enregistrer", "gtk-save");
			this.saveAction.Sensitive = false;
			grp.Add (this.saveAction, null);
			this.saveAsAction = new Gtk.Action ("saveAsAction", null, "Enregistrer sous ...", "gtk-save-as");
			this.saveAsAction.Sensitive = false;
			grp.Add (this.saveAsAction, null);
			this.quitAction = new Gtk.Action ("quitAction", null, "Quitter", "gtk-quit");
			grp.Add (this.quitAction, null);
			this.closeAction = new Gtk.Action ("closeAction", null, "Fermer", "gtk-close");
			this.closeAction.Sensitive = false;
			grp.Add (this.closeAction, null);
			this.TestAction = new Gtk.Action ("TestAction", "Test", null, null);
			this.TestAction.ShortLabel = "Test";
			grp.Add (this.TestAction, null);
			this.circAction = new Gtk.Action ("circAction", "Gestion des Circuits", "Gestion des Circuits", "circuits");
			this.circAction.Sensitive = false;
			this.circAction.ShortLabel = "Circuits";
			grp.Add (this.circAction, null);
			this.propertiesAction = new Gtk.Action ("propertiesAction", "Circuits", null, "gtk-properties");
			this.propertiesAction.ShortLabel = "Circuits";
			grp.Add (this.propertiesAction, null);
			this.FichierAction = new Gtk.Action ("FichierAction", "_Fichier", null, null);
			this.FichierAction.ShortLabel = "_Fichier";
			grp.Add (this.FichierAction, null);
			this.newAction = new Gtk.Action ("newAction", null, "Nouvelle Conduite", "gtk-new");
			grp.Add (this.newAction, null);
			this.seqLinAction = new Gtk.Action ("seqLinAction", "Ajout Sequenceur", "Ajouter un sequenceur lineraire", "tirettes");
			this.seqLinAction.Sensitive = false;
			this.seqLinAction.ShortLabel = "Ajout Sequenceur";
			grp.Add (this.seqLinAction, null);
			this.fullscreenAction = new Gtk.Action ("fullscreenAction", "_Plein écran", null, "gtk-fullscreen");
			this.fullscreenAction.ShortLabel = "_Plein écran";
			grp.Add (this.fullscreenAction, null);
			this.fullscreenAction1 = new Gtk.Action ("fullscreenAction1", "_Plein écran", "Plein Ecran", "gtk-fullscreen");
			this.fullscreenAction1.ShortLabel = "_Plein écran";
			grp.Add (this.fullscreenAction1, null);
			this.showAllAction = new Gtk.Action ("showAllAction", "ShowAll", "Tout réafficher", "gtk-refresh");
			this.showAllAction.Sensitive = false;
			this.showAllAction.ShortLabel = "ShowAll";
			grp.Add (this.showAllAction, null);
			this.universAction = new Gtk.Action ("universAction", "Univers", "Gestion des Univers", "gtk-execute");
			this.universAction.Sensitive = false;
			this.universAction.ShortLabel = "Univers";
			grp.Add (this.universAction, null);
			this.connectAction = new Gtk.Action ("connectAction", null, "Connecter d'un boitier", "gtk-connect");
			grp.Add (this.connectAction, null);
			this.seqMacroAction = new Gtk.Action ("seqMacroAction", null, "Ajouter un sequenceur macro", "gtk-index");
			this.seqMacroAction.Sensitive = false;
			grp.Add (this.seqMacroAction, null);
			this.selectColorAction = new Gtk.Action ("selectColorAction", null, "Recharger le theme", "gtk-select-color");
			grp.Add (this.selectColorAction, null);
			this.aboutAction = new Gtk.Action ("aboutAction", null, null, "gtk-about");
			grp.Add (this.aboutAction, null);
			this.midiAction = new Gtk.Action ("midiAction", null, null, "gtk-preferences");
			grp.Add (this.midiAction, null);
			this.connectAction1 = new Gtk.Action ("connectAction1", "Connection Midi", null, "gtk-connect");
			this.connectAction1.ShortLabel = "Connection Midi";
			grp.Add (this.connectAction1, null);
			this.selectColorAction1 = new Gtk.Action ("selectColorAction1", null, null, "gtk-select-color");
			grp.Add (this.selectColorAction1, null);
			this.seqSonAction = new Gtk.Action ("seqSonAction", null, null, "gtk-cdrom");
			this.seqSonAction.Sensitive = false;
			grp.Add (this.seqSonAction, null);
			this.UIManager.InsertActionGroup (grp, 0);
			// Adding the accelerator group makes the actions' keyboard shortcuts work in this
			// window.
			this.AddAccelGroup (this.UIManager.AccelGroup);
			this.Name = "DMX2.MainWindow";
			this.Title = "MainWindow";
			this.WindowPosition = WindowPosition.CenterOnParent;
			this.BorderWidth = 3;

			this.vbox1 = new VBox ();
			this.vbox1.Name = "vbox1";
			this.vbox1.Spacing = 6;
			this.hbox1 = new HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			this.vbox2 = new VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;

			// boutons
			this.btnGo = new Button ();
			this.btnGo.CanFocus = true;
			// Widget names matter: the delegate in EventPopup switches on strings matching btnGo,
			// btnGoBack and masterScale.
			this.btnGo.Name = "btnGo";
			this.btnGo.UseUnderline = true;
			this.AjouteIcone (this.btnGo, "gtk-goto-last");
			AjouteFixe (this.vbox2, this.btnGo);

			this.btnGoBack = new Button ();
			this.btnGoBack.CanFocus = true;
			this.btnGoBack.Name = "btnGoBack";
			this.btnGoBack.UseUnderline = true;
			this.AjouteIcone (this.btnGoBack, "gtk-goto-first");
			AjouteFixe (this.vbox2, this.btnGoBack);

			this.btnAjoutLigne = new Button ();
			this.btnAjoutLigne.TooltipMarkup = "Ajoute ligne sous\ncelle selectionnée";
			this.btnAjoutLigne.CanFocus = true;
			this.btnAjoutLigne.Name = "btnAjoutLigne";
			this.btnAjoutLigne.UseUnderline = true;
			this.AjouteIcone (this.btnAjoutLigne, "gtk-add");
			AjouteFixe (this.vbox2, this.btnAjoutLigne);

			this.btnRetireLigne = new Button ();
			this.btnRetireLigne.TooltipMarkup = "Retire la ligne selectionnée";
			this.btnRetireLigne.CanFocus = true;
			this.btnRetireLigne.Name = "btnRetireLigne";
			this.btnRetireLigne.UseUnderline = true;
			this.AjouteIcone (this.btnRetireLigne, "gtk-remove");
			AjouteFixe (this.vbox2, this.btnRetireLigne);

			this.btnBlackOut = new ToggleButton ();
			this.btnBlackOut.TooltipMarkup = "Blackout";
			this.btnBlackOut.CanFocus = true;
			this.btnBlackOut.Name = "btnBlackOut";
			this.btnBlackOut.UseUnderline = true;
			this.AjouteIcone (this.btnBlackOut, "gtk-no");
			AjouteFixe (this.vbox2, this.btnBlackOut);

			this.btnPause = new ToggleButton ();
			this.btnPause.TooltipMarkup = "Pause";
			this.btnPause.CanFocus = true;
			this.btnPause.Name = "btnPause";
			this.btnPause.UseUnderline = true;
			this.AjouteIcone (this.btnPause, "gtk-media-pause");
			AjouteFixe (this.vbox2, this.btnPause);

			// temps
			this.evBBox = new EventBox ();
			this.evBBox.Name = "evBBox";
			this.timeLabel = new Label ();
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Ypad = 8;
			this.timeLabel.LabelProp = "<big>0.00</big>";
			this.timeLabel.UseMarkup = true;
			this.timeLabel.Justify = Justification.Center;
			// Rotated 90 degrees so the time fits the narrow button column.
			this.timeLabel.Angle = 90d;
			this.evBBox.Add (this.timeLabel);
			AjouteFixe (this.vbox2, this.evBBox);

			// master
			this.masterScale = new VScale (null);
			this.masterScale.TooltipMarkup = "Master";
			this.masterScale.HeightRequest = 75;
			this.masterScale.Name = "masterScale";
			this.masterScale.Inverted = true;
			// The range runs from 0 to 100 and starts at 100, the value ChangeCouleurInfo treats
			// as neutral; Inverted puts the high end at the top.
			this.masterScale.Adjustment.Upper = 100d;
			this.masterScale.Adjustment.PageIncrement = 10d;
			this.masterScale.Adjustment.StepIncrement = 1d;
			this.masterScale.Adjustment.Value = 100d;
			this.masterScale.DrawValue = true;
			this.masterScale.Digits = 0;
			this.masterScale.ValuePos = PositionType.Top;
			this.vbox2.Add (this.masterScale);

			// page midi
			this.evBBox1 = new EventBox ();
			this.evBBox1.Name = "evBBox1";
			this.vbox3 = new VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			this.lblPage = new Label ();
			this.lblPage.Name = "lblPage";
			this.lblPage.LabelProp = "0";
			AjouteFixe (this.vbox3, this.lblPage);
			this.lblpagesmall = new Label ();
			this.lblpagesmall.HeightRequest = 28;
			this.lblpagesmall.Name = "lblpagesmall";
			this.lblpagesmall.LabelProp = "midi\npage";
			this.lblpagesmall.UseMarkup = true;
			this.vbox3.Add (this.lblpagesmall);
			((Box.BoxChild)this.vbox3 [this.lblpagesmall]).Fill = false;
			this.evBBox1.Add (this.vbox3);
			AjouteFixe (this.vbox2, this.evBBox1);

			AjouteFixe (this.hbox1, this.vbox2);
			this.vseparator1 = new VSeparator ();
			this.vseparator1.Name = "vseparator1";
			AjouteFixe (this.hbox1, this.vseparator1);

			// panneaux
			this.hpaned1 = new HPaned ();
			this.hpaned1.CanFocus = true;
			this.hpaned1.Name = "hpaned1";
			// Initial divider positions in pixels; Resize false on the first panes keeps the grid
			// from growing when the window widens.
			this.hpaned1.Position = 776;
			this.hpaned2 = new HPaned ();
			this.hpaned2.CanFocus = true;
			this.hpaned2.Name = "hpaned2";
			this.hpaned2.Position = 177;
			this.GtkScrolledWindow2 = new ScrolledWindow ();
			this.GtkScrolledWindow2.Name = "GtkScrolledWindow2";
			this.GtkScrolledWindow2.ShadowType = ShadowType.In;
			this.MatriceUI = new NodeView ();
			this.MatriceUI.CanFocus = true;
			this.MatriceUI.Name = "MatriceUI";
			this.MatriceUI.RulesHint = true;
			this.GtkScrolledWindow2.Add (this.MatriceUI);
			// The grid fills the first pane of hpaned2; the constructor puts the sequencer
			// Notebook in the second.
			this.hpaned2.Add (this.GtkScrolledWindow2);
			((Paned.PanedChild)this.hpaned2 [this.GtkScrolledWindow2]).Resize = false;
			this.hpaned1.Add (this.hpaned2);
			((Paned.PanedChild)this.hpaned1 [this.hpaned2]).Resize = false;

			// circuits
			this.scrolledwindow2 = new ScrolledWindow ();
			this.scrolledwindow2.WidthRequest = 150;
			this.scrolledwindow2.CanFocus = true;
			this.scrolledwindow2.Name = "scrolledwindow2";
			this.scrolledwindow2.ShadowType = ShadowType.In;
			Viewport viewport = new Viewport ();
			viewport.ShadowType = ShadowType.None;
			this.vboxCircuits = new VBox ();
			this.vboxCircuits.Name = "vboxCircuits";
			this.vboxCircuits.Spacing = 2;
			viewport.Add (this.vboxCircuits);
			this.scrolledwindow2.Add (viewport);
			this.hpaned1.Add (this.scrolledwindow2);
			// The circuit pane neither grows with the window nor shrinks below its 150-pixel width
			// request.
			Paned.PanedChild pcCircuits = (Paned.PanedChild)this.hpaned1 [this.scrolledwindow2];
			pcCircuits.Resize = false;
			pcCircuits.Shrink = false;
			this.hbox1.Add (this.hpaned1);
			this.vbox1.Add (this.hbox1);

			this.hseparator1 = new HSeparator ();
			this.hseparator1.Name = "hseparator1";
			AjouteFixe (this.vbox1, this.hseparator1);

			// barres d'outils
			this.hbox4 = new HBox ();
			this.hbox4.Name = "hbox4";
			this.hbox4.Spacing = 6;
			// The toolbar is described in UI XML that names actions from the group, and GetWidget
			// returns the built toolbar by its path.
			this.UIManager.AddUiFromString ("<ui><toolbar name='toolbar7'><toolitem name='circAction' action='circAction'/><toolitem name='seqLinAction' action='seqLinAction'/><toolitem name='seqMacroAction' action='seqMacroAction'/><toolitem name='seqSonAction' action='seqSonAction'/><separator/><toolitem name='showAllAction' action='showAllAction'/><toolitem name='fullscreenAction1' action='fullscreenAction1'/><toolitem name='universAction' action='universAction'/><toolitem name='midiAction' action='midiAction'/><toolitem name='connectAction' action='connectAction'/></toolbar></ui>");
			this.toolbar7 = (Toolbar)this.UIManager.GetWidget ("/toolbar7");
			this.toolbar7.Name = "toolbar7";
			this.toolbar7.ShowArrow = false;
			AjouteFixe (this.hbox4, this.toolbar7);

			this.evInfo = new EventBox ();
			this.evInfo.Name = "evInfo";
			this.lblInfo = new Label ();
			this.lblInfo.Name = "lblInfo";
			this.lblInfo.LabelProp = "info";
			this.evInfo.Add (this.lblInfo);
			this.hbox4.Add (this.evInfo);

			this.UIManager.AddUiFromString ("<ui><toolbar name='toolbar8'><toolitem name='newAction' action='newAction'/><toolitem name='openAction' action='openAction'/><toolitem name='saveAction' action='saveAction'/><toolitem name='saveAsAction' action='saveAsAction'/><toolitem name='closeAction' action='closeAction'/><toolitem name='aboutAction' action='aboutAction'/><toolitem name='quitAction' action='quitAction'/></toolbar></ui>");
			this.toolbar8 = (Toolbar)this.UIManager.GetWidget ("/toolbar8");
			this.toolbar8.Name = "toolbar8";
			this.toolbar8.ShowArrow = false;
			this.toolbar8.ToolbarStyle = ToolbarStyle.Icons;
			AjouteFixe (this.hbox4, this.toolbar8);
			AjouteFixe (this.vbox1, this.hbox4);

			this.Add (this.vbox1);
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			this.DefaultWidth = 1027;
			this.DefaultHeight = 709;
			this.Show ();

			// signaux
			this.DeleteEvent += this.OnDeleteEvent;
			this.openAction.Activated += this.OnOpenActionActivated;
			this.saveAction.Activated += this.OnSaveActionActivated;
			this.saveAsAction.Activated += this.OnSaveAsActionActivated;
			this.quitAction.Activated += this.OnQuitActionActivated;
			this.closeAction.Activated += this.OnCloseActionActivated;
			this.circAction.Activated += this.OnCircuitsActionActivated;
			this.newAction.Activated += this.OnNewActionActivated;
			this.seqLinAction.Activated += this.OnSeqLinActionActivated;
			this.fullscreenAction1.Activated += this.OnFullscreenAction1Activated;
			this.showAllAction.Activated += this.OnShowAllActionActivated;
			this.universAction.Activated += this.OnUniversActionActivated;
			this.connectAction.Activated += this.OnConnectActionActivated;
			this.seqMacroAction.Activated += this.OnSeqMacroActionActivated;
			this.selectColorAction.Activated += this.OnSelectColorActionActivated;
			this.aboutAction.Activated += this.OnAboutActionActivated;
			this.midiAction.Activated += this.OnMidiActionActivated;
			this.selectColorAction1.Activated += this.OnSelectColorActionActivated;
			this.seqSonAction.Activated += this.OnSeqSonActionActivated;
			this.btnGo.Clicked += this.OnBtnGoClicked;
			this.btnGoBack.Clicked += this.OnBtnGoBackClicked;
			this.btnAjoutLigne.Clicked += this.OnBtnAjoutLigneClicked;
			this.btnRetireLigne.Clicked += this.OnBtnRetireLigneClicked;
			this.btnBlackOut.Toggled += this.OnBtnBlackOutToggled;
			this.btnPause.Toggled += this.OnBtnPauseToggled;
			this.masterScale.ValueChanged += this.OnMasterScaleValueChanged;
			this.MatriceUI.CursorChanged += this.OnMatriceUICursorChanged;
		}
	}
}
