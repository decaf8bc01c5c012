/*
 * Shows a modal, parent-centred dialog with a fixed multi-line text label and one stock Close
 * button. The constructor calls Build, which creates and lays out the widgets and shows the
 * dialog. Only after showing it does Build wire the button's Clicked event to OnButtonOkClicked,
 * which destroys the dialog.
 */
using System;
using Gtk;

namespace DMX2
{

	public class About : Gtk.Dialog
	{
		private Gtk.Label label1;

		private Gtk.Button buttonOk;

		public About()
		{
			this.Build();
		}

		/// <summary>
		/// Destroying rather than hiding frees the dialog, so showing it again needs a new About
		/// instance.
		/// </summary>
		protected void OnButtonOkClicked(object sender, EventArgs e)
		{
			this.Destroy();
		}

		protected virtual void Build()
		{
			Stetic.Gui.Initialize(this);
			this.Name = "DMX2.About";
			this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
			this.Modal = true;
			Gtk.VBox dialogVBox = this.VBox;
			dialogVBox.Name = "dialog1_VBox";
			dialogVBox.BorderWidth = 2;
			this.label1 = new Gtk.Label();
			this.label1.Name = "label1";
			this.label1.LabelProp = "Loupiottes\n\nLogiciel  de contrôle DMX 512\n\nCopyright (C) Alain Dupuis\t\t2012-2014\nCopyright (C) Bernard Martin\t\t2012-2014\nhttp://www.projet-lumiere.example\nLicence : GPL V2";
			dialogVBox.Add(this.label1);
			// The box child wrapper holds the packing properties. Position 0 with Expand and Fill
			// off keeps the label at its natural size at the top.
			Gtk.Box.BoxChild label1Child = ((Gtk.Box.BoxChild)(dialogVBox[this.label1]));
			label1Child.Position = 0;
			label1Child.Expand = false;
			label1Child.Fill = false;
			Gtk.HButtonBox actionArea = this.ActionArea;
			actionArea.Name = "dialog1_ActionArea";
			actionArea.Spacing = 10;
			actionArea.BorderWidth = 5;
			actionArea.LayoutStyle = Gtk.ButtonBoxStyle.End;
			this.buttonOk = new Gtk.Button();
			this.buttonOk.CanDefault = true;
			this.buttonOk.CanFocus = true;
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.UseStock = true;
			this.buttonOk.UseUnderline = true;
			this.buttonOk.Label = "gtk-close";
			// The Close response: the button also acts as the dialog's close action.
			this.AddActionWidget(this.buttonOk, Gtk.ResponseType.Close);
			Gtk.ButtonBox.ButtonBoxChild buttonOkChild = ((Gtk.ButtonBox.ButtonBoxChild)(actionArea[this.buttonOk]));
			buttonOkChild.Expand = false;
			buttonOkChild.Fill = false;
			// ShowAll on the child makes the label and button visible before the dialog itself is
			// shown below.
			if ((this.Child != null))
			{
				this.Child.ShowAll();
			}
			this.DefaultWidth = 400;
			this.DefaultHeight = 300;
			this.Show();
			this.buttonOk.Clicked += new System.EventHandler(this.OnButtonOkClicked);
		}
	}
}
