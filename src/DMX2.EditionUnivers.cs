/*
 * Builds the universe editing dialog's widget tree and then connects its event handlers. The top
 * row holds the universe combo and the add, delete, reset and straight-patch buttons. The second
 * row edits one dimmer through a toggle, a number spin, circuit and function combos, and two
 * parameter entries. Below these is a notebook with a dimmer list and a circuit list, and a Close
 * button sits in the action area. The handlers and the combo and list models come from the other
 * part of the class, which calls Build before touching any widget.
 */
namespace DMX2
{
	public partial class EditionUnivers
	{
		/// <summary>
		/// Holds a single empty action group named "Default". Its accelerator group is attached to
		/// the window right after it is created.
		/// </summary>
		private global::Gtk.UIManager UIManager;
		private global::Gtk.HBox hbox2;
		private global::Gtk.Label label1;
		private global::Gtk.ComboBox cbUnivers;
		private global::Gtk.HBox hbox3;
		private global::Gtk.Button btAdd;
		private global::Gtk.Button btDel;
		private global::Gtk.Button btReset;
		private global::Gtk.Button btPatchDroit;
		private global::Gtk.HSeparator hseparator1;
		private global::Gtk.HBox hbox1;
		private global::Gtk.ToggleButton btAllume;
		private global::Gtk.SpinButton spinDimmer;
		private global::Gtk.Label label6;
		private global::Gtk.ComboBox cbCircuit;
		private global::Gtk.ComboBox cbFT;
		private global::Gtk.Label lbParam1;
		private global::Gtk.Entry txtParam1;
		private global::Gtk.Label lbParam2;
		private global::Gtk.Entry txtParam2;
		private global::Gtk.Notebook notebook1;
		private global::Gtk.ScrolledWindow GtkScrolledWindow;
		private global::Gtk.TreeView tvDimm;
		private global::Gtk.Label label2;
		private global::Gtk.ScrolledWindow GtkScrolledWindow1;
		private global::Gtk.TreeView tvCircuits;
		private global::Gtk.Label label5;
		private global::Gtk.Button buttonCancel;

		/// <summary>
		/// Every widget field stays null until this runs, so the constructor must call it before
		/// any code that fills combos or lists.
		/// </summary>
		protected virtual void Build ()
		{
			global::Stetic.Gui.Initialize (this);
			this.UIManager = new global::Gtk.UIManager ();
			global::Gtk.ActionGroup defaultGroup = new global::Gtk.ActionGroup ("Default");
			this.UIManager.InsertActionGroup (defaultGroup, 0);
			this.AddAccelGroup (this.UIManager.AccelGroup);
			this.Name = "DMX2.EditionUnivers";
			// Marks the dialog as a utility window and centres it over the parent window passed to
			// the constructor.
			this.TypeHint = global::Gdk.WindowTypeHint.Utility;
			this.WindowPosition = global::Gtk.WindowPosition.CenterOnParent;

			// The dialog's own VBox and ActionArea are filled here rather than a new top container
			// being created.
			global::Gtk.VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = ((uint)(2));

			this.hbox2 = new global::Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;

			this.label1 = new global::Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.LabelProp = "Univers :";
			this.hbox2.Add (this.label1);
			// Box child properties are reached through the box indexer after Add. Position sets
			// the order, and Expand and Fill set to false keep the label at its natural size.
			global::Gtk.Box.BoxChild label1Child = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.label1]));
			label1Child.Position = 0;
			label1Child.Expand = false;
			label1Child.Fill = false;

			// A plain combo: the constructor gives it a store of UniversDMX and renders names itself.
			this.cbUnivers = new global::Gtk.ComboBox ();
			this.cbUnivers.Name = "cbUnivers";
			this.hbox2.Add (this.cbUnivers);
			global::Gtk.Box.BoxChild cbUniversChild = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.cbUnivers]));
			cbUniversChild.Position = 1;
			cbUniversChild.Expand = false;
			cbUniversChild.Fill = false;

			this.hbox3 = new global::Gtk.HBox ();
			this.hbox3.Name = "hbox3";
			this.hbox3.Spacing = 6;

			this.btAdd = new global::Gtk.Button ();
			this.btAdd.CanFocus = true;
			this.btAdd.Name = "btAdd";
			this.btAdd.UseUnderline = true;
			// An alignment at 0.5/0.5 with zero scale centres the icon and label box inside the
			// button without stretching it. Each image button below is built the same way.
			global::Gtk.Alignment btAddAlign = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox btAddBox = new global::Gtk.HBox ();
			btAddBox.Spacing = 2;
			global::Gtk.Image btAddImage = new global::Gtk.Image ();
			// Loads the named stock icon at menu size as the button image.
			btAddImage.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-add", global::Gtk.IconSize.Menu);
			btAddBox.Add (btAddImage);
			global::Gtk.Label btAddLabel = new global::Gtk.Label ();
			btAddLabel.LabelProp = "Nouvel Univers";
			btAddLabel.UseUnderline = true;
			btAddBox.Add (btAddLabel);
			btAddAlign.Add (btAddBox);
			this.btAdd.Add (btAddAlign);
			this.hbox3.Add (this.btAdd);
			global::Gtk.Box.BoxChild btAddChild = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btAdd]));
			btAddChild.Position = 0;
			btAddChild.Expand = false;
			btAddChild.Fill = false;

			this.btDel = new global::Gtk.Button ();
			// Created insensitive, so the button cannot be clicked unless something sets Sensitive
			// later.
			this.btDel.Sensitive = false;
			this.btDel.CanFocus = true;
			this.btDel.Name = "btDel";
			this.btDel.UseUnderline = true;
			global::Gtk.Alignment btDelAlign = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox btDelBox = new global::Gtk.HBox ();
			btDelBox.Spacing = 2;
			global::Gtk.Image btDelImage = new global::Gtk.Image ();
			btDelImage.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-remove", global::Gtk.IconSize.Menu);
			btDelBox.Add (btDelImage);
			global::Gtk.Label btDelLabel = new global::Gtk.Label ();
			btDelLabel.LabelProp = "Supprimer";
			btDelLabel.UseUnderline = true;
			btDelBox.Add (btDelLabel);
			btDelAlign.Add (btDelBox);
			this.btDel.Add (btDelAlign);
			this.hbox3.Add (this.btDel);
			global::Gtk.Box.BoxChild btDelChild = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btDel]));
			btDelChild.Position = 1;
			btDelChild.Expand = false;
			btDelChild.Fill = false;

			this.btReset = new global::Gtk.Button ();
			this.btReset.CanFocus = true;
			this.btReset.Name = "btReset";
			this.btReset.UseUnderline = true;
			global::Gtk.Alignment btResetAlign = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox btResetBox = new global::Gtk.HBox ();
			btResetBox.Spacing = 2;
			global::Gtk.Image btResetImage = new global::Gtk.Image ();
			btResetImage.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-clear", global::Gtk.IconSize.Menu);
			btResetBox.Add (btResetImage);
			global::Gtk.Label btResetLabel = new global::Gtk.Label ();
			btResetLabel.LabelProp = "Réinitialiser";
			btResetLabel.UseUnderline = true;
			btResetBox.Add (btResetLabel);
			btResetAlign.Add (btResetBox);
			this.btReset.Add (btResetAlign);
			this.hbox3.Add (this.btReset);
			global::Gtk.Box.BoxChild btResetChild = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btReset]));
			// End packing puts Reset and Patch Droit at the right of hbox3, apart from Add and
			// Delete, which are packed from the left.
			btResetChild.PackType = global::Gtk.PackType.End;
			btResetChild.Position = 3;
			btResetChild.Expand = false;
			btResetChild.Fill = false;

			this.btPatchDroit = new global::Gtk.Button ();
			this.btPatchDroit.CanFocus = true;
			this.btPatchDroit.Name = "btPatchDroit";
			this.btPatchDroit.UseUnderline = true;
			global::Gtk.Alignment btPatchDroitAlign = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox btPatchDroitBox = new global::Gtk.HBox ();
			btPatchDroitBox.Spacing = 2;
			global::Gtk.Image btPatchDroitImage = new global::Gtk.Image ();
			btPatchDroitImage.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-sort-ascending", global::Gtk.IconSize.Menu);
			btPatchDroitBox.Add (btPatchDroitImage);
			global::Gtk.Label btPatchDroitLabel = new global::Gtk.Label ();
			btPatchDroitLabel.LabelProp = "Patch Droit";
			btPatchDroitLabel.UseUnderline = true;
			btPatchDroitBox.Add (btPatchDroitLabel);
			btPatchDroitAlign.Add (btPatchDroitBox);
			this.btPatchDroit.Add (btPatchDroitAlign);
			this.hbox3.Add (this.btPatchDroit);
			global::Gtk.Box.BoxChild btPatchDroitChild = ((global::Gtk.Box.BoxChild)(this.hbox3 [this.btPatchDroit]));
			btPatchDroitChild.PackType = global::Gtk.PackType.End;
			btPatchDroitChild.Position = 4;
			btPatchDroitChild.Expand = false;
			btPatchDroitChild.Fill = false;

			this.hbox2.Add (this.hbox3);
			global::Gtk.Box.BoxChild hbox3Child = ((global::Gtk.Box.BoxChild)(this.hbox2 [this.hbox3]));
			// hbox3 keeps the default Expand and Fill of Box.Add, so it takes the width left over
			// in hbox2. That is what lets the end-packed buttons reach the dialog's right edge.
			hbox3Child.Position = 2;
			dialogVBox.Add (this.hbox2);
			global::Gtk.Box.BoxChild hbox2Child = ((global::Gtk.Box.BoxChild)(dialogVBox [this.hbox2]));
			hbox2Child.Position = 0;
			hbox2Child.Expand = false;
			hbox2Child.Fill = false;

			this.hseparator1 = new global::Gtk.HSeparator ();
			// The 24 pixel height request widens the gap between the universe row and the dimmer
			// row.
			this.hseparator1.HeightRequest = 24;
			this.hseparator1.Name = "hseparator1";
			dialogVBox.Add (this.hseparator1);
			global::Gtk.Box.BoxChild hseparator1Child = ((global::Gtk.Box.BoxChild)(dialogVBox [this.hseparator1]));
			hseparator1Child.Position = 1;
			hseparator1Child.Expand = false;
			hseparator1Child.Fill = false;

			this.hbox1 = new global::Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;

			// A toggle rather than a plain button. While it is active, OnBtAllumeClicked forces
			// the selected dimmer on.
			this.btAllume = new global::Gtk.ToggleButton ();
			this.btAllume.CanFocus = true;
			this.btAllume.Name = "btAllume";
			this.btAllume.UseUnderline = true;
			global::Gtk.Alignment btAllumeAlign = new global::Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			global::Gtk.HBox btAllumeBox = new global::Gtk.HBox ();
			btAllumeBox.Spacing = 2;
			global::Gtk.Image btAllumeImage = new global::Gtk.Image ();
			btAllumeImage.Pixbuf = global::Stetic.IconLoader.LoadIcon (this, "gtk-find", global::Gtk.IconSize.Menu);
			btAllumeBox.Add (btAllumeImage);
			global::Gtk.Label btAllumeLabel = new global::Gtk.Label ();
			btAllumeLabel.LabelProp = "Allumer !";
			btAllumeLabel.UseUnderline = true;
			btAllumeBox.Add (btAllumeLabel);
			btAllumeAlign.Add (btAllumeBox);
			this.btAllume.Add (btAllumeAlign);
			this.hbox1.Add (this.btAllume);
			global::Gtk.Box.BoxChild btAllumeChild = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.btAllume]));
			btAllumeChild.Position = 0;
			btAllumeChild.Expand = false;
			btAllumeChild.Fill = false;

			// The range 1 to 512 with step 1 holds 1-based dimmer numbers. The handlers subtract
			// one to get a row or array index, so a value of 12 selects row 11 of tvDimm.
			this.spinDimmer = new global::Gtk.SpinButton (1, 512, 1);
			this.spinDimmer.CanFocus = true;
			this.spinDimmer.Name = "spinDimmer";
			// Page Up and Page Down move ten dimmers at a time.
			this.spinDimmer.Adjustment.PageIncrement = 10;
			this.spinDimmer.ClimbRate = 1;
			// Numeric mode only accepts digits in the spin's text.
			this.spinDimmer.Numeric = true;
			// Set before any handler is connected, so this initial value triggers no update.
			this.spinDimmer.Value = 1;
			this.hbox1.Add (this.spinDimmer);
			global::Gtk.Box.BoxChild spinDimmerChild = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.spinDimmer]));
			spinDimmerChild.Position = 1;
			spinDimmerChild.Expand = false;
			spinDimmerChild.Fill = false;

			this.label6 = new global::Gtk.Label ();
			this.label6.Name = "label6";
			this.label6.LabelProp = "Circuit :";
			this.hbox1.Add (this.label6);
			global::Gtk.Box.BoxChild label6Child = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.label6]));
			label6Child.Position = 2;
			label6Child.Expand = false;
			label6Child.Fill = false;

			// A plain combo: ConstruitCBCircuits gives it a store of Circuit objects.
			this.cbCircuit = new global::Gtk.ComboBox ();
			this.cbCircuit.Name = "cbCircuit";
			this.hbox1.Add (this.cbCircuit);
			global::Gtk.Box.BoxChild cbCircuitChild = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.cbCircuit]));
			cbCircuitChild.Position = 3;
			cbCircuitChild.Expand = false;
			cbCircuitChild.Fill = false;

			// NewText gives cbFT a text cell bound to column 0. ConstruitCBFT swaps in a store
			// whose column 0 is the function name, so the same cell shows that name.
			this.cbFT = global::Gtk.ComboBox.NewText ();
			this.cbFT.Name = "cbFT";
			this.hbox1.Add (this.cbFT);
			global::Gtk.Box.BoxChild cbFTChild = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.cbFT]));
			cbFTChild.Position = 4;
			cbFTChild.Expand = false;
			cbFTChild.Fill = false;

			this.lbParam1 = new global::Gtk.Label ();
			this.lbParam1.Name = "lbParam1";
			this.lbParam1.LabelProp = "param 1";
			this.hbox1.Add (this.lbParam1);
			global::Gtk.Box.BoxChild lbParam1Child = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.lbParam1]));
			lbParam1Child.Position = 5;
			lbParam1Child.Expand = false;
			lbParam1Child.Fill = false;

			this.txtParam1 = new global::Gtk.Entry ();
			this.txtParam1.CanFocus = true;
			this.txtParam1.Name = "txtParam1";
			this.txtParam1.IsEditable = true;
			this.txtParam1.InvisibleChar = '•';
			this.hbox1.Add (this.txtParam1);
			global::Gtk.Box.BoxChild txtParam1Child = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.txtParam1]));
			// The entry keeps the default Expand and Fill, so the two parameter entries share
			// whatever width the fixed-size widgets of hbox1 leave.
			txtParam1Child.Position = 6;

			this.lbParam2 = new global::Gtk.Label ();
			this.lbParam2.Name = "lbParam2";
			this.lbParam2.LabelProp = "param2";
			this.hbox1.Add (this.lbParam2);
			global::Gtk.Box.BoxChild lbParam2Child = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.lbParam2]));
			lbParam2Child.Position = 7;
			lbParam2Child.Expand = false;
			lbParam2Child.Fill = false;

			this.txtParam2 = new global::Gtk.Entry ();
			this.txtParam2.CanFocus = true;
			this.txtParam2.Name = "txtParam2";
			this.txtParam2.IsEditable = true;
			this.txtParam2.InvisibleChar = '•';
			this.hbox1.Add (this.txtParam2);
			global::Gtk.Box.BoxChild txtParam2Child = ((global::Gtk.Box.BoxChild)(this.hbox1 [this.txtParam2]));
			txtParam2Child.Position = 8;

			dialogVBox.Add (this.hbox1);
			global::Gtk.Box.BoxChild hbox1Child = ((global::Gtk.Box.BoxChild)(dialogVBox [this.hbox1]));
			hbox1Child.Position = 2;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;

			// Page 0 ("Patch") holds tvDimm and page 1 ("Patch Rapide") holds tvCircuits.
			this.notebook1 = new global::Gtk.Notebook ();
			this.notebook1.CanFocus = true;
			this.notebook1.Name = "notebook1";
			this.notebook1.CurrentPage = 0;

			this.GtkScrolledWindow = new global::Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = global::Gtk.ShadowType.In;
			// The tree view gets no columns or model here. ConstruitListeDimmer adds them.
			this.tvDimm = new global::Gtk.TreeView ();
			this.tvDimm.CanFocus = true;
			this.tvDimm.Name = "tvDimm";
			this.GtkScrolledWindow.Add (this.tvDimm);
			this.notebook1.Add (this.GtkScrolledWindow);
			this.label2 = new global::Gtk.Label ();
			this.label2.Name = "label2";
			this.label2.LabelProp = "Patch";
			this.notebook1.SetTabLabel (this.GtkScrolledWindow, this.label2);
			this.label2.ShowAll ();

			this.GtkScrolledWindow1 = new global::Gtk.ScrolledWindow ();
			this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			this.GtkScrolledWindow1.ShadowType = global::Gtk.ShadowType.In;
			// Columns, the editable dimmer cell and the model are attached later by
			// ConstruitListeCircuits.
			this.tvCircuits = new global::Gtk.TreeView ();
			this.tvCircuits.CanFocus = true;
			this.tvCircuits.Name = "tvCircuits";
			this.GtkScrolledWindow1.Add (this.tvCircuits);
			this.notebook1.Add (this.GtkScrolledWindow1);
			global::Gtk.Notebook.NotebookChild scrolledWindow1Child = ((global::Gtk.Notebook.NotebookChild)(this.notebook1 [this.GtkScrolledWindow1]));
			scrolledWindow1Child.Position = 1;
			this.label5 = new global::Gtk.Label ();
			this.label5.Name = "label5";
			this.label5.LabelProp = "Patch Rapide";
			this.notebook1.SetTabLabel (this.GtkScrolledWindow1, this.label5);
			this.label5.ShowAll ();

			dialogVBox.Add (this.notebook1);
			global::Gtk.Box.BoxChild notebook1Child = ((global::Gtk.Box.BoxChild)(dialogVBox [this.notebook1]));
			// The notebook keeps the default Expand and Fill, so it takes all the vertical space
			// the fixed rows leave. Enlarging the dialog therefore only enlarges the lists.
			notebook1Child.Position = 3;

			global::Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = ((uint)(5));
			// End layout pushes the Close button to the right of the action area.
			actionArea.LayoutStyle = global::Gtk.ButtonBoxStyle.End;

			this.buttonCancel = new global::Gtk.Button ();
			this.buttonCancel.CanDefault = true;
			this.buttonCancel.CanFocus = true;
			this.buttonCancel.Name = "buttonCancel";
			// With UseStock, the label "gtk-close" is read as a stock id, so the button shows the
			// stock Close text and icon.
			this.buttonCancel.UseStock = true;
			this.buttonCancel.UseUnderline = true;
			this.buttonCancel.Label = "gtk-close";
			// The button is registered with the Close response. Its Clicked handler, connected
			// below, destroys the dialog.
			this.AddActionWidget (this.buttonCancel, global::Gtk.ResponseType.Close);
			global::Gtk.ButtonBox.ButtonBoxChild buttonCancelChild = ((global::Gtk.ButtonBox.ButtonBoxChild)(actionArea [this.buttonCancel]));
			buttonCancelChild.Expand = false;
			buttonCancelChild.Fill = false;

			// Makes every widget built above visible before the window itself is shown.
			if ((this.Child != null)) {
				this.Child.ShowAll ();
			}
			// Default size in pixels when the dialog first opens.
			this.DefaultWidth = 771;
			this.DefaultHeight = 483;
			this.Show ();
			// Handlers are connected last, after the widgets are configured and shown. Because of
			// that, the initial values set above raise none of them, and the first call comes from
			// the constructor selecting a universe.
			this.cbUnivers.Changed += new global::System.EventHandler (this.OnCbUniversChanged);
			this.btAdd.Clicked += new global::System.EventHandler (this.OnBtAddClicked);
			this.btPatchDroit.Clicked += new global::System.EventHandler (this.OnBtPatchDroitClicked);
			this.btReset.Clicked += new global::System.EventHandler (this.OnBtResetClicked);
			this.btAllume.Clicked += new global::System.EventHandler (this.OnBtAllumeClicked);
			this.spinDimmer.ValueChanged += new global::System.EventHandler (this.OnSpinDimmerValueChanged);
			this.cbCircuit.Changed += new global::System.EventHandler (this.OnCbCircuitChanged);
			this.cbFT.Changed += new global::System.EventHandler (this.OnCbFTChanged);
			this.txtParam1.Changed += new global::System.EventHandler (this.OnTxtParam1Changed);
			this.txtParam2.Changed += new global::System.EventHandler (this.OnTxtParam2Changed);
			this.tvDimm.CursorChanged += new global::System.EventHandler (this.OnTvDimmCursorChanged);
			this.buttonCancel.Clicked += new global::System.EventHandler (this.OnButtonCancelClicked);
		}
	}
}
