/*
 * xUnit tests that drive a real Conduite: sequencer levels with master, blackout and the
 * remote-controlled circuit; DMX output computation; a save/load round trip; master cue-list
 * navigation and command renumbering; timed transitions; the web remote; and the GTK main window
 * and dialogs. xUnit builds a new instance for each test, so every test starts with a fresh
 * Conduite from the field initializer, and Dispose releases whichever conduite is current at the
 * end. Levels are awaited with Outils.Attendre because they are set by the running conduite rather
 * than during the call.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;
using Xunit;

namespace DMX2.Tests
{
	public class ConduiteTests : IDisposable
	{
		Conduite conduite = new Conduite ();

		public void Dispose ()
		{
			// Disposes the conduite that is current when the test ends, which may be one reloaded
			// or opened during the test rather than the field.
			if (Conduite.Courante != null)
				Conduite.Courante.Dispose ();
		}

		SequenceurLineaire NouveauSeq (params Circuit[] circuits)
		{
			SequenceurLineaire s = new SequenceurLineaire ();
			// The sequencer is added to the conduite before its circuits are assigned.
			conduite.AjoutSequenceur (s);
			s.ChangeCircuits (new System.Collections.Generic.List<Circuit> (circuits));
			return s;
		}

		[Fact]
		public void NiveauxSuiventSequenceursMasterBlackoutEtTelecommande ()
		{
			// c1 gets 100 from s1 and 200 from s2 and shows 200. Master 50 halves the levels to
			// 100 and 30. At master 100 the remote circuit reads 128, and blackout zeroes every
			// circuit, the remote one included.
			Circuit c1 = conduite.NouveauCircuit (), c2 = conduite.NouveauCircuit ();
			SequenceurLineaire s1 = NouveauSeq (c1, c2), s2 = NouveauSeq (c1);
			s1.ChangeValeur (c1, 100);
			s2.ChangeValeur (c1, 200);
			s1.ChangeValeur (c2, 60);
			Assert.True (Outils.Attendre (() => c1.ValeurCourante == 200 && c2.ValeurCourante == 60));
			conduite.Master = 50;
			Assert.True (Outils.Attendre (() => c1.ValeurCourante == 100 && c2.ValeurCourante == 30));
			conduite.Master = 100;
			conduite.CircuitTelecomande = c2;
			conduite.CircuitTelecomandeVal = 128;
			Assert.True (Outils.Attendre (() => c2.ValeurCourante == 128));
			conduite.BlackOut = true;
			Assert.True (Outils.Attendre (() => c1.ValeurCourante == 0 && c2.ValeurCourante == 0));
		}

		[Fact]
		public void CalculUniversAppliquePatchTransfertEtAllumageForce ()
		{
			Circuit c = conduite.NouveauCircuit ();
			conduite.CircuitTelecomande = c;
			conduite.CircuitTelecomandeVal = 200;
			Assert.True (Outils.Attendre (() => c.ValeurCourante == 200));
			UniversDMX u = conduite.Patches [0];
			u.Dimmers [0].circuitAssocié = c;
			u.Dimmers [1].circuitAssocié = c;
			u.Dimmers [1].param1 = 50;
			u.Dimmers [2].circuitAssocié = c;
			u.Dimmers [2].param1 = 200;
			byte[] buf = new byte[10];
			// Dimmers 0 to 4 land in buf[2..6]: 200, 100 (50 percent), 255 (400 clamped), then 0
			// and 0 for unpatched dimmers. Next, dimmer 3 is forced to 77 while writing from
			// offset 0.
			u.CalculUnivers (buf, 2, 5);
			Assert.Equal (new byte[] { 0, 0, 200, 100, 255, 0, 0, 0, 0, 0 }, buf);
			u.AllumageForce = 3;
			u.AllumageForceVal = 77;
			u.CalculUnivers (buf, 0, 5);
			Assert.Equal (new byte[] { 200, 100, 255, 77, 0 }, new ArraySegment<byte> (buf, 0, 5));
		}

		[Fact]
		public void SauvegardePuisChargementRendLaMemeConduite ()
		{
			conduite.Name = "Essai";
			Circuit c1 = conduite.NouveauCircuit (), c2 = conduite.NouveauCircuit ();
			c2.Name = "Face jardin";
			UniversDMX u2 = new UniversDMX ();
			u2.Nom = "Second";
			u2.Dimmers [4].circuitAssocié = c2;
			u2.Dimmers [4].param1 = 80;
			conduite.Patches.Add (u2);
			conduite.Master = 70;
			SequenceurLineaire s = NouveauSeq (c1, c2);
			s.ChangeValeur (c1, 255);
			s.SauveEffet ("Un", TimeSpan.FromSeconds (3), TimeSpan.FromSeconds (1.5));
			conduite.SequenceurMaitre.AjoutLigne (0);
			conduite.SequenceurMaitre.Lignes [0].Nom = "Ouverture";
			conduite.SequenceurMaitre.Lignes [0].Duree = TimeSpan.FromSeconds (2);
			conduite.SequenceurMaitre.Lignes [0] [s] = "1t10";
			// The reloaded conduite must save to exactly the same XML. Circuit ID 2 is c2 because
			// IDs start at 1, and the second universe's dimmer 4 must resolve to that same Circuit
			// object.
			string xml = conduite.Save ().OuterXml;
			conduite.Dispose ();

			XmlDocument doc = new XmlDocument ();
			doc.LoadXml (xml);
			conduite = new Conduite (doc);
			Assert.Equal (xml, conduite.Save ().OuterXml);
			Assert.Equal ("Face jardin", conduite.GetCircuitByID (2).Name);
			Assert.Same (conduite.GetCircuitByID (2), conduite.Patches [1].Dimmers [4].circuitAssocié);
			SequenceurLineaire lu = (SequenceurLineaire)conduite.Sequenceurs [0];
			Assert.Equal (TimeSpan.FromSeconds (1.5), lu.Effets [0].Transition);
			Assert.Equal ("1t10", conduite.SequenceurMaitre.Lignes [0] [lu]);
		}

		[Fact]
		public void ConduiteMaitreGoBackEtEnchainement ()
		{
			Circuit c = conduite.NouveauCircuit ();
			SequenceurLineaire s = NouveauSeq (c);
			s.SauveEffet ("A", TimeSpan.Zero, TimeSpan.Zero);
			s.ChangeValeur (c, 255);
			s.SauveEffet ("B", TimeSpan.Zero, TimeSpan.Zero);
			SequenceurMaitre sm = conduite.SequenceurMaitre;
			sm.AjoutLigne (0);
			sm.AjoutLigne (1);
			sm.AjoutLigne (2);
			// Commands are 1-based effect numbers, so "2" selects effect index 1 and "1" selects
			// index 0.
			sm.Lignes [0] [s] = "2";
			sm.Lignes [0].Duree = TimeSpan.FromMilliseconds (100);
			sm.Lignes [1] [s] = "1";
			sm.Lignes [2] [s] = "2";
			sm.EffetSuivant ();
			Assert.Equal (0, sm.IndexLigneEnCours);
			Assert.Equal (1, s.IndexEffetCourrant);
			Assert.True (sm.EffetChange ());
			Assert.False (sm.EffetChange ());
			// la ligne 1 a une duree : la ligne 2 part toute seule
			Assert.True (Outils.Attendre (() => sm.IndexLigneEnCours == 1 && s.IndexEffetCourrant == 0));
			Assert.Equal (2, sm.IndexLigneaSuivre);
			sm.Lignes [0].Duree = TimeSpan.Zero;
			sm.EffetPrecedent ();
			Assert.Equal (0, sm.IndexLigneEnCours);
			sm.IndexLigneaSuivre = 2;
			sm.EffetSuivant ();
			Assert.Equal (2, sm.IndexLigneEnCours);
			Assert.Equal (-1, sm.IndexLigneaSuivre);
			sm.RetireLigne (0);
			Assert.Equal (1, sm.IndexLigneEnCours);
		}

		[Fact]
		public void CommandesRenumeroteesApresInsertionSuppressionEtDeplacement ()
		{
			Circuit c = conduite.NouveauCircuit ();
			SequenceurLineaire s = NouveauSeq (c);
			for (int i = 0; i < 4; i++)
				s.SauveEffet ("E" + i, TimeSpan.Zero, TimeSpan.Zero);
			SequenceurMaitre sm = conduite.SequenceurMaitre;
			for (int i = 0; i < 4; i++)
				sm.AjoutLigne (i);
			// Inserting an effect after number 1 moves higher numbers up and keeps the suffix:
			// "2t5" becomes "3t5". Deleting index 2 (number 3) empties the command that targeted
			// it and moves higher numbers down. MonteEffet(3) swaps numbers 3 and 4, and the
			// commands follow.
			sm.SetCommands (s, new[] { "1", "2t5", "3", "4" });
			s.InsereEffetApres (0, "N", TimeSpan.Zero, TimeSpan.Zero);
			Assert.Equal (new[] { "1", "3t5", "4", "5" }, sm.GetCommands (s));
			Assert.True (sm.EffetChange ());
			s.SupprimeEffet (2);
			Assert.Equal (new[] { "1", "", "3", "4" }, sm.GetCommands (s));
			Assert.True (sm.EffetChange ()); // the master list is redrawn with the new numbers
			s.MonteEffet (3);
			Assert.Equal (new[] { "1", "", "4", "3" }, sm.GetCommands (s));
		}

		[Fact]
		public void SequenceurLineaireGoAvecTransitionTemporisee ()
		{
			Circuit c = conduite.NouveauCircuit ();
			SequenceurLineaire s = NouveauSeq (c);
			s.SauveEffet ("Noir", TimeSpan.Zero, TimeSpan.Zero);
			s.ChangeValeur (c, 200);
			s.InsereEffetApres (0, "Plein", TimeSpan.Zero, TimeSpan.FromMilliseconds (400));
			s.IndexEffetCourrant = 0;
			Assert.True (Outils.Attendre (() => s.ValeurCircuit (c) == 0));
			s.IndexEffetCourrant = 1;
			// With a 400 ms transition, an intermediate level must be seen before the level
			// reaches 200.
			Assert.True (Outils.Attendre (() => c.ValeurCourante > 0 && c.ValeurCourante < 200));
			Assert.True (Outils.Attendre (() => c.ValeurCourante == 200));
		}

		[Fact]
		public void TelecommandeWeb ()
		{
			conduite.NouveauCircuit ();
			WebServer ws = new WebServer ();
			try {
				WebClient wc = new WebClient ();
				string page = null;
				Assert.True (Outils.Attendre (() => {
					try {
						page = wc.DownloadString ("http://127.0.0.1:8089/");
						return true;
					} catch (WebException) {
						return false;
					}
				}));
				// The server on port 8089 is polled until it answers, since it starts listening
				// after the constructor returns.
				Assert.Contains ("<option value=\"0\">Univers 1</option>", page);
				// id=2 with dimmer=3 forces index 2, so web dimmer numbers are 1-based. id=3 sets
				// the remote circuit. A missing circuit, a value above 255 and a non-numeric
				// universe each answer NOK.
				Assert.Equal ("OK", wc.DownloadString ("http://127.0.0.1:8089/?id=2&univ=0&dimmer=3&val=200"));
				Assert.Equal (2, conduite.Patches [0].AllumageForce);
				Assert.Equal (200, conduite.Patches [0].AllumageForceVal);
				Assert.Equal ("OK", wc.DownloadString ("http://127.0.0.1:8089/?id=3&circuit=1&val=128"));
				Assert.True (Outils.Attendre (() => conduite.Circuits [0].ValeurCourante == 128));
				Assert.Equal ("NOK", wc.DownloadString ("http://127.0.0.1:8089/?id=3&circuit=2&val=128"));
				Assert.Equal ("NOK", wc.DownloadString ("http://127.0.0.1:8089/?id=2&univ=0&dimmer=3&val=300"));
				Assert.Equal ("NOK", wc.DownloadString ("http://127.0.0.1:8089/?id=2&univ=x&dimmer=3&val=3"));
				// Clients that reset the connection at once leave the server serving.
				for (int i = 0; i < 3; i++)
					using (Socket client = new Socket (AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)) {
						client.Connect ("127.0.0.1", 8089);
						// Linger enabled with a zero timeout makes closing the socket send a reset
						// instead of a normal shutdown.
						client.LingerState = new LingerOption (true, 0);
						client.Send (Encoding.ASCII.GetBytes ("GET /res/page.html HTTP/1.1\r\nHost: x\r\n\r\n"));
					}
				// After the reset connections, the page must still be served.
				Assert.Contains ("Univers 1", wc.DownloadString ("http://127.0.0.1:8089/"));
			} finally {
				ws.Dispose ();
			}
		}

		[Fact]
		public void FenetreOuvreUnFichierEtLeDialogueAjouteDesCircuits ()
		{
			Outils.InitGtk ();
			conduite.NouveauCircuit ().Name = "Douche";
			string fichier = Path.Combine (Path.GetTempPath (), "essai-" + Guid.NewGuid () + ".dmx2");
			conduite.Save ().Save (fichier);
			conduite.Dispose ();
			MainWindow win = new MainWindow ();
			try {
				// A non-XML file, whose error message dialog is answered Close, leaves no current
				// conduite; the valid file then loads its circuit. Clicking the stock Add button
				// in the circuit dialog adds a second circuit with ID 2.
				File.WriteAllText (fichier + "~", "pas du XML");
				Outils.Repondre (Outils.Reponse<Gtk.MessageDialog> (Gtk.ResponseType.Close));
				win.OpenFile (new FileInfo (fichier + "~"));
				Assert.Null (Conduite.Courante);
				win.OpenFile (new FileInfo (fichier));
				Assert.Equal ("Douche", Conduite.Courante.Circuits [0].Name);
				GestionCircuits dlg = new GestionCircuits (win);
				foreach (Gtk.Widget w in dlg.ActionArea.Children)
					if (w is Gtk.Button && ((Gtk.Button)w).Label == Gtk.Stock.Add)
						((Gtk.Button)w).Click ();
				dlg.Destroy ();
				Assert.Equal (2, Conduite.Courante.Circuits.Count);
				Assert.Equal (2, Conduite.Courante.Circuits [1].ID);
			} finally {
				Outils.Ferme (win);
				File.Delete (fichier);
				File.Delete (fichier + "~");
			}
		}

		[Fact]
		public void FenetreGardeLaConduiteQuandSesDialoguesSontFermesSansReponse ()
		{
			Outils.InitGtk ();
			string dossier = Path.Combine (Path.GetTempPath (), "essai-" + Guid.NewGuid ());
			string existant = Path.Combine (dossier, "existant.dmx2");
			Directory.CreateDirectory (dossier);
			File.WriteAllText (existant, "garde");
			MainWindow win = new MainWindow ();
			win.CurFolder = dossier;
			try {
				conduite.NouveauCircuit ();
				// Dialogs closed through the window manager (DeleteEvent) must neither close the
				// conduite nor save it.
				Outils.Repondre (Outils.Reponse<Gtk.Dialog> (Gtk.ResponseType.DeleteEvent));
				Outils.Active (win, "OnCloseActionActivated");
				Assert.Same (conduite, Conduite.Courante);
				Outils.Repondre (Outils.Reponse<Gtk.FileChooserDialog> (Gtk.ResponseType.DeleteEvent));
				Outils.Active (win, "OnSaveAsActionActivated");
				// An existing name declined, then Save As cancelled: Save asks for a name again.
				Outils.Repondre (d => {
					((Gtk.FileChooserDialog)d).CurrentName = "existant.dmx2";
					d.Respond (Gtk.ResponseType.Accept);
					return true;
				}, Outils.Reponse<Gtk.MessageDialog> (Gtk.ResponseType.No), Outils.Reponse<Gtk.FileChooserDialog> (Gtk.ResponseType.Cancel),
					Outils.Reponse<Gtk.FileChooserDialog> (Gtk.ResponseType.Cancel));
				Outils.Active (win, "OnSaveAsActionActivated");
				Outils.Active (win, "OnSaveActionActivated");
				Assert.Equal ("garde", File.ReadAllText (existant));
				Assert.Empty (Directory.GetFiles (dossier, "*.bak"));
			} finally {
				Outils.Ferme (win);
				Directory.Delete (dossier, true);
			}
		}

		[Fact]
		public void DialogueUniversSansUniversPuisAllumageForceAuChangementDUnivers ()
		{
			Outils.InitGtk ();
			Exception erreur = null;
			// Exceptions thrown inside GTK signal handlers are captured here so the test can
			// assert on them instead of the run aborting.
			GLib.UnhandledExceptionHandler h = a => erreur = (Exception)a.ExceptionObject;
			GLib.ExceptionManager.UnhandledException += h;
			try {
				conduite.NouveauCircuit ();
				UniversDMX u1 = conduite.Patches [0], u2 = new UniversDMX ();
				// With no universe, moving the patch to the right must not throw. With two
				// universes, forcing sets dimmer 0 of the first universe, and switching the combo
				// to the second universe clears it back to -1.
				conduite.Patches.Clear ();
				EditionUnivers dlg = new EditionUnivers (null);
				dlg.ShowAll ();
				DriverTests.Trouve<Gtk.SpinButton> (dlg, "spinDimmer").Value = 2;
				DriverTests.Trouve<Gtk.Button> (dlg, "btPatchDroit").Click ();
				dlg.Destroy ();
				Assert.Null (erreur);

				conduite.Patches.Add (u1);
				conduite.Patches.Add (u2);
				dlg = new EditionUnivers (null);
				DriverTests.Trouve<Gtk.ToggleButton> (dlg, "btAllume").Active = true;
				Assert.Equal (0, u1.AllumageForce);
				DriverTests.Trouve<Gtk.ComboBox> (dlg, "cbUnivers").Active = 1;
				Assert.Equal (-1, u1.AllumageForce);
				dlg.Destroy ();
			} finally {
				GLib.ExceptionManager.UnhandledException -= h;
			}
		}
	}
}
