/*
 * Starts GTK, loads a style, opens the main window with an optional file given as the first
 * argument and starts the web server; once the GTK loop ends, it disposes the server, then the
 * current conduite if any.
 */
using System;
using System.IO;
using System.Reflection;
using Gtk;

namespace DMX2
{
	public static class MainClass
	{
		public static void Main (string[] args)
		{
			Application.Init ();
			// Comme MainWindow.OnSelectColorActionActivated : un style.gtkrc du dossier courant passe
			// avant la copie embarquee.
			if (File.Exists ("style.gtkrc")) {
				Rc.Parse ("style.gtkrc");
			} else {
				using (Stream s = Assembly.GetExecutingAssembly ().GetManifestResourceStream ("style.gtkrc")) {
					using (TextReader tr = new StreamReader (s)) {
						Rc.ParseString (tr.ReadToEnd ());
					}
				}
			}
			MainWindow win = new MainWindow ();
			win.CurFolder = Environment.CurrentDirectory;
			if (args.Length > 0)
				win.OpenFile (new FileInfo (args [0]));
			WebServer ws = new WebServer ();
			Application.Run ();
			ws.Dispose ();
			if (Conduite.Courante != null)
				Conduite.Courante.Dispose ();
		}
	}
}
