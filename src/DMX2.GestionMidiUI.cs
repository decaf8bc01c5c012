/*
 * Builds the widget tree of the MIDI connections dialog inside the dialog's own VBox, using a
 * 3-row by 2-column table. The left column holds the MIDI options frame in row 0 and the interface
 * options frame in row 2. The right column holds the available-interfaces list in row 0, the
 * Activer/Désactiver buttons in row 1 and the selected-interfaces list in row 2. A Close button
 * goes in the action area. The event handlers are connected last, after every widget has its
 * starting value and the dialog is shown, so none of the initial values set here reach the
 * handlers.
 */
namespace DMX2
{
	public partial class GestionMidiUI
	{
		/// <summary>
		/// Root layout container that holds both option frames, the button box and both lists; it
		/// is added to the dialog VBox near the end of Build.
		/// </summary>
		private Gtk.Table table1;
		private Gtk.Frame frame2;
		private Gtk.Alignment GtkAlignment3;
		private Gtk.VBox vbox4;
		private Gtk.HBox hbox1;
		private Gtk.Label label3;
		/// <summary>
		/// Page count control, limited to 1 through 99; its value is copied to the MIDI settings by
		/// OnSpinNbPageValueChanged.
		/// </summary>
		private Gtk.SpinButton spinNbPage;
		private Gtk.HBox hbox2;
		private Gtk.CheckButton chkPg;
		/// <summary>
		/// Channel control shown one-based, 1 through 16; the handlers store the value minus one.
		/// </summary>
		private Gtk.SpinButton spinUPCh;
		private Gtk.Label GtkLabel5;
		private Gtk.Frame frame3;
		private Gtk.Alignment GtkAlignment2;
		private Gtk.VBox vbox5;
		/// <summary>
		/// Starts insensitive and is enabled only while a row of listKnown is selected.
		/// </summary>
		private Gtk.CheckButton chkFB;
		private Gtk.Label GtkLabel3;
		private Gtk.HButtonBox hbuttonbox2;
		/// <summary>
		/// Starts insensitive until a row of listDetect is selected.
		/// </summary>
		private Gtk.Button btnActiv;
		/// <summary>
		/// Starts insensitive until a row of listKnown is selected.
		/// </summary>
		private Gtk.Button btnDesactiv;
		private Gtk.VBox vbox2;
		private Gtk.Label label1;
		private Gtk.ScrolledWindow GtkScrolledWindow;
		/// <summary>
		/// List of readable ports that are not yet known; the constructor supplies its model and
		/// column.
		/// </summary>
		private Gtk.TreeView listDetect;
		private Gtk.VBox vbox3;
		private Gtk.Label label2;
		private Gtk.ScrolledWindow GtkScrolledWindow1;
		/// <summary>
		/// List of known devices; the constructor supplies its model and a computed text column.
		/// </summary>
		private Gtk.TreeView listKnown;
		private Gtk.Button buttonClose;

		protected virtual void Build ()
		{
			Stetic.Gui.Initialize (this);
			// Widget DMX2.GestionMidiUI
			this.Name = "DMX2.GestionMidiUI";
			this.Title = "Connexions Midi";
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			// Internal child DMX2.GestionMidiUI.VBox
			Gtk.VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = 2;
			// Container child dialog1_VBox
			this.table1 = new Gtk.Table (3, 2, false);
			this.table1.Name = "table1";
			this.table1.RowSpacing = 6;
			this.table1.ColumnSpacing = 6;
			// Container child table1
			this.frame2 = new Gtk.Frame ();
			this.frame2.Name = "frame2";
			this.frame2.ShadowType = Gtk.ShadowType.In;
			// Container child frame2
			this.GtkAlignment3 = new Gtk.Alignment (0F, 0F, 1F, 1F);
			this.GtkAlignment3.Name = "GtkAlignment3";
			this.GtkAlignment3.LeftPadding = 12;
			// Container child GtkAlignment3
			this.vbox4 = new Gtk.VBox ();
			this.vbox4.Name = "vbox4";
			this.vbox4.Spacing = 6;
			// Container child vbox4
			this.hbox1 = new Gtk.HBox ();
			this.hbox1.Name = "hbox1";
			this.hbox1.Spacing = 6;
			// Container child hbox1
			this.label3 = new Gtk.Label ();
			this.label3.Name = "label3";
			this.label3.Xalign = 0F;
			this.label3.LabelProp = "Nombre de pages";
			this.hbox1.Add (this.label3);
			Gtk.Box.BoxChild label3Child = (Gtk.Box.BoxChild)this.hbox1 [this.label3];
			label3Child.Position = 0;
			label3Child.Expand = false;
			label3Child.Fill = false;
			// Container child hbox1
			this.spinNbPage = new Gtk.SpinButton (1, 99, 1);
			this.spinNbPage.CanFocus = true;
			this.spinNbPage.Name = "spinNbPage";
			this.spinNbPage.Adjustment.PageIncrement = 10;
			this.spinNbPage.ClimbRate = 1;
			this.spinNbPage.Numeric = true;
			// Starting value only; the constructor replaces it with the stored page count once
			// Build returns.
			this.spinNbPage.Value = 8;
			this.hbox1.Add (this.spinNbPage);
			Gtk.Box.BoxChild spinNbPageChild = (Gtk.Box.BoxChild)this.hbox1 [this.spinNbPage];
			// Packing at the end pushes the spin button to the right edge, away from its label.
			spinNbPageChild.PackType = Gtk.PackType.End;
			spinNbPageChild.Position = 1;
			spinNbPageChild.Expand = false;
			spinNbPageChild.Fill = false;
			this.vbox4.Add (this.hbox1);
			Gtk.Box.BoxChild hbox1Child = (Gtk.Box.BoxChild)this.vbox4 [this.hbox1];
			hbox1Child.Position = 0;
			hbox1Child.Expand = false;
			hbox1Child.Fill = false;
			// Container child vbox4
			this.hbox2 = new Gtk.HBox ();
			this.hbox2.Name = "hbox2";
			this.hbox2.Spacing = 6;
			// Container child hbox2
			this.chkPg = new Gtk.CheckButton ();
			this.chkPg.CanFocus = true;
			this.chkPg.Name = "chkPg";
			this.chkPg.Label = "ne pas paginer ce canal :";
			this.chkPg.DrawIndicator = true;
			this.chkPg.UseUnderline = true;
			this.hbox2.Add (this.chkPg);
			Gtk.Box.BoxChild chkPgChild = (Gtk.Box.BoxChild)this.hbox2 [this.chkPg];
			// Only Position is set, so the check button keeps the default expand and fill and
			// takes the width left beside the spin button.
			chkPgChild.Position = 0;
			// Container child hbox2
			this.spinUPCh = new Gtk.SpinButton (1, 16, 1);
			this.spinUPCh.CanFocus = true;
			this.spinUPCh.Name = "spinUPCh";
			this.spinUPCh.Adjustment.PageIncrement = 1;
			this.spinUPCh.ClimbRate = 1;
			this.spinUPCh.Numeric = true;
			this.spinUPCh.Value = 1;
			this.hbox2.Add (this.spinUPCh);
			Gtk.Box.BoxChild spinUPChChild = (Gtk.Box.BoxChild)this.hbox2 [this.spinUPCh];
			spinUPChChild.PackType = Gtk.PackType.End;
			spinUPChChild.Position = 1;
			spinUPChChild.Expand = false;
			spinUPChChild.Fill = false;
			this.vbox4.Add (this.hbox2);
			Gtk.Box.BoxChild hbox2Child = (Gtk.Box.BoxChild)this.vbox4 [this.hbox2];
			hbox2Child.Position = 1;
			hbox2Child.Expand = false;
			hbox2Child.Fill = false;
			this.GtkAlignment3.Add (this.vbox4);
			this.frame2.Add (this.GtkAlignment3);
			this.GtkLabel5 = new Gtk.Label ();
			this.GtkLabel5.Name = "GtkLabel5";
			this.GtkLabel5.LabelProp = "<b>Options Midi</b>";
			this.GtkLabel5.UseMarkup = true;
			this.frame2.LabelWidget = this.GtkLabel5;
			// No attach values are set, so the frame stays at the table's default cell, column 0
			// and row 0.
			this.table1.Add (this.frame2);
			Gtk.Table.TableChild frame2Child = (Gtk.Table.TableChild)this.table1 [this.frame2];
			frame2Child.XOptions = Gtk.AttachOptions.Fill;
			frame2Child.YOptions = Gtk.AttachOptions.Fill;
			// Container child table1
			this.frame3 = new Gtk.Frame ();
			this.frame3.Name = "frame3";
			this.frame3.ShadowType = Gtk.ShadowType.In;
			// Container child frame3
			this.GtkAlignment2 = new Gtk.Alignment (0F, 0F, 1F, 1F);
			this.GtkAlignment2.Name = "GtkAlignment2";
			this.GtkAlignment2.LeftPadding = 12;
			// Container child GtkAlignment2
			this.vbox5 = new Gtk.VBox ();
			this.vbox5.Name = "vbox5";
			this.vbox5.Spacing = 6;
			// Container child vbox5
			this.chkFB = new Gtk.CheckButton ();
			// Insensitive until OnListKnownCursorChanged finds a selected device whose feedback
			// flag it can show.
			this.chkFB.Sensitive = false;
			this.chkFB.CanFocus = true;
			this.chkFB.Name = "chkFB";
			this.chkFB.Label = "Feedback\n(interface motorisée)";
			this.chkFB.DrawIndicator = true;
			this.chkFB.UseUnderline = true;
			this.vbox5.Add (this.chkFB);
			Gtk.Box.BoxChild chkFBChild = (Gtk.Box.BoxChild)this.vbox5 [this.chkFB];
			chkFBChild.Position = 0;
			chkFBChild.Expand = false;
			chkFBChild.Fill = false;
			this.GtkAlignment2.Add (this.vbox5);
			this.frame3.Add (this.GtkAlignment2);
			this.GtkLabel3 = new Gtk.Label ();
			this.GtkLabel3.Name = "GtkLabel3";
			this.GtkLabel3.LabelProp = "<b>Options de l'interface</b>";
			this.GtkLabel3.UseMarkup = true;
			this.frame3.LabelWidget = this.GtkLabel3;
			this.table1.Add (this.frame3);
			Gtk.Table.TableChild frame3Child = (Gtk.Table.TableChild)this.table1 [this.frame3];
			// Row 2 of the left column, which leaves row 1 on this side empty beside the button
			// box.
			frame3Child.TopAttach = 2;
			frame3Child.BottomAttach = 3;
			frame3Child.XOptions = Gtk.AttachOptions.Fill;
			frame3Child.YOptions = Gtk.AttachOptions.Fill;
			// Container child table1
			this.hbuttonbox2 = new Gtk.HButtonBox ();
			this.hbuttonbox2.Name = "hbuttonbox2";
			// Container child hbuttonbox2
			this.btnActiv = new Gtk.Button ();
			this.btnActiv.Sensitive = false;
			this.btnActiv.CanFocus = true;
			this.btnActiv.Name = "btnActiv";
			this.btnActiv.UseUnderline = true;
			// Centered with zero scale, so the icon and text keep their natural size in the middle
			// of the button.
			Gtk.Alignment activAlignment = new Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			Gtk.HBox activBox = new Gtk.HBox ();
			activBox.Spacing = 2;
			Gtk.Image activImage = new Gtk.Image ();
			// The down arrow matches the action of moving an interface from the upper list to the
			// lower one.
			activImage.Pixbuf = Stetic.IconLoader.LoadIcon (this, "gtk-go-down", Gtk.IconSize.Menu);
			activBox.Add (activImage);
			Gtk.Label activLabel = new Gtk.Label ();
			activLabel.LabelProp = "Activer";
			activLabel.UseUnderline = true;
			activBox.Add (activLabel);
			activAlignment.Add (activBox);
			this.btnActiv.Add (activAlignment);
			this.hbuttonbox2.Add (this.btnActiv);
			Gtk.ButtonBox.ButtonBoxChild btnActivChild = (Gtk.ButtonBox.ButtonBoxChild)this.hbuttonbox2 [this.btnActiv];
			btnActivChild.Expand = false;
			btnActivChild.Fill = false;
			// Container child hbuttonbox2
			this.btnDesactiv = new Gtk.Button ();
			this.btnDesactiv.Sensitive = false;
			this.btnDesactiv.CanFocus = true;
			this.btnDesactiv.Name = "btnDesactiv";
			this.btnDesactiv.UseUnderline = true;
			Gtk.Alignment desactivAlignment = new Gtk.Alignment (0.5F, 0.5F, 0F, 0F);
			Gtk.HBox desactivBox = new Gtk.HBox ();
			desactivBox.Spacing = 2;
			Gtk.Image desactivImage = new Gtk.Image ();
			// The up arrow matches moving a selected interface back to the upper list.
			desactivImage.Pixbuf = Stetic.IconLoader.LoadIcon (this, "gtk-go-up", Gtk.IconSize.Menu);
			desactivBox.Add (desactivImage);
			Gtk.Label desactivLabel = new Gtk.Label ();
			desactivLabel.LabelProp = "Désactiver";
			desactivLabel.UseUnderline = true;
			desactivBox.Add (desactivLabel);
			desactivAlignment.Add (desactivBox);
			this.btnDesactiv.Add (desactivAlignment);
			this.hbuttonbox2.Add (this.btnDesactiv);
			Gtk.ButtonBox.ButtonBoxChild btnDesactivChild = (Gtk.ButtonBox.ButtonBoxChild)this.hbuttonbox2 [this.btnDesactiv];
			// Position 1 places this button after btnActiv in the box.
			btnDesactivChild.Position = 1;
			btnDesactivChild.Expand = false;
			btnDesactivChild.Fill = false;
			this.table1.Add (this.hbuttonbox2);
			Gtk.Table.TableChild hbuttonbox2Child = (Gtk.Table.TableChild)this.table1 [this.hbuttonbox2];
			hbuttonbox2Child.TopAttach = 1;
			hbuttonbox2Child.BottomAttach = 2;
			hbuttonbox2Child.LeftAttach = 1;
			hbuttonbox2Child.RightAttach = 2;
			// No horizontal expand or fill, so the button box keeps its natural width within the
			// right column.
			hbuttonbox2Child.XOptions = 0;
			hbuttonbox2Child.YOptions = Gtk.AttachOptions.Fill;
			// Container child table1
			this.vbox2 = new Gtk.VBox ();
			this.vbox2.Name = "vbox2";
			this.vbox2.Spacing = 6;
			// Container child vbox2
			this.label1 = new Gtk.Label ();
			this.label1.Name = "label1";
			this.label1.Xalign = 0F;
			this.label1.LabelProp = "Interfaces disponibles :";
			this.vbox2.Add (this.label1);
			Gtk.Box.BoxChild label1Child = (Gtk.Box.BoxChild)this.vbox2 [this.label1];
			label1Child.Position = 0;
			label1Child.Expand = false;
			label1Child.Fill = false;
			// Container child vbox2
			this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
			this.GtkScrolledWindow.Name = "GtkScrolledWindow";
			this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
			// Container child GtkScrolledWindow
			this.listDetect = new Gtk.TreeView ();
			this.listDetect.CanFocus = true;
			this.listDetect.Name = "listDetect";
			// Headers are hidden, so the column title set in the constructor is not displayed.
			this.listDetect.HeadersVisible = false;
			this.GtkScrolledWindow.Add (this.listDetect);
			this.vbox2.Add (this.GtkScrolledWindow);
			Gtk.Box.BoxChild scrolledWindowChild = (Gtk.Box.BoxChild)this.vbox2 [this.GtkScrolledWindow];
			// Only Position is set, so the scrolled list keeps the default expand and fill and
			// takes the vertical space below the label.
			scrolledWindowChild.Position = 1;
			this.table1.Add (this.vbox2);
			Gtk.Table.TableChild vbox2Child = (Gtk.Table.TableChild)this.table1 [this.vbox2];
			// Right column, row 0; the default table options let this list grow with the window.
			vbox2Child.LeftAttach = 1;
			vbox2Child.RightAttach = 2;
			// Container child table1
			this.vbox3 = new Gtk.VBox ();
			this.vbox3.Name = "vbox3";
			this.vbox3.Spacing = 6;
			// Container child vbox3
			this.label2 = new Gtk.Label ();
			this.label2.Name = "label2";
			this.label2.Xalign = 0F;
			this.label2.LabelProp = "Interfaces selectionnées : ";
			this.vbox3.Add (this.label2);
			Gtk.Box.BoxChild label2Child = (Gtk.Box.BoxChild)this.vbox3 [this.label2];
			label2Child.Position = 0;
			label2Child.Expand = false;
			label2Child.Fill = false;
			// Container child vbox3
			this.GtkScrolledWindow1 = new Gtk.ScrolledWindow ();
			this.GtkScrolledWindow1.Name = "GtkScrolledWindow1";
			this.GtkScrolledWindow1.ShadowType = Gtk.ShadowType.In;
			// Container child GtkScrolledWindow1
			this.listKnown = new Gtk.TreeView ();
			this.listKnown.CanFocus = true;
			this.listKnown.Name = "listKnown";
			this.listKnown.HeadersVisible = false;
			this.GtkScrolledWindow1.Add (this.listKnown);
			this.vbox3.Add (this.GtkScrolledWindow1);
			Gtk.Box.BoxChild scrolledWindow1Child = (Gtk.Box.BoxChild)this.vbox3 [this.GtkScrolledWindow1];
			scrolledWindow1Child.Position = 1;
			this.table1.Add (this.vbox3);
			Gtk.Table.TableChild vbox3Child = (Gtk.Table.TableChild)this.table1 [this.vbox3];
			// Right column, row 2, under the button box, matching the interface options frame on
			// the left.
			vbox3Child.TopAttach = 2;
			vbox3Child.BottomAttach = 3;
			vbox3Child.LeftAttach = 1;
			vbox3Child.RightAttach = 2;
			dialogVBox.Add (this.table1);
			Gtk.Box.BoxChild table1Child = (Gtk.Box.BoxChild)dialogVBox [this.table1];
			table1Child.Position = 0;
			// Internal child DMX2.GestionMidiUI.ActionArea
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			// Container child dialog1_ActionArea
			this.buttonClose = new Gtk.Button ();
			this.buttonClose.CanDefault = true;
			this.buttonClose.CanFocus = true;
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.UseStock = true;
			this.buttonClose.UseUnderline = true;
			this.buttonClose.Label = "gtk-close";
			// Registers the button with the Close response; its Clicked handler connected below
			// also destroys the dialog.
			this.AddActionWidget (this.buttonClose, Gtk.ResponseType.Close);
			Gtk.ButtonBox.ButtonBoxChild buttonCloseChild = (Gtk.ButtonBox.ButtonBoxChild)actionArea [this.buttonClose];
			buttonCloseChild.Expand = false;
			buttonCloseChild.Fill = false;
			// Shows every child widget before the dialog itself is shown, so the whole content is
			// visible at once.
			if (this.Child != null) {
				this.Child.ShowAll ();
			}
			// Starting window size; the user can still resize.
			this.DefaultWidth = 587;
			this.DefaultHeight = 503;
			this.Show ();
			// The handlers are attached only now, so the starting values set above and any later
			// value set in code fire them.
			this.listKnown.CursorChanged += new System.EventHandler (this.OnListKnownCursorChanged);
			this.listDetect.CursorChanged += new System.EventHandler (this.OnListDetectCursorChanged);
			this.btnActiv.Clicked += new System.EventHandler (this.OnBtnActivClicked);
			this.btnDesactiv.Clicked += new System.EventHandler (this.OnBtnDesactivClicked);
			this.chkFB.Toggled += new System.EventHandler (this.OnChkFBToggled);
			this.spinNbPage.ValueChanged += new System.EventHandler (this.OnSpinNbPageValueChanged);
			this.chkPg.Toggled += new System.EventHandler (this.OnChkPgToggled);
			this.spinUPCh.ValueChanged += new System.EventHandler (this.OnSpinUPChValueChanged);
			this.buttonClose.Clicked += new System.EventHandler (this.OnButtonCloseClicked);
		}
	}
}
