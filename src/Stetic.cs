// Aides Stetic, normalement generees par le concepteur d'interface.
namespace Stetic
{
	internal class Gui
	{
		static bool initialized;

		/// <summary>
		/// Enregistre une fois les icones "circuits" et "tirettes" (images vides).
		/// </summary>
		internal static void Initialize (Gtk.Widget iconRenderer)
		{
			if (initialized)
				return;
			// The flag is set before registering, so a later call returns at once and the two icon
			// ids are added only once.
			initialized = true;
			Gtk.IconFactory factory = new Gtk.IconFactory ();
			foreach (string id in new string[] { "circuits", "tirettes" })
				factory.Add (id, new Gtk.IconSet (IconLoader.Blank (24)));
			// AddDefault puts the factory among the default ones, so these ids resolve in icon
			// lookups anywhere in the application.
			factory.AddDefault ();
		}
	}

	internal class BinContainer
	{
		/// <summary>
		/// Last widget added to the bin; while it is null, size requests and allocations are left
		/// untouched.
		/// </summary>
		Gtk.Widget child;
		Gtk.UIManager uimanager;

		/// <summary>
		/// Transmet la demande de taille et l'allocation du Bin a son enfant.
		/// </summary>
		public static BinContainer Attach (Gtk.Bin bin)
		{
			BinContainer bc = new BinContainer ();
			bin.SizeRequested += bc.OnSizeRequested;
			bin.SizeAllocated += bc.OnSizeAllocated;
			bin.Added += bc.OnAdded;
			return bc;
		}

		void OnSizeRequested (object sender, Gtk.SizeRequestedArgs args)
		{
			if (child != null)
				args.Requisition = child.SizeRequest ();
		}

		void OnSizeAllocated (object sender, Gtk.SizeAllocatedArgs args)
		{
			if (child != null)
				child.Allocation = args.Allocation;
		}

		void OnAdded (object sender, Gtk.AddedArgs args)
		{
			// Each addition replaces the stored child, so only the latest one is measured and
			// allocated.
			child = args.Widget;
		}

		public void SetUiManager (Gtk.UIManager uim)
		{
			uimanager = uim;
		}
	}

	internal class IconLoader
	{
		public static Gdk.Pixbuf LoadIcon (Gtk.Widget widget, string name, Gtk.IconSize size)
		{
			// When rendering gives no pixbuf, a blank square as wide as the size's width is
			// returned instead.
			Gdk.Pixbuf res = widget.RenderIcon (name, size, null);
			if (res != null)
				return res;
			int width, height;
			Gtk.Icon.SizeLookup (size, out width, out height);
			return Blank (width);
		}

		internal static Gdk.Pixbuf Blank (int size)
		{
			// RGB with alpha, 8 bits per sample; filling with 0 makes every pixel fully
			// transparent.
			Gdk.Pixbuf pb = new Gdk.Pixbuf (Gdk.Colorspace.Rgb, true, 8, size, size);
			pb.Fill (0);
			return pb;
		}
	}
}
