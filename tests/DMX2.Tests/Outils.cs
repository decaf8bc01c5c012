using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace DMX2.Tests
{
	static class Outils
	{
		static bool gtk;

		public static void InitGtk ()
		{
			if (!gtk)
				Gtk.Application.Init ();
			gtk = true;
		}

		/// <summary>
		/// Attend que la condition soit vraie (la boucle de la conduite tourne toutes les 10 ms).
		/// </summary>
		public static bool Attendre (Func<bool> condition, int ms = 2000)
		{
			DateTime fin = DateTime.Now.AddMilliseconds (ms);
			while (!condition ()) {
				if (DateTime.Now > fin)
					return false;
				Thread.Sleep (10);
			}
			return true;
		}

		/// <summary>
		/// Answers the modal dialogs that follow, in order: each answer is tried on the innermost
		/// visible dialog (the one no other is transient for) until it returns true.
		/// </summary>
		public static void Repondre (params Func<Gtk.Dialog, bool>[] reponses)
		{
			int n = 0;
			GLib.Timeout.Add (50, () => {
				Gtk.Dialog haut = null;
				foreach (Gtk.Window w in Gtk.Window.ListToplevels ())
					if (w is Gtk.Dialog && w.Visible && (haut == null || w.TransientFor == haut))
						haut = (Gtk.Dialog)w;
				if (haut != null && reponses [n] (haut))
					n++;
				return n < reponses.Length;
			});
		}

		/// <summary>
		/// Gives the response r to the next dialog of type T.
		/// </summary>
		public static Func<Gtk.Dialog, bool> Reponse<T> (Gtk.ResponseType r) where T : Gtk.Dialog
		{
			return d => {
				if (d is T)
					d.Respond (r);
				return d is T;
			};
		}

		/// <summary>
		/// Closes the show, runs the updates it queued, then destroys the window and forgets it, so
		/// that later shows queue no update for a destroyed window.
		/// </summary>
		public static void Ferme (MainWindow win)
		{
			if (Conduite.Courante != null)
				Conduite.Courante.Dispose ();
			while (Gtk.Application.EventsPending ())
				Gtk.Application.RunIteration ();
			win.Destroy ();
			typeof (MainWindow).GetField ("win", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue (null, null);
		}

		/// <summary>
		/// Calls a handler of the window or panel as its menu, button or toolbar would.
		/// </summary>
		public static void Active (object o, string gestionnaire)
		{
			o.GetType ().GetMethod (gestionnaire, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke (o, new object[] { null, EventArgs.Empty });
		}
	}
}
