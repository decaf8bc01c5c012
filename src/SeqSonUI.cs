/*
 * Displays and drives a SequenceurSon sound sequencer in a GTK panel: a numbered file list, the
 * position, elapsed and remaining time, state text, a progress bar and a volume slider, with
 * buttons and a command entry that call straight into the sequencer. Build creates and wires the
 * widgets, and the constructor then attaches a one-column list model to the file view. The
 * override Update refreshes the display from the sequencer, rebuilding the list only on a full
 * update or when updateflag is set. Update and OnListFilesCursorChanged share the updating flag.
 * The ff and rw flags, set while the seek buttons are held, move the play time inside Update.
 */
using System;
using Gtk;

namespace  DMX2 {
	[System.ComponentModel.ToolboxItem(true)]
	public class SeqSonUI : SequenceurUI
	{
		/// <summary>
		/// Holds one path string per row in the same order as sequenceur.Files, so a row index is
		/// also an index into Files and into sequenceur.Index.
		/// </summary>
		private Gtk.ListStore lsFiles;
		SequenceurSon sequenceur;
		/// <summary>
		/// Starts true so the first Update rebuilds the list even when called with full false;
		/// Update clears it afterwards, and outside code can set it to force the next rebuild.
		/// </summary>
		public bool updateflag = true;

		private Gtk.UIManager UIManager;
		private Gtk.Action closeAction;
		private Gtk.Action mediaPlayAction;
		private Gtk.Action mediaPauseAction;
		private Gtk.Action mediaStopAction;
		private Gtk.Action mediaPreviousAction;
		private Gtk.Action mediaRewindAction;
		private Gtk.Action mediaForwardAction;
		private Gtk.Action mediaNextAction;
		private Gtk.Action actAddFile;
		private Gtk.Action actDelFile;
		private Gtk.Action preferencesAction;
		private Gtk.Action closeAction1;
		private Gtk.Action preferencesAction1;
		private Gtk.Frame frame1;
		private Gtk.Alignment GtkAlignment;
		private Gtk.VBox vbox2;
		private Gtk.HBox hbox1;
		private Gtk.VBox vbox3;
		private Gtk.EventBox evBBox;
		private Gtk.HBox hbox2;
		private Gtk.Label posLabel;
		private Gtk.Label titleLabel;
		private Gtk.Label timeLabel;
		private Gtk.ProgressBar pbCur;
		private Gtk.HBox hbox3;
		private Gtk.Button btnPlay;
		private Gtk.Button btnPause;
		private Gtk.Button btnStop;
		private Gtk.Button btnPrev;
		private Gtk.Button btnRewind;
		private Gtk.Button btnForward;
		private Gtk.Button btnNext;
		private Gtk.Entry txtGoto;
		private Gtk.Button btnGoto;
		private Gtk.VScale sclVolume;
		private Gtk.Toolbar toolbar4;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		private Gtk.NodeView listFiles;
		private Gtk.Label label1;
		private Gtk.Label titreLabel;
		
		/// <summary>
		/// Build must run first because buildListFiles and the context-menu hookup use listFiles
		/// and frame1, which Build creates; sequenceur is assigned before any render callback can
		/// read it.
		/// </summary>
		public SeqSonUI (SequenceurSon s) : base(s) {
			Build ();
			sequenceur = s;
			buildListFiles ();
		    // Hands the frame and RenamePopup to a ContextMenuHelper; the instance is not kept in
		    // a field.
		    new ContextMenuHelper(this.frame1, new EventHandler<ContextMenuEventArgs>(this.RenamePopup));
					
		}
		/// <summary>
		/// Both columns read the model's single string column through cell data functions, so the
		/// number and name are computed at draw time and not stored in the model.
		/// </summary>
		public void buildListFiles() {
			lsFiles = new Gtk.ListStore(typeof(string));
			
			listFiles.EnableGridLines = Gtk.TreeViewGridLines.Both;
        	Gtk.TreeViewColumn tvcNum = new Gtk.TreeViewColumn();
        	Gtk.CellRendererText tvcNumCell = new Gtk.CellRendererText();

        	tvcNum.Title = "N°";
        	tvcNum.PackStart(tvcNumCell, true);

        	tvcNum.SetCellDataFunc(tvcNumCell, new Gtk.TreeCellDataFunc(RenderNum));

        	listFiles.AppendColumn(tvcNum);

        	Gtk.TreeViewColumn tvcFile = new Gtk.TreeViewColumn();
        	Gtk.CellRendererText tvcFileCell = new Gtk.CellRendererText();

        	tvcFile.Title = "Nom";
        	tvcFile.PackStart(tvcFileCell, true);

        	tvcFile.SetCellDataFunc(tvcFileCell, new Gtk.TreeCellDataFunc(RenderFile));

        	listFiles.AppendColumn(tvcFile);
			
			// Attaching the model here leaves the view empty until UpdListFiles fills lsFiles.
			listFiles.Model = lsFiles;
		}
		
		/// <summary>
		/// Rebuilds the rows from scratch so their order and count match sequenceur.Files exactly;
		/// every add, delete and full Update goes through here.
		/// </summary>
		private void UpdListFiles() {
			lsFiles.Clear();
			
			foreach(String s in sequenceur.Files) {
				lsFiles.AppendValues(s);
			}
		}
		
		/// <summary>
		/// Shows the 1-based position of the row's path in sequenceur.Files, with "-&gt;" in front
		/// for the current file. Example: Files [a, b, c] with CurFile b gives "-&gt;2" on the
		/// second row. IndexOf finds the first match, so a path listed twice gets the same number
		/// on both rows.
		/// </summary>
		private void RenderNum(Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell,
                                        Gtk.TreeModel tree_model, Gtk.TreeIter iter)
        {
            string num = "";

            // With no current Conduite the cell text is left untouched.
            if (Conduite.Courante==null) return;
            string sfile = tree_model.GetValue(iter,0) as String;
            // mark the current file
            if(sequenceur.CurFile==sfile) num += "->";

            (cell as Gtk.CellRendererText).Text = num + (sequenceur.Files.IndexOf(sfile)+1).ToString();
		}
		
		/// <summary>
		/// Shows the stored path as is; like RenderNum it sets nothing while Conduite.Courante is
		/// null.
		/// </summary>
		private void RenderFile(Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell,
                                        Gtk.TreeModel tree_model, Gtk.TreeIter iter)
        {
            if (Conduite.Courante==null) return;
            string sfile = tree_model.GetValue(iter,0) as String;

            (cell as Gtk.CellRendererText).Text =  sfile;
		}
		
		/// <summary>
		/// A new single-item menu is built on every request; the item reacts to a button press and
		/// not to Activated.
		/// </summary>
		private void RenamePopup(object sender, ContextMenuEventArgs e) {
			Gtk.Menu RenamePop = new Gtk.Menu();
			
			Gtk.MenuItem menuItem = new Gtk.MenuItem("Renommer le Sequenceur");
			menuItem.ButtonPressEvent+=OnRenameItemButtonPressed;
			RenamePop.Add(menuItem);
			
			RenamePop.ShowAll();
			
			RenamePop.Popup();
		}
		
		/// <summary>
		/// Opens a dialog whose entry is prefilled with the current name. Ok is the default button
		/// and ActivatesDefault is set, so Enter in the entry also confirms.
		/// </summary>
		private void OnRenameItemButtonPressed(object o, Gtk.ButtonPressEventArgs args) {
			Gtk.Dialog dlg = new Gtk.Dialog("Nouveau Nom ?", GetAncestor(Gtk.Window.GType) as Gtk.Window,
		                                  Gtk.DialogFlags.DestroyWithParent);
           
            Gtk.Entry txt = new Gtk.Entry(sequenceur.Name);

            dlg.AddButton(Gtk.Stock.Ok, Gtk.ResponseType.Ok).GrabDefault();
            dlg.AddButton(Gtk.Stock.Cancel, Gtk.ResponseType.Cancel);

            dlg.VBox.Add(txt);

            dlg.VBox.ShowAll();

            txt.ActivatesDefault=true;
            
            // Run blocks until a response; only Ok changes the name, and the frame title is
            // updated at the same time so the two stay equal.
            if (dlg.Run()==((int)ResponseType.Ok))
            {
                sequenceur.Name=txt.Text ;
                titreLabel.Text = sequenceur.Name;
            }
            // The dialog is destroyed on every outcome, including Cancel or closing the window.
            dlg.Destroy();
        }
		
		
		/// <summary>
		/// While updating is true, cursor moves made by SelectionneLigne are not written back to
		/// sequenceur.Index by OnListFilesCursorChanged.
		/// </summary>
		public override void Update (bool full)
		{
			
			updating = true;
			// The list rebuild and reselection run only when asked for, so ordinary periodic
			// updates leave the user's list selection alone.
			if(full || updateflag) {
				this.UpdListFiles();
				this.SelectionneLigne();
			}
			updateflag = false;
			
			// Setting the slider may raise ValueChanged, whose handler writes the value back to
			// sequenceur.Volume as a uint.
			sclVolume.Value = sequenceur.Volume;
			// Index is 0-based and the label is 1-based: Index 0 shows "n°1".
			posLabel.Text = String.Format("n°{0}",sequenceur.Index+1) ;
		
			// cur is read before the seek below, so the labels and bar show the time from before
			// this call's shift.
			TimeSpan tot = sequenceur.Duration, cur = sequenceur.PlayTime;
			// While a seek button is held, each Update call moves the play time by one second; the
			// speed therefore follows how often Update is called.
			if(ff) sequenceur.PlayTime += TimeSpan.FromSeconds(1);
			if(rw) sequenceur.PlayTime += TimeSpan.FromSeconds(-1);
			
			// Times are shown as minutes, seconds and milliseconds. Example: tot 3:00 and cur 0:45
			// give elapsed 00:45.000 and remaining 02:15.000.
			timeLabel.LabelProp = String.Format("<small>elap.</small>{0:mm\\:ss\\.fff}\n<small>rem. </small>{1:mm\\:ss\\.fff}",cur, tot - cur);
			
			titleLabel.LabelProp = sequenceur.State;			
			
			// A zero duration gives 0 so the division never runs. Example: 45 s of 180 s gives
			// 0.25.
			pbCur.Fraction = tot==TimeSpan.Zero?0:cur.TotalMilliseconds/tot.TotalMilliseconds;
			
			updating = false;
		}
		
		/// <summary>
		/// Returns the first index of the first selected row's path, which equals the file's
		/// position in sequenceur.Files, or -1 when nothing is selected.
		/// </summary>
		private int IndexSelection() {
			Gtk.TreePath[] selp = listFiles.Selection.GetSelectedRows();
			
			/*if no file is selected */
			if(selp.Length==0) return -1;

			return listFiles.Selection.GetSelectedRows()[0].Indices[0];
		}
			
		
		/// <summary>
		/// Adds the chosen files after the selected row. With row 2 selected the first file is
		/// requested at position 3, and with nothing selected (-1) at position 0. Whatever AddFile
		/// returns becomes the base for the next file's position.
		/// </summary>
		protected void OnActAddFileActivated (object sender, System.EventArgs e)
		{
			FileChooserDialog filedialog = new FileChooserDialog("Ouvrir ...", this.Parent as Gtk.Window, FileChooserAction.Open, "Annuler", ResponseType.Cancel, "Ouvrir", ResponseType.Accept);
			filedialog.SelectMultiple = true;

			// Any response but Ouvrir (Cancel, Escape, closing the window) or an empty choice
			// closes the dialog without changing the list.
			if(filedialog.Run()!=((int)Gtk.ResponseType.Accept) || filedialog.Filename==null) {
				filedialog.Destroy();
				return;
			}
			
			int sel = this.IndexSelection();

						
			// Filenames is used here in place of the dialog's own Filenames property.
			foreach(string str in Filenames(filedialog)) {
				sel = sequenceur.AddFile(sel+1, str);
				// When no file is current yet, the first added file makes Index 0 so the sequencer
				// has a current file.
				if(sequenceur.CurFile.Equals(String.Empty)) sequenceur.Index = 0;
			}
				
			filedialog.Destroy();						
			// Only the list is rebuilt; the cursor is not moved to sequenceur.Index here.
			this.UpdListFiles();
		}
		
		// FileChooser.Filenames of Debian's gtk-sharp2 frees the list twice and crashes the
		// program at the next collection; the list is read here instead.
		[System.Runtime.InteropServices.DllImport("libgtk-x11-2.0.so.0")]
		static extern IntPtr gtk_file_chooser_get_filenames(IntPtr chooser);
		[System.Runtime.InteropServices.DllImport("libglib-2.0.so.0")]
		static extern void g_slist_free(IntPtr list);
		/// <summary>
		/// Walks the GSList that GTK returns: each node holds the string pointer at offset 0 and
		/// the next node at offset IntPtr.Size. Each string is converted and freed by
		/// FilenamePtrToStringGFree, then g_slist_free frees the nodes themselves. An empty
		/// selection gives a null list and an empty result.
		/// </summary>
		static System.Collections.Generic.List<string> Filenames(FileChooserDialog dlg) {
			var noms = new System.Collections.Generic.List<string>();
			IntPtr l = gtk_file_chooser_get_filenames(dlg.Handle);
			for (IntPtr n = l; n != IntPtr.Zero; n = System.Runtime.InteropServices.Marshal.ReadIntPtr(n, IntPtr.Size))
				noms.Add(GLib.Marshaller.FilenamePtrToStringGFree(System.Runtime.InteropServices.Marshal.ReadIntPtr(n)));
			g_slist_free(l);
			return noms;
		}
		
		/// <summary>
		/// Moves the view's cursor to the row of sequenceur.Index with no focus column, so the
		/// current file is also shown as selected.
		/// </summary>
		private void SelectionneLigne() {
			int sel = sequenceur.Index;
			listFiles.SetCursor(new TreePath(new int[] { sel }), null, false);
		}
		
		/// <summary>
		/// Deletes the file at the selected row and rebuilds the list; the selection is not
		/// restored afterwards.
		/// </summary>
		protected void OnActDelFileActivated (object sender, System.EventArgs e)
		{		
			int sel = this.IndexSelection();

			/*on ne peut pas supprimer ce qui n'existe pas*/
			if(sel==-1) return;
			
			sequenceur.DelFile(sel);
			
			this.UpdListFiles();	
		}
		
		protected void OnCloseAction1Activated (object sender, System.EventArgs e)
		{
			// Destroys this panel widget itself.
			this.Destroy ();
		}

		/// <summary>
		/// The arrow in the N° column comes from CurFile, so the view is redrawn, and then the
		/// cursor follows the new Index.
		/// </summary>
		protected void OnBtnNextClicked (object sender, System.EventArgs e)
		{
			sequenceur.Index++;
			listFiles.QueueDraw();
			SelectionneLigne();
		}
		
		protected void OnBtnPlayClicked (object sender, System.EventArgs e)
		{
			// Play, Pause and Stop pass straight to the sequencer; the displayed state changes at
			// the next Update.
			sequenceur.Play();
		}

		protected void OnBtnPauseClicked (object sender, System.EventArgs e)
		{
			sequenceur.Pause();	
		}

		protected void OnBtnStopClicked (object sender, System.EventArgs e)
		{
			sequenceur.Stop();
		}

		protected void OnBtnPrevClicked (object sender, System.EventArgs e)
		{
			// Mirrors OnBtnNextClicked in the other direction.
			sequenceur.Index--;
			listFiles.QueueDraw();
			SelectionneLigne();
		}

		protected void OnBtnRewindPressed (object sender, System.EventArgs e)
		{
			// Pressed and Released only toggle the flag; the seeking itself happens in Update.
			rw = true;
		}
		
		
		protected void OnBtnRewindReleased (object sender, System.EventArgs e)
		{
			rw = false;
		}
		
		
		protected void OnBtnForwardPressed (object sender, System.EventArgs e)
		{
			ff = true;
		}
		
		
		protected void OnBtnForwardReleased (object sender, System.EventArgs e)
		{
			ff = false;
		}
		
		
		/// <summary>
		/// The slider has 0 decimal digits and a 0 to 100 range, so the cast to uint keeps the
		/// whole value.
		/// </summary>
		protected void OnSclVolumeValueChanged (object sender, System.EventArgs e)
		{
			sequenceur.Volume = (uint)sclVolume.Value;
		}
		
		protected void OnBtnGotoClicked (object sender, System.EventArgs e)
		{
			// Sends the entry text unchanged to sequenceur.Command; label1 shows the command
			// format to the user.
			sequenceur.Command(txtGoto.Text);				
		}
		/// <summary>
		/// Shared with Update: true only while Update runs, so cursor changes made during a refresh
		/// do not write back to sequenceur.Index.
		/// </summary>
		bool updating = false;
		/// <summary>
		/// Only a cursor placed in the first (N°) column selects the current file; clicking a name
		/// moves the selection but leaves sequenceur.Index as it was.
		/// </summary>
		protected void OnListFilesCursorChanged (object sender, System.EventArgs e)
		{
			if (updating) return;
			
			Gtk.TreePath path;
			Gtk.TreeViewColumn column;
			
			listFiles.GetCursor(out path, out column);
			
			if(listFiles.Columns[0]==column) {
				sequenceur.Index = IndexSelection();
			}
		}
		
		/// <summary>
		/// Set while the forward or rewind button is held down, and read by Update.
		/// </summary>
		bool ff = false, rw = false;
		
		#region Stetic generated code
		/// <summary>
		/// Builds the widget tree: a frame titled by titreLabel holds the player controls, volume
		/// slider and toolbar in a row, with the file list and the command help below. It then
		/// connects every handler.
		/// </summary>
		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			// Widget SeqSonUI
			Stetic.BinContainer binContainer1 = Stetic.BinContainer.Attach (this);
			// All the actions go into one group, but the UI string below puts only closeAction1,
			// actAddFile and actDelFile on the toolbar.
			this.UIManager = new global::Gtk.UIManager ();
			global::Gtk.ActionGroup w1 = new global::Gtk.ActionGroup ("Default");
			this.closeAction = new global::Gtk.Action ("closeAction", null, null, "gtk-close");
			w1.Add (this.closeAction, null);
			this.mediaPlayAction = new global::Gtk.Action ("mediaPlayAction", null, null, "gtk-media-play");
			w1.Add (this.mediaPlayAction, null);
			this.mediaPauseAction = new global::Gtk.Action ("mediaPauseAction", null, null, "gtk-media-pause");
			w1.Add (this.mediaPauseAction, null);
			this.mediaStopAction = new global::Gtk.Action ("mediaStopAction", null, null, "gtk-media-stop");
			w1.Add (this.mediaStopAction, null);
			this.mediaPreviousAction = new global::Gtk.Action ("mediaPreviousAction", null, null, "gtk-media-previous");
			w1.Add (this.mediaPreviousAction, null);
			this.mediaRewindAction = new global::Gtk.Action ("mediaRewindAction", null, null, "gtk-media-rewind");
			w1.Add (this.mediaRewindAction, null);
			this.mediaForwardAction = new global::Gtk.Action ("mediaForwardAction", null, null, "gtk-media-forward");
			w1.Add (this.mediaForwardAction, null);
			this.mediaNextAction = new global::Gtk.Action ("mediaNextAction", null, null, "gtk-media-next");
			w1.Add (this.mediaNextAction, null);
			this.actAddFile = new global::Gtk.Action ("actAddFile", null, null, "gtk-add");
			w1.Add (this.actAddFile, null);
			this.actDelFile = new global::Gtk.Action ("actDelFile", null, null, "gtk-remove");
			w1.Add (this.actDelFile, null);
			this.preferencesAction = new global::Gtk.Action ("preferencesAction", null, null, "gtk-preferences");
			w1.Add (this.preferencesAction, null);
			this.closeAction1 = new global::Gtk.Action ("closeAction1", null, null, "gtk-close");
			w1.Add (this.closeAction1, null);
			this.preferencesAction1 = new global::Gtk.Action ("preferencesAction1", null, null, "gtk-preferences");
			w1.Add (this.preferencesAction1, null);
			this.UIManager.InsertActionGroup (w1, 0);
			this.Name = "DMX2.SeqSonUI";
			// Container child DMX2.SeqSonUI.Gtk.Container+ContainerChild
			this.frame1 = new global::Gtk.Frame ();
			this.frame1.Name = "frame1";
			this.frame1.ShadowType = ((global::Gtk.ShadowType)(1));
			// Container child frame1.Gtk.Container+ContainerChild
			this.GtkAlignment = new global::Gtk.Alignment (0F, 0F, 1F, 1F);
			this.GtkAlignment.Name = "GtkAlignment";
			this.GtkAlignment.LeftPadding = ((uint)(12));
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			this.vbox2 = new global::Gtk.VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2.Gtk.Box+BoxChild
			this.hbox1 = new global::Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1.Gtk.Box+BoxChild
			this.vbox3 = new global::Gtk.VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3.Gtk.Box+BoxChild
			this.evBBox = new global::Gtk.EventBox ();
			this.evBBox.Name = "evBBox";
			// Container child evBBox.Gtk.Container+ContainerChild
			this.hbox2 = new global::Gtk.HBox ();
			this.hbox2.WidthRequest = 300;
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2.Gtk.Box+BoxChild
			this.posLabel = new global::Gtk.Label ();
			this.posLabel.HeightRequest = 33;
			this.posLabel.Name = "posLabel";
			this.posLabel.Xpad = 15;
			this.posLabel.Xalign = 0F;
			this.posLabel.LabelProp = "<big>n° 0</big>";
			this.posLabel.UseMarkup = true;
			this.hbox2.Add (this.posLabel);
			global::Gtk.Box.BoxChild w3 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.posLabel]));
			w3.Position = 0;
			w3.Expand = false;
			w3.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.titleLabel = new global::Gtk.Label ();
			this.titleLabel.Name = "titleLabel";
			this.titleLabel.UseMarkup = true;
			this.titleLabel.Wrap = true;
			this.hbox2.Add (this.titleLabel);
			global::Gtk.Box.BoxChild w4 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.titleLabel]));
			w4.Position = 1;
			w4.Fill = false;
			// Container child hbox2.Gtk.Box+BoxChild
			this.timeLabel = new global::Gtk.Label ();
			this.timeLabel.HeightRequest = 33;
			this.timeLabel.Name = "timeLabel";
			this.timeLabel.Xpad = 15;
			this.timeLabel.LabelProp = "<small>00.0</small>";
			this.timeLabel.UseMarkup = true;
			this.timeLabel.Justify = ((global::Gtk.Justification)(1));
			this.hbox2.Add (this.timeLabel);
			global::Gtk.Box.BoxChild w5 = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.timeLabel]));
			// Packed from the end, so the time label sits at the right edge of the row whatever
			// width the title takes.
			w5.PackType = ((global::Gtk.PackType)(1));
			w5.Position = 2;
			w5.Expand = false;
			w5.Fill = false;
			this.evBBox.Add (this.hbox2);
			this.vbox3.Add (this.evBBox);
			global::Gtk.Box.BoxChild w7 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.evBBox]));
			w7.Position = 0;
			w7.Expand = false;
			w7.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.pbCur = new global::Gtk.ProgressBar ();
			this.pbCur.Name = "pbCur";
			this.vbox3.Add (this.pbCur);
			global::Gtk.Box.BoxChild w8 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.pbCur]));
			w8.Position = 1;
			w8.Expand = false;
			w8.Fill = false;
			// Container child vbox3.Gtk.Box+BoxChild
			this.hbox3 = new global::Gtk.HBox ();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnPlay = new global::Gtk.Button ();
			this.btnPlay.CanFocus = true;
			this.btnPlay.Name = "btnPlay";
			this.btnPlay.UseUnderline = true;
			// Container child btnPlay.Gtk.Container+ContainerChild
			global::Gtk.Alignment w9 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment.Gtk.Container+ContainerChild
			global::Gtk.HBox w10 = new global::Gtk.HBox ();
			w10.Spacing = 2;
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Image w11 = new global::Gtk.Image ();
			w11.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-play", global::Gtk.IconSize.Menu);
			w10.Add (w11);
			// Container child GtkHBox.Gtk.Container+ContainerChild
			global::Gtk.Label w12 = new global::Gtk.Label ();
			w10.Add (w12);
			w9.Add (w10);
			this.btnPlay.Add (w9);
			this.hbox3.Add (this.btnPlay);
			global::Gtk.Box.BoxChild w16 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnPlay]));
			w16.Position = 0;
			w16.Expand = false;
			w16.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnPause = new global::Gtk.Button ();
			this.btnPause.CanFocus = true;
			this.btnPause.Name = "btnPause";
			this.btnPause.UseUnderline = true;
			// Container child btnPause.Gtk.Container+ContainerChild
			global::Gtk.Alignment w17 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment1.Gtk.Container+ContainerChild
			global::Gtk.HBox w18 = new global::Gtk.HBox ();
			w18.Spacing = 2;
			// Container child GtkHBox1.Gtk.Container+ContainerChild
			global::Gtk.Image w19 = new global::Gtk.Image ();
			w19.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-pause", global::Gtk.IconSize.Menu);
			w18.Add (w19);
			// Container child GtkHBox1.Gtk.Container+ContainerChild
			global::Gtk.Label w20 = new global::Gtk.Label ();
			w18.Add (w20);
			w17.Add (w18);
			this.btnPause.Add (w17);
			this.hbox3.Add (this.btnPause);
			global::Gtk.Box.BoxChild w24 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnPause]));
			w24.Position = 1;
			w24.Expand = false;
			w24.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnStop = new global::Gtk.Button ();
			this.btnStop.CanFocus = true;
			this.btnStop.Name = "btnStop";
			this.btnStop.UseUnderline = true;
			// Container child btnStop.Gtk.Container+ContainerChild
			global::Gtk.Alignment w25 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment2.Gtk.Container+ContainerChild
			global::Gtk.HBox w26 = new global::Gtk.HBox ();
			w26.Spacing = 2;
			// Container child GtkHBox2.Gtk.Container+ContainerChild
			global::Gtk.Image w27 = new global::Gtk.Image ();
			w27.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-stop", global::Gtk.IconSize.Menu);
			w26.Add (w27);
			// Container child GtkHBox2.Gtk.Container+ContainerChild
			global::Gtk.Label w28 = new global::Gtk.Label ();
			w26.Add (w28);
			w25.Add (w26);
			this.btnStop.Add (w25);
			this.hbox3.Add (this.btnStop);
			global::Gtk.Box.BoxChild w32 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnStop]));
			w32.Position = 2;
			w32.Expand = false;
			w32.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnPrev = new global::Gtk.Button ();
			this.btnPrev.CanFocus = true;
			this.btnPrev.Name = "btnPrev";
			this.btnPrev.UseUnderline = true;
			// Container child btnPrev.Gtk.Container+ContainerChild
			global::Gtk.Alignment w33 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment3.Gtk.Container+ContainerChild
			global::Gtk.HBox w34 = new global::Gtk.HBox ();
			w34.Spacing = 2;
			// Container child GtkHBox3.Gtk.Container+ContainerChild
			global::Gtk.Image w35 = new global::Gtk.Image ();
			w35.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-previous", global::Gtk.IconSize.Menu);
			w34.Add (w35);
			// Container child GtkHBox3.Gtk.Container+ContainerChild
			global::Gtk.Label w36 = new global::Gtk.Label ();
			w34.Add (w36);
			w33.Add (w34);
			this.btnPrev.Add (w33);
			this.hbox3.Add (this.btnPrev);
			global::Gtk.Box.BoxChild w40 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnPrev]));
			w40.Position = 3;
			w40.Expand = false;
			w40.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnRewind = new global::Gtk.Button ();
			this.btnRewind.CanFocus = true;
			this.btnRewind.Name = "btnRewind";
			this.btnRewind.UseUnderline = true;
			// Container child btnRewind.Gtk.Container+ContainerChild
			global::Gtk.Alignment w41 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment4.Gtk.Container+ContainerChild
			global::Gtk.HBox w42 = new global::Gtk.HBox ();
			w42.Spacing = 2;
			// Container child GtkHBox4.Gtk.Container+ContainerChild
			global::Gtk.Image w43 = new global::Gtk.Image ();
			w43.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-rewind", global::Gtk.IconSize.Menu);
			w42.Add (w43);
			// Container child GtkHBox4.Gtk.Container+ContainerChild
			global::Gtk.Label w44 = new global::Gtk.Label ();
			w42.Add (w44);
			w41.Add (w42);
			this.btnRewind.Add (w41);
			this.hbox3.Add (this.btnRewind);
			global::Gtk.Box.BoxChild w48 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnRewind]));
			w48.Position = 4;
			w48.Expand = false;
			w48.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnForward = new global::Gtk.Button ();
			this.btnForward.CanFocus = true;
			this.btnForward.Name = "btnForward";
			this.btnForward.UseUnderline = true;
			// Container child btnForward.Gtk.Container+ContainerChild
			global::Gtk.Alignment w49 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment5.Gtk.Container+ContainerChild
			global::Gtk.HBox w50 = new global::Gtk.HBox ();
			w50.Spacing = 2;
			// Container child GtkHBox5.Gtk.Container+ContainerChild
			global::Gtk.Image w51 = new global::Gtk.Image ();
			w51.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-forward", global::Gtk.IconSize.Menu);
			w50.Add (w51);
			// Container child GtkHBox5.Gtk.Container+ContainerChild
			global::Gtk.Label w52 = new global::Gtk.Label ();
			w50.Add (w52);
			w49.Add (w50);
			this.btnForward.Add (w49);
			this.hbox3.Add (this.btnForward);
			global::Gtk.Box.BoxChild w56 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnForward]));
			w56.Position = 5;
			w56.Expand = false;
			w56.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnNext = new global::Gtk.Button ();
			this.btnNext.CanFocus = true;
			this.btnNext.Name = "btnNext";
			this.btnNext.UseUnderline = true;
			// Container child btnNext.Gtk.Container+ContainerChild
			global::Gtk.Alignment w57 = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			// Container child GtkAlignment6.Gtk.Container+ContainerChild
			global::Gtk.HBox w58 = new global::Gtk.HBox ();
			w58.Spacing = 2;
			// Container child GtkHBox6.Gtk.Container+ContainerChild
			global::Gtk.Image w59 = new global::Gtk.Image ();
			w59.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-media-next", global::Gtk.IconSize.Menu);
			w58.Add (w59);
			// Container child GtkHBox6.Gtk.Container+ContainerChild
			global::Gtk.Label w60 = new global::Gtk.Label ();
			w58.Add (w60);
			w57.Add (w58);
			this.btnNext.Add (w57);
			this.hbox3.Add (this.btnNext);
			global::Gtk.Box.BoxChild w64 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnNext]));
			w64.Position = 6;
			w64.Expand = false;
			w64.Fill = false;
			// Container child hbox3.Gtk.Box+BoxChild
			this.txtGoto = new global::Gtk.Entry ();
			this.txtGoto.CanFocus = true;
			this.txtGoto.Name = "txtGoto";
			this.txtGoto.IsEditable = true;
			this.txtGoto.InvisibleChar = '•';
			this.hbox3.Add (this.txtGoto);
			global::Gtk.Box.BoxChild w65 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.txtGoto]));
			w65.Position = 7;
			// Container child hbox3.Gtk.Box+BoxChild
			this.btnGoto = new global::Gtk.Button ();
			this.btnGoto.CanFocus = true;
			this.btnGoto.Name = "btnGoto";
			this.btnGoto.UseUnderline = true;
			this.btnGoto.Label = "Cmd";
			this.hbox3.Add (this.btnGoto);
			global::Gtk.Box.BoxChild w66 = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btnGoto]));
			w66.Position = 8;
			w66.Expand = false;
			w66.Fill = false;
			this.vbox3.Add (this.hbox3);
			global::Gtk.Box.BoxChild w67 = ((global::Gtk.Box.BoxChild)(this.vbox3 [this.hbox3]));
			w67.Position = 2;
			w67.Expand = false;
			w67.Fill = false;
			this.hbox1.Add (this.vbox3);
			global::Gtk.Box.BoxChild w68 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.vbox3]));
			w68.Position = 0;
			// Container child hbox1.Gtk.Box+BoxChild
			this.sclVolume = new global::Gtk.VScale (null);
			this.sclVolume.WidthRequest = 20;
			this.sclVolume.CanFocus = true;
			this.sclVolume.Name = "sclVolume";
			// Inverted puts 100 at the top; the range is 0 to 100 in steps of 1 (10 per page),
			// starting at 100.
			this.sclVolume.Inverted = true;
			this.sclVolume.Adjustment.Upper = 100;
			this.sclVolume.Adjustment.PageIncrement = 10;
			this.sclVolume.Adjustment.StepIncrement = 1;
			this.sclVolume.Adjustment.Value = 100;
			this.sclVolume.DrawValue = true;
			this.sclVolume.Digits = 0;
			this.sclVolume.ValuePos = ((global::Gtk.PositionType)(3));
			this.hbox1.Add (this.sclVolume);
			global::Gtk.Box.BoxChild w69 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.sclVolume]));
			w69.Position = 1;
			w69.Expand = false;
			w69.Fill = false;
			// Container child hbox1.Gtk.Box+BoxChild
			this.UIManager.AddUiFromString ("<ui><toolbar name='toolbar4'><toolitem name='closeAction1' action='closeAction1' /><" +
					"toolitem name='actAddFile' action='actAddFile' /><toolitem name='actDelFile' actio" +
					"n='actDelFile' /></toolbar></ui>");
			this.toolbar4 = ((global::Gtk.Toolbar)(this.UIManager.GetWidget ("/toolbar4")));
			this.toolbar4.Name = "toolbar4";
			// A vertical, icon-only toolbar without an overflow arrow, placed to the right of the
			// volume slider.
			this.toolbar4.Orientation = ((global::Gtk.Orientation)(1));
			this.toolbar4.ShowArrow = false;
			this.toolbar4.ToolbarStyle = ((global::Gtk.ToolbarStyle)(0));
			this.toolbar4.IconSize = ((global::Gtk.IconSize)(2));
			this.hbox1.Add (this.toolbar4);
			global::Gtk.Box.BoxChild w70 = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.toolbar4]));
			w70.Position = 2;
			w70.Expand = false;
			w70.Fill = false;
			this.vbox2.Add (this.hbox1);
			global::Gtk.Box.BoxChild w71 = ((global::Gtk.Box.BoxChild)(this.vbox2 [this.hbox1]));
			w71.Position = 0;
			w71.Expand = false;
			w71.Fill = false;
			// Container child vbox2.Gtk.Box+BoxChild
			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = ((global::Gtk.ShadowType)(1));
			// Container child GtkScrolledWindow.Gtk.Container+ContainerChild
			this.listFiles = new global::Gtk.NodeView ();
			this.listFiles.CanFocus = true;
			this.listFiles.Name = "listFiles";
			this.listFiles.RulesHint = true;
			this.GtkScrolledWindow.Add (this.listFiles);
			this.vbox2.Add (this.GtkScrolledWindow);
			global::Gtk.Box.BoxChild w73 = ((global::Gtk.Box.BoxChild)(this.vbox2 [this.GtkScrolledWindow]));
			w73.Position = 1;
			// Container child vbox2.Gtk.Box+BoxChild
			this.label1 = new global::Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = "Commands : \n[XX][gMM:SS.f][vVOL,T][p|ps|s]\n(FileNumber)(g=goto)(v=volume,fade in/" +
			"out time)(p=play,ps=pause,s=stop)";
			this.label1.UseMarkup = true;
			this.vbox2.Add (this.label1);
			global::Gtk.Box.BoxChild w74 = ((global::Gtk.Box.BoxChild)(this.vbox2 [this.label1]));
			w74.Position = 2;
			w74.Expand = false;
			w74.Fill = false;
			this.GtkAlignment.Add (this.vbox2);
			this.frame1.Add (this.GtkAlignment);
			// Container child frame1.Gtk.Frame+LabelChild
			this.titreLabel = new global::Gtk.Label ();
			this.titreLabel.Name = "titreLabel";
			this.titreLabel.LabelProp = "Sequenceur Son";
			this.titreLabel.UseMarkup = true;
			// titreLabel is the frame's title, which OnRenameItemButtonPressed updates when the
			// sequencer is renamed.
			this.frame1.LabelWidget = this.titreLabel;
			this.Add (this.frame1);
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			binContainer1.SetUiManager (this.UIManager);
			// The children are shown but the panel itself starts hidden, so whoever embeds it has
			// to show it.
			this.Hide ();
			this.closeAction1.Activated += new global::System.EventHandler (this.OnCloseAction1Activated);
			this.actAddFile.Activated += new global::System.EventHandler (this.OnActAddFileActivated);
			this.actDelFile.Activated += new global::System.EventHandler (this.OnActDelFileActivated);
			this.btnPlay.Clicked += new global::System.EventHandler (this.OnBtnPlayClicked);
			this.btnPause.Clicked += new global::System.EventHandler (this.OnBtnPauseClicked);
			this.btnStop.Clicked += new global::System.EventHandler (this.OnBtnStopClicked);
			this.btnPrev.Clicked += new global::System.EventHandler (this.OnBtnPrevClicked);
			this.btnRewind.Pressed += new global::System.EventHandler (this.OnBtnRewindPressed);
			this.btnRewind.Released += new global::System.EventHandler (this.OnBtnRewindReleased);
			this.btnForward.Pressed += new global::System.EventHandler (this.OnBtnForwardPressed);
			this.btnForward.Released += new global::System.EventHandler (this.OnBtnForwardReleased);
			this.btnNext.Clicked += new global::System.EventHandler (this.OnBtnNextClicked);
			this.btnGoto.Clicked += new global::System.EventHandler (this.OnBtnGotoClicked);
			this.sclVolume.ValueChanged += new global::System.EventHandler (this.OnSclVolumeValueChanged);
			// CursorChanged fires for both user clicks and SetCursor calls, which is why its
			// handler checks the updating flag.
			this.listFiles.CursorChanged += new global::System.EventHandler (this.OnListFilesCursorChanged);
		}
		#endregion
	}
}
