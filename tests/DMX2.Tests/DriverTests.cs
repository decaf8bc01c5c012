/*
 * Runs the DMX box drivers against box emulators and checks their settings, saving and panels.
 * Each Boite starts the emulator script and collects the lines it prints. AvecProgramme writes a
 * small exe that calls Enfant and starts it under mono with the preload shim. It then runs the
 * check while the child show drives the emulators, and closes the child's standard input
 * afterwards. The other tests build drivers on /dev/null in the test process itself, round-trip
 * them through XML, or drive their Gtk panels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Xml;
using Gtk;
using Xunit;

namespace DMX2.Tests
{
	/// <summary>
	/// The drivers talk to the box emulator of stubs/boitier through a pty, which Mono's SerialPort
	/// opens only with the LD_PRELOAD shim. The test process cannot get it, so the show runs in a
	/// child mono process (an exe emitted here that calls Enfant) started with LD_PRELOAD.
	/// </summary>
	public class DriverTests : IDisposable
	{
		// CodeBase, not Location: xunit runs a shadow copy of the test assembly.
		static readonly string dossier = Path.GetDirectoryName (new Uri (typeof (DriverTests).Assembly.CodeBase).LocalPath);
		static readonly string racine = Racine ();

		/// <summary>
		/// Walks up from the test assembly's folder until a folder holds stubs/boitier/start.sh,
		/// and returns that folder as the repository root.
		/// </summary>
		static string Racine ()
		{
			string r = dossier;
			while (!File.Exists (Path.Combine (r, "stubs/boitier/start.sh")))
				r = Path.GetDirectoryName (r);
			return r;
		}

		/// <summary>
		/// Tests create shows without disposing them, so whichever show is current is closed after
		/// each test.
		/// </summary>
		public void Dispose ()
		{
			if (Conduite.Courante != null)
				Conduite.Courante.Dispose ();
		}

		/// <summary>
		/// Child process: circuit 1 at args[0] in a linear sequencer, patched to dimmer 10 (index 9)
		/// and bound to DMX input 5 of a V3 box; then one driver per "V1:port" argument. Runs until
		/// its standard input closes.
		/// </summary>
		public static void Enfant (string[] args)
		{
			using (Conduite conduite = new Conduite ()) {
				// Dimmers [9] of the first universe is dimmer 10, so the circuit should appear as
				// channel 10 on every box.
				Circuit c = conduite.NouveauCircuit ();
				conduite.Patches [0].Dimmers [9].circuitAssocié = c;
				SequenceurLineaire s = new SequenceurLineaire ();
				conduite.AjoutSequenceur (s);
				s.ChangeCircuits (new List<Circuit> { c });
				s.ChangeValeur (c, int.Parse (args [0]));
				s.BindCircuitEvent (c, "BV3-D5");
				for (int i = 1; i < args.Length; i++) {
					// Each argument is a two-letter model, a colon, then the port, so Substring
					// (3) keeps the port and Substring (0, 2) the model; the port also serves as
					// the driver ID.
					string port = args [i].Substring (3);
					switch (args [i].Substring (0, 2)) {
					case "V1": conduite.DriversAdd (new DriverBoitierV1 (port, port)); break;
					case "V2": conduite.DriversAdd (new DriverBoitierV2 (port, port)); break;
					// Any model other than V1 or V2 gets a V3 driver.
					default: conduite.DriversAdd (new DriverBoitierV3 (port, port)); break;
					}
				}
				// Blocks until the parent closes standard input in AvecProgramme, then the using
				// disposes the show and its drivers.
				Console.In.ReadToEnd ();
			}
		}

		static Process Lance (string fichier, string arguments, bool preload)
		{
			// Standard input is redirected so the caller can feed or close it, and output so it
			// can be read; only the child mono process gets LD_PRELOAD, and the emulator script
			// never does.
			ProcessStartInfo psi = new ProcessStartInfo (fichier, arguments);
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = psi.RedirectStandardOutput = true;
			if (preload)
				psi.EnvironmentVariables ["LD_PRELOAD"] = Path.Combine (racine, "stubs/boitier/libmodemshim.so");
			return Process.Start (psi);
		}

		/// <summary>
		/// A box emulator on /dev/serial/by-id/dmx2-test-&lt;model&gt;, collecting what it prints.
		/// </summary>
		class Boite : IDisposable
		{
			public readonly string Port;
			Process p;
			List<string> lignes = new List<string> ();

			public Boite (string modele)
			{
				// The emulator script gets the model and the file name of this path, and the
				// constructor waits up to 20 s for the path to exist.
				Port = "/dev/serial/by-id/dmx2-test-" + modele;
				p = Lance ("sh", Path.Combine (racine, "stubs/boitier/start.sh") + " " + modele + " " + Path.GetFileName (Port), false);
				// Output lines arrive on another thread, so the list is locked both here and in
				// Affiche.
				p.OutputDataReceived += (o, e) => { lock (lignes) lignes.Add (e.Data); };
				p.BeginOutputReadLine ();
				Assert.True (Outils.Attendre (() => File.Exists (Port), 20000));
			}

			/// <summary>
			/// True only if the emulator has printed exactly this line since it started.
			/// </summary>
			public bool Affiche (string ligne)
			{
				lock (lignes)
					return lignes.Contains (ligne);
			}

			public void Entree (string ligne)
			{
				// Flushed at once so the emulator sees the line without waiting for more input.
				p.StandardInput.WriteLine (ligne);
				p.StandardInput.Flush ();
			}

			public void Dispose ()
			{
				// The emulator is killed and waited for before its device link is deleted.
				p.Kill ();
				p.WaitForExit ();
				File.Delete (Port);
			}
		}

		static void AvecProgramme (System.Action verif, params string[] args)
		{
			string exe = Path.Combine (dossier, "DriverTestsEnfant.exe");
			// The exe is emitted only once and reused by later tests; it is saved in dossier, next
			// to the test assembly whose Enfant its Main calls with the same string[] argument.
			if (!File.Exists (exe)) {
				AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly (new AssemblyName ("DriverTestsEnfant"), AssemblyBuilderAccess.Save, dossier);
				TypeBuilder tb = ab.DefineDynamicModule ("DriverTestsEnfant", "DriverTestsEnfant.exe").DefineType ("Enfant");
				MethodBuilder mb = tb.DefineMethod ("Main", MethodAttributes.Public | MethodAttributes.Static, typeof (void), new[] { typeof (string[]) });
				ILGenerator il = mb.GetILGenerator ();
				il.Emit (OpCodes.Ldarg_0);
				il.Emit (OpCodes.Call, typeof (DriverTests).GetMethod ("Enfant"));
				il.Emit (OpCodes.Ret);
				tb.CreateType ();
				ab.SetEntryPoint (mb);
				ab.Save ("DriverTestsEnfant.exe");
			}
			Process p = Lance ("mono", exe + " " + string.Join (" ", args), true);
			// The handler does nothing: reading the child's output only keeps its pipe drained.
			p.OutputDataReceived += (o, e) => { };
			p.BeginOutputReadLine ();
			try {
				verif ();
			} finally {
				// Closing standard input ends Enfant's ReadToEnd, so the child closes its show; if
				// it has not exited within 10 s it is killed.
				p.StandardInput.Close ();
				if (!p.WaitForExit (10000))
					p.Kill ();
			}
		}

		[Fact]
		public void NiveauDuCircuitSortParLePatchSurChaqueBoitier ()
		{
			using (Boite v1 = new Boite ("V1"))
			using (Boite v2 = new Boite ("V2"))
			using (Boite v3 = new Boite ("V3")) {
				AvecProgramme (() => {
					// Dimmer index 9 is channel 10; V2 carries the same universe on both outputs.
					Assert.True (Outils.Attendre (() => v1.Affiche ("out 10 100") && v2.Affiche ("out 10 100")
						&& v2.Affiche ("out 522 100") && v3.Affiche ("out 10 100"), 15000));
				}, "100", "V1:" + v1.Port, "V2:" + v2.Port, "V3:" + v3.Port);
			}
		}

		[Fact]
		public void EntreeDmxV3PiloteLeCircuitLie ()
		{
			using (Boite v3 = new Boite ("V3")) {
				AvecProgramme (() => {
					// The circuit starts at 0, and the emulator's input 5 is set to 200 through
					// its standard input. The binding then sets the circuit to 200, which comes
					// back out as channel 10.
					v3.Entree ("5 200");
					Assert.True (Outils.Attendre (() => v3.Affiche ("out 10 200"), 15000));
				}, "0", "V3:" + v3.Port);
			}
		}

		/// <summary>
		/// Saves the driver and leaves it to the show to dispose.
		/// </summary>
		static XmlElement Sauve (DriverDMX d)
		{
			// The driver writes its element under a throwaway Drivers root, and the caller gets
			// that element back.
			XmlDocument doc = new XmlDocument ();
			doc.AppendChild (doc.CreateElement ("Drivers"));
			d.Save (doc.DocumentElement);
			Conduite.Courante.DriversAdd (d);
			return (XmlElement)doc.DocumentElement.FirstChild;
		}

		[Theory]
		[InlineData ("DriverBoitierV1")]
		[InlineData ("DriverBoitierV2")]
		[InlineData ("DriverBoitierV3")]
		public void ChargementSansPortDonneNull (string nom)
		{
			Conduite conduite = new Conduite ();
			XmlElement el = new XmlDocument ().CreateElement (nom);
			// The port file does not exist, so Load is expected to give null for every model.
			el.SetAttribute ("portname", "/dev/serial/by-id/dmx2-test-absent");
			el.SetAttribute ("id", "absent");
			Assert.Null (DriverDMX.Load (conduite, el));
		}

		[Fact]
		public void SauvegardeEtChargementGardentLesReglages ()
		{
			Conduite conduite = new Conduite ();
			UniversDMX u2 = new UniversDMX ();
			u2.Nom = "Univers 2";
			conduite.Patches.Add (u2);
			DriverBoitierV1 v1 = new DriverBoitierV1 ("/dev/null", "b1");
			v1.patch = u2;
			DriverBoitierV2 v2 = new DriverBoitierV2 ("/dev/null", "b2");
			v2.patch2 = u2;
			DriverBoitierV3 v3 = new DriverBoitierV3 ("/dev/null", "b3");
			v3.patch1 = u2;
			v3.Break = 77; v3.Mab = 12; v3.NbCircuits = 128; v3.Merge = true; v3.Sync = false;
			v3.DmxInterval = 9; v3.UsbRefresh = 33;

			XmlElement e3 = Sauve (v3);
			DriverBoitierV1 l1 = (DriverBoitierV1)DriverDMX.Load (conduite, Sauve (v1));
			DriverBoitierV2 l2 = (DriverBoitierV2)DriverDMX.Load (conduite, Sauve (v2));
			DriverBoitierV3 l3 = (DriverBoitierV3)DriverDMX.Load (conduite, e3);
			foreach (DriverDMX d in new DriverDMX[] { l1, l2, l3 })
				conduite.DriversAdd (d);
			Assert.Equal ("/dev/null", e3.GetAttribute ("portname"));
			// v2 had only patch2 set, so its patch1 is expected to be the show's first universe,
			// while every other patch is the added universe.
			Assert.Equal (new object[] { "b1", u2, "b2", conduite.Patches [0], u2, "b3", u2 },
				new object[] { l1.ID, l1.patch, l2.ID, l2.patch1, l2.patch2, l3.ID, l3.patch1 });
			Assert.Equal (new object[] { 77, 12, 128, true, false, (byte)9, 33 },
				new object[] { l3.Break, l3.Mab, l3.NbCircuits, l3.Merge, l3.Sync, l3.DmxInterval, l3.UsbRefresh });
		}

		internal static T Trouve<T> (Widget w, string nom) where T : Widget
		{
			// Depth-first search by Widget.Name through Container children; returns the first
			// match, or null when no widget in the tree has that name.
			if (w.Name == nom)
				return (T)w;
			if (w is Container)
				foreach (Widget enfant in ((Container)w).Children) {
					T t = Trouve<T> (enfant, nom);
					if (t != null)
						return t;
				}
			return null;
		}

		[Fact]
		public void PanneauxEcriventDansLeDriver ()
		{
			Outils.InitGtk ();
			Conduite conduite = new Conduite ();
			UniversDMX u2 = new UniversDMX ();
			u2.Nom = "Univers 2";
			conduite.Patches.Add (u2);
			DriverBoitierV3 v3 = new DriverBoitierV3 ("/dev/null", "b3");
			DriverBoitierV2 v2 = new DriverBoitierV2 ("/dev/null", "b2");
			conduite.DriversAdd (v3);
			conduite.DriversAdd (v2);
			Widget ui3 = v3.GetUI (), ui2 = v2.GetUI ();
			// Active = 1 selects the second universe, u2.
			Trouve<ComboBox> (ui3, "cbUnivers").Active = 1;
			Trouve<SpinButton> (ui3, "spinBreak").Value = 99;
			Trouve<SpinButton> (ui3, "spinCircuits").Value = 64;
			// Sync is expected to end true, so it must start false.
			Trouve<CheckButton> (ui3, "chkSync").Active = !v3.Sync;
			Trouve<ComboBox> (ui2, "cbUnivers2").Active = 1;
			// Only the V2 panel is validated with its button; the V3 values are checked with no
			// validation step.
			Trouve<Button> (ui2, "btnValider").Click ();
			Assert.Equal (new object[] { u2, 99, 64, true, conduite.Patches [0], u2 },
				new object[] { v3.patch1, v3.Break, v3.NbCircuits, v3.Sync, v2.patch1, v2.patch2 });
		}

		[Fact]
		public void BoitiersEtPanneauxDUneConduiteSansUnivers ()
		{
			Outils.InitGtk ();
			Conduite conduite = new Conduite ();
			// With every universe cleared, the test only checks that adding each driver and
			// building its panel does not throw.
			conduite.Patches.Clear ();
			foreach (DriverDMX d in new DriverDMX[] { new DriverBoitierV1 ("/dev/null", "b1"), new DriverBoitierV2 ("/dev/null", "b2"), new DriverBoitierV3 ("/dev/null", "b3") }) {
				conduite.DriversAdd (d);
				d.GetUI ();
			}
		}
	}
}
