/*
 * A modal dialog for building an ordered list of circuits for a sequencer. The left list shows
 * every circuit in Conduite.Courante, and the right list shows cursel, a working copy of the
 * starting selection. Build lays out the widgets and wires the buttons, then the constructor fills
 * both ListStores. Every button handler edits cursel first and then rebuilds lsSel from it, so
 * lsSel only mirrors cursel. GetResultList hands back cursel in its current order.
 */
using System;
using System.Collections.Generic;

using Gtk;
namespace DMX2
{
	public class SelSeqCircuits: Gtk.Dialog
	{
	ListStore lsAll;
	ListStore lsSel;
	/// <summary>
	/// Working selection in sequencer order. The constructor copies it into a new List, so edits
	/// never reorder or change the caller's collection.
	/// </summary>
	List<Circuit> cursel;
	Gtk.HBox hbox1;
	Gtk.ScrolledWindow GtkScrolledWindow;
	Gtk.TreeView listeToutCircuits;
	Gtk.VButtonBox vbuttonbox1;
	Gtk.Button ajtBut;
	Gtk.Button supBt;
	Gtk.Button supToutBut;
	Gtk.Button button90;
	Gtk.Button mvHautBt;
	Gtk.Button mvBasBt;
	Gtk.ScrolledWindow GtkScrolledWindow1;
	Gtk.TreeView listeSelCircuits;
	Gtk.Button buttonCancel;
	Gtk.Button buttonOk;
	public SelSeqCircuits(IEnumerable<Circuit> selection,Window parent):
		base("Selection des  Circuits",parent,DialogFlags.Modal)
		{
		// Build has to run first because it creates the tree views that the rest of the
		// constructor configures.
		Build();
		cursel=new List<Circuit>(selection);
		Gtk.TreeViewColumn col=new TreeViewColumn();
		Gtk.CellRendererText cell=new CellRendererText();
		col.Title="Circuits";
		col.PackStart(cell,true);
		// Each store holds the Circuit object itself in column 0, with no text column, so both
		// columns draw through RenderCircuitName.
		col.SetCellDataFunc(cell,RenderCircuitName);
		listeToutCircuits.AppendColumn(col);
		lsAll=new ListStore(typeof (Circuit));
		listeToutCircuits.Model=lsAll;
		foreach (var item in Conduite.Courante.Circuits)
			{
		   	lsAll.AppendValues(item);
			}
		listeToutCircuits.Selection.Mode=Gtk.SelectionMode.Multiple;
		col=new TreeViewColumn();
		cell=new CellRendererText();
		col.Title="Circuits du Sequenceur";
		col.PackStart(cell,true);
		col.SetCellDataFunc(cell,RenderCircuitName);
		listeSelCircuits.AppendColumn(col);
		lsSel=new ListStore(typeof (Circuit));
		listeSelCircuits.Model=lsSel;
		foreach (var item in cursel)
			{
			lsSel.AppendValues(item);
			}
		listeSelCircuits.Selection.Mode=Gtk.SelectionMode.Multiple;
		}
	/// <summary>
	/// Returns the dialog's own list rather than a copy.
	/// </summary>
	public List<Circuit> GetResultList()
		{
		return cursel;
		}
	/// <summary>
	/// Cell data function that shows the Name of the Circuit stored in column 0 of the row being
	/// drawn.
	/// </summary>
	void RenderCircuitName(Gtk.TreeViewColumn tree_column, Gtk.CellRenderer cell, 		Gtk.TreeModel tree_model, Gtk.TreeIter iter)
		{
		var c=tree_model.GetValue(iter,0) as Circuit;
		(cell as Gtk.CellRendererText).Text=c.Name;
		}
	/// <summary>
	/// Recreates every row of the right list from cursel. The tree view's selection is lost because
	/// the old rows no longer exist.
	/// </summary>
	private void UpdateCurSel()
		{
		lsSel.Clear();
		foreach (var item in cursel)
			{
			lsSel.AppendValues(item);
			}
		}
	/// <summary>
	/// Maps the selected row paths of a view back to their Circuit objects. The list is in the
	/// order GetSelectedRows reports them, which the move handlers rely on.
	/// </summary>
	protected List<Circuit> GetSelection(TreeView liste,ListStore ls)
		{
		Gtk.TreeIter iter;
		var l=new List<Circuit>();
		foreach (var path in liste.Selection.GetSelectedRows())
			{
			ls.GetIter(out iter,path);
			l.Add(ls.GetValue(iter,0) as Circuit);
			}
		return l;
		}
	protected void OnAjtButClicked (object sender, System.EventArgs e)
		{
		foreach (var ci in GetSelection(listeToutCircuits,lsAll))
			{
			// The Contains check keeps cursel free of duplicates, so adding a circuit that is
			// already present does nothing.
			if (!cursel.Contains(ci))
				cursel.Add(ci);
			}
		UpdateCurSel();
		}
	protected void OnSupBtClicked (object sender, System.EventArgs e)
		{
		foreach (var ci in GetSelection(listeSelCircuits,lsSel))
			{
			cursel.Remove(ci);
			}
		UpdateCurSel();
		}
	protected void OnSupToutButClicked (object sender, System.EventArgs e)
		{
		cursel.Clear();
		UpdateCurSel();
		}
	protected void OnMvHautBtClicked (object sender, System.EventArgs e)
		{
		// Each selected item swaps with the item above it unless it is already at the top or that
		// neighbour is also selected. For example, with [A,B,C,D] and B,C selected, B moves to
		// give [B,A,C,D], then C moves to give [B,C,A,D]. A selected block at the top stays where
		// it is.
		var sel=GetSelection(listeSelCircuits,lsSel);
		foreach (var item in sel)
			{
			int i=cursel.IndexOf(item);
			if (i>0 && !sel.Contains(cursel[i-1]))
				{
				cursel.Remove(item);
				cursel.Insert(i-1,item);
				}
			}
		// The right list is rebuilt here instead of through UpdateCurSel so that the moved rows
		// can be reselected, which lets repeated clicks keep moving the same block.
		lsSel.Clear();
		foreach (var item in cursel)
			{
			var iter=lsSel.AppendValues(item);
			if (sel.Contains(item))
				listeSelCircuits.Selection.SelectIter(iter);
			}
		}
	protected void OnMvBasBtClicked (object sender, System.EventArgs e)
		{
		var sel=GetSelection(listeSelCircuits,lsSel);
		// Items are processed from the bottom up so that a block moves intact. With [A,B,C,D] and
		// B,C selected, C moves first to give [A,B,D,C], then B moves to give [A,D,B,C].
		sel.Reverse();
		foreach (var item in sel)
			{
			int i=cursel.IndexOf(item);
			if (i<cursel.Count-1 && !sel.Contains(cursel[i+1]))
				{
				cursel.Remove(item);
				cursel.Insert(i+1,item);
				}
			}
		lsSel.Clear();
		foreach (var item in cursel)
			{
			var iter=lsSel.AppendValues(item);
			if (sel.Contains(item))
				listeSelCircuits.Selection.SelectIter(iter);
			}
		}
	/// <summary>
	/// Builds a button with an icon and a mnemonic label and packs it into vbuttonbox1 at the given
	/// slot. vbuttonbox1 must already exist when this runs.
	/// </summary>
	Gtk.Button CreateIconButton(string name,string icon,string text,int position)
		{
		var bt=new Gtk.Button();
		bt.CanFocus=true;
		bt.Name=name;
		bt.UseUnderline=true;
		var align=new Gtk.Alignment(0.5f,0.5f,0f,0f);
		var box=new Gtk.HBox();
		box.Spacing=2;
		var img=new Gtk.Image();
		img.Pixbuf=Stetic.IconLoader.LoadIcon(this,icon,Gtk.IconSize.Menu);
		box.Add(img);
		var lbl=new Gtk.Label();
		lbl.LabelProp=text;
		lbl.UseUnderline=true;
		box.Add(lbl);
		align.Add(box);
		bt.Add(align);
		vbuttonbox1.Add(bt);
		var child=(Gtk.ButtonBox.ButtonBoxChild)vbuttonbox1[bt];
		child.Position=position;
		child.Expand=false;
		child.Fill=false;
		return bt;
		}
	protected virtual void Build()
		{
		Stetic.Gui.Initialize(this);
		this.Name="DMX2.SelSeqCircuits";
		this.Title="Selection des Circuits";
		this.TypeHint=Gdk.WindowTypeHint.Dialog;
		this.WindowPosition=Gtk.WindowPosition.CenterOnParent;
		this.Modal=true;
		this.DestroyWithParent=true;
		this.Gravity=Gdk.Gravity.Static;
		Gtk.VBox dialogBox=this.VBox;
		dialogBox.Name="dialog1_VBox";
		dialogBox.BorderWidth=2;
		hbox1=new Gtk.HBox();
		hbox1.Name="hbox1";
		hbox1.Spacing=6;
		GtkScrolledWindow=new Gtk.ScrolledWindow();
		GtkScrolledWindow.Name="GtkScrolledWindow";
		GtkScrolledWindow.ShadowType=Gtk.ShadowType.In;
		listeToutCircuits=new Gtk.TreeView();
		listeToutCircuits.CanFocus=true;
		listeToutCircuits.Name="listeToutCircuits";
		GtkScrolledWindow.Add(listeToutCircuits);
		hbox1.Add(GtkScrolledWindow);
		var boxChild=(Gtk.Box.BoxChild)hbox1[GtkScrolledWindow];
		boxChild.Position=0;
		vbuttonbox1=new Gtk.VButtonBox();
		vbuttonbox1.Name="vbuttonbox1";
		vbuttonbox1.LayoutStyle=Gtk.ButtonBoxStyle.Start;
		ajtBut=CreateIconButton("ajtBut","gtk-go-forward","Ajouter",0);
		supBt=CreateIconButton("supBt","gtk-go-back","Enlever",1);
		supToutBut=CreateIconButton("supToutBut","gtk-go-back","Tout Enlever",2);
		// An insensitive, flat, blank button at slot 3 that only separates the remove buttons from
		// the move buttons.
		button90=new Gtk.Button();
		button90.Sensitive=false;
		button90.CanFocus=true;
		button90.Name="button90";
		button90.UseUnderline=true;
		button90.Relief=Gtk.ReliefStyle.None;
		button90.Label=string.Empty;
		vbuttonbox1.Add(button90);
		var spacerChild=(Gtk.ButtonBox.ButtonBoxChild)vbuttonbox1[button90];
		spacerChild.Position=3;
		spacerChild.Expand=false;
		spacerChild.Fill=false;
		mvHautBt=CreateIconButton("mvHautBt","gtk-go-up","Monter",4);
		mvBasBt=CreateIconButton("mvBasBt","gtk-go-down","Descendre",5);
		hbox1.Add(vbuttonbox1);
		boxChild=(Gtk.Box.BoxChild)hbox1[vbuttonbox1];
		boxChild.Position=1;
		boxChild.Expand=false;
		boxChild.Fill=false;
		GtkScrolledWindow1=new Gtk.ScrolledWindow();
		GtkScrolledWindow1.Name="GtkScrolledWindow1";
		GtkScrolledWindow1.ShadowType=Gtk.ShadowType.In;
		listeSelCircuits=new Gtk.TreeView();
		listeSelCircuits.CanFocus=true;
		listeSelCircuits.Name="listeSelCircuits";
		GtkScrolledWindow1.Add(listeSelCircuits);
		hbox1.Add(GtkScrolledWindow1);
		boxChild=(Gtk.Box.BoxChild)hbox1[GtkScrolledWindow1];
		boxChild.Position=2;
		dialogBox.Add(hbox1);
		boxChild=(Gtk.Box.BoxChild)dialogBox[hbox1];
		boxChild.Position=0;
		Gtk.HButtonBox actionArea=this.ActionArea;
		actionArea.Name="dialog1_ActionArea";
		actionArea.Spacing=10;
		actionArea.BorderWidth=5;
		actionArea.LayoutStyle=Gtk.ButtonBoxStyle.End;
		buttonCancel=new Gtk.Button();
		buttonCancel.CanDefault=true;
		buttonCancel.CanFocus=true;
		buttonCancel.Name="buttonCancel";
		buttonCancel.UseStock=true;
		buttonCancel.UseUnderline=true;
		buttonCancel.Label="gtk-cancel";
		// Clicking Cancel or Ok ends the dialog with the matching response type.
		this.AddActionWidget(buttonCancel,Gtk.ResponseType.Cancel);
		var actionChild=(Gtk.ButtonBox.ButtonBoxChild)actionArea[buttonCancel];
		actionChild.Expand=false;
		actionChild.Fill=false;
		buttonOk=new Gtk.Button();
		buttonOk.CanDefault=true;
		buttonOk.CanFocus=true;
		buttonOk.Name="buttonOk";
		buttonOk.UseStock=true;
		buttonOk.UseUnderline=true;
		buttonOk.Label="gtk-ok";
		this.AddActionWidget(buttonOk,Gtk.ResponseType.Ok);
		actionChild=(Gtk.ButtonBox.ButtonBoxChild)actionArea[buttonOk];
		actionChild.Position=1;
		actionChild.Expand=false;
		actionChild.Fill=false;
		// Only the children are shown here and the dialog itself is hidden, so the window appears
		// only when it is later shown or run.
		if (this.Child!=null)
			this.Child.ShowAll();
		this.DefaultWidth=740;
		this.DefaultHeight=587;
		this.Hide();
		// The handlers are attached last, after every button they use has been created.
		ajtBut.Clicked+=OnAjtButClicked;
		supBt.Clicked+=OnSupBtClicked;
		supToutBut.Clicked+=OnSupToutButClicked;
		mvHautBt.Clicked+=OnMvHautBtClicked;
		mvBasBt.Clicked+=OnMvBasBtClicked;
		}
	}
}
