using System;
using Gtk;

namespace DMX2
{
	public class ContextMenuEventArgs : EventArgs
	{
		Widget widget;

		public ContextMenuEventArgs (Widget widget)
		{
			this.widget = widget;
		}

		public Widget Widget {
			get { return widget; }
		}
	}

	/// <summary>
	/// Leve ContextMenu sur un clic droit dans les widgets attaches.
	/// </summary>
	public class ContextMenuHelper
	{
		public event EventHandler<ContextMenuEventArgs> ContextMenu;

		public ContextMenuHelper ()
		{
		}

		public ContextMenuHelper (Widget widget, EventHandler<ContextMenuEventArgs> handler)
		{
			ContextMenu += handler;
			AttachToWidget (widget);
		}

		public void AttachToWidget (Widget widget)
		{
			widget.AddEvents ((int)Gdk.EventMask.ButtonPressMask);
			widget.ButtonPressEvent += OnButtonPressEvent;
		}

		// Branche avant le gestionnaire du widget, pour que les echelles et boutons le signalent aussi.
		[GLib.ConnectBefore]
		void OnButtonPressEvent (object o, ButtonPressEventArgs args)
		{
			if (args.Event.Button == 3 && args.Event.Type == Gdk.EventType.ButtonPress) {
				if (ContextMenu != null)
					ContextMenu (this, new ContextMenuEventArgs ((Widget)o));
				args.RetVal = true;
			}
		}
	}
}
