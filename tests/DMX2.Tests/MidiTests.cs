using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// Loads the ALSA sequencer stand-in before any test runs: every Conduite opens the sequencer,
// and once libasound.so.2 is resolved in this process it stays the same library.
[assembly: TestFramework ("DMX2.Tests.MidiStubFramework", "DMX2.Tests")]

namespace DMX2.Tests
{
	public class MidiStubFramework : XunitTestFramework
	{
		public MidiStubFramework (IMessageSink sink) : base (sink)
		{
			MidiTests.ChargeStub ();
		}
	}

	public class MidiTests : IDisposable
	{
		/// <summary>
		/// The process id in the name keeps separate test runs from sharing one FIFO.
		/// </summary>
		public static readonly string Fifo = Path.Combine (Path.GetTempPath (), "dmx2-midi-" + Process.GetCurrentProcess ().Id + ".fifo");
		const string Stub = "Stub Controller:Stub Controller MIDI 1";

		[DllImport ("libdl.so.2")]
		static extern IntPtr dlopen (string file, int mode);

		static bool charge;

		/// <summary>
		/// Builds stubs/alsa/libasound.so.2 if missing and dlopen()s it (RTLD_NOW|RTLD_GLOBAL):
		/// the later dlopen("libasound.so.2") of AlsaSeqLib then finds it by its soname.
		/// </summary>
		internal static void ChargeStub ()
		{
			// The flag makes any call after the first do nothing, so the library is looked up and
			// loaded at most once.
			if (charge)
				return;
			charge = true;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !File.Exists (Path.Combine (dir, "stubs/alsa/build.sh")))
				dir = Path.GetDirectoryName (dir.TrimEnd ('/'));
			if (dir == null)
				return;
			dir = Path.Combine (dir, "stubs/alsa");
			if (!File.Exists (Path.Combine (dir, "libasound.so.2")))
				Process.Start ("sh", Path.Combine (dir, "build.sh")).WaitForExit ();
			Environment.SetEnvironmentVariable ("DMX2_MIDI_FIFO", Fifo);
			dlopen (Path.Combine (dir, "libasound.so.2"), 0x102);
		}

		/// <summary>
		/// xunit builds a new instance for each test, so each test gets a fresh show and an empty
		/// temporary output file.
		/// </summary>
		Conduite conduite = new Conduite ();
		string sortie = Path.GetTempFileName ();

		public MidiTests ()
		{
			Environment.SetEnvironmentVariable ("DMX2_MIDI_OUT", sortie);
		}

		public void Dispose ()
		{
			if (Conduite.Courante != null)
				Conduite.Courante.Dispose ();
			File.Delete (sortie);
		}

		static void Ecrit (string ligne)
		{
			// Opening a FIFO for writing waits until a reader has it open, and disposing the
			// writer closes it after each line.
			using (StreamWriter w = new StreamWriter (new FileStream (Fifo, FileMode.Open, FileAccess.Write)))
				w.Write (ligne + "\n");
		}

		/// <summary>
		/// Records what the EventManager hands to targets bound to the id.
		/// </summary>
		List<EventData> Ecoute (string id)
		{
			List<EventData> recus = new List<EventData> ();
			// The action returns true after recording the event.
			conduite.EventManager.Bind (id, new actionEventTarget (d => { lock (recus) recus.Add (d); return true; }));
			return recus;
		}

		static bool Recu (List<EventData> recus, int valeur, int precedente)
		{
			// Waits up to the default 2 s for an event with this value and previous value.
			return Outils.Attendre (() => { lock (recus) return recus.Any (d => d.value == valeur && d.prev_value == precedente); });
		}

		[Fact]
		public void StubControllerIsListedAndConnects ()
		{
			Assert.Contains (AlsaSeqLib.EnumClients (), c => c.Name == "Stub Controller" && c.Ports.Any (p => (p.Caps & AlsaSeqLib.SND_SEQ_PORT_CAP_READ) != 0));
			// The flag is set once the provider has seen the stub client.
			Assert.True (Outils.Attendre (() => conduite.Midi.GuiRefreshFlag));
			Assert.False (conduite.Midi.IsKnownDevice (Stub));
			conduite.Midi.ConnectDevice (Stub);
			Assert.True (conduite.Midi.IsKnownDevice (Stub));
			Assert.Equal (new[] { "24:0" }, conduite.Midi.KnownDevices.Single ().ConnectedPorts);
			Assert.True (conduite.Midi.GuiRefreshFlag);
			// Reading GuiRefreshFlag clears it: the first read is true after connecting, the
			// second false.
			Assert.False (conduite.Midi.GuiRefreshFlag);
		}

		[Fact]
		public void ControllerMovesBoundCircuitAndFeedbackGoesBack ()
		{
			Circuit c = conduite.NouveauCircuit ();
			SequenceurLineaire s = new SequenceurLineaire ();
			conduite.AjoutSequenceur (s);
			s.ChangeCircuits (new List<Circuit> { c });
			s.BindCircuitEvent (c, "MIDI-P1-C1-CC7");
			conduite.Midi.ConnectDevice (Stub);
			Ecrit ("cc 1 7 64");
			// A controller value of 64 is expected to give a circuit level of 128.
			Assert.True (Outils.Attendre (() => c.ValeurCourante == 128));

			conduite.Midi.KnownDevices [0].HasFeedback = true;
			s.ChangeValeur (c, 255);
			// Level 255 is expected to go back as controller value 127.
			Assert.True (Outils.Attendre (() => File.ReadAllText (sortie) == "cc 1 7 127\n"));
			File.WriteAllText (sortie, "");
			conduite.Midi.RefreshFeedback (Stub);
			Assert.Equal ("cc 1 7 127\n", File.ReadAllText (sortie));
			// A circuit taken out of the sequencer no longer answers its controller.
			s.ChangeCircuits (new List<Circuit> ());
			// No assertion follows: the event only has to be handled without throwing once the
			// circuit has left the sequencer.
			conduite.EventManager.EventCallBack (new EventData { id = "MIDI-P1-C1-CC7", value = 10 });
		}

		[Fact]
		public void ProgramChangeSwitchesPageWithinMaxpage ()
		{
			conduite.Midi.ConnectDevice (Stub);
			conduite.Midi.Maxpage = 3;
			List<EventData> p3 = Ecoute ("MIDI-P3-C1-CC1");
			Ecrit ("pgm 1 2");
			// Program 2 selects page 3, so pages number from one above the program.
			Assert.True (Outils.Attendre (() => conduite.Midi.CurrentPage == 3 && Info.GetInfo () == "Page Midi 3"));
			// Program 3 would mean page 4, above Maxpage 3, so the page stays 3 and the next
			// controller still reaches the page 3 id.
			Ecrit ("pgm 1 3");
			Ecrit ("cc 1 1 0");
			Assert.True (Recu (p3, 0, 0));
			Assert.Equal (3u, conduite.Midi.CurrentPage);
		}

		[Fact]
		public void IdsCarryKindChannelNumberAndPageOfPaginatedChannels ()
		{
			conduite.Midi.ConnectDevice (Stub);
			// Channel index 9 appears as C10 in ids, and its ids carry no page.
			conduite.Midi.UnpaginatedChannels.Add (9);
			List<EventData> cc = Ecoute ("MIDI-P2-C1-CC7"), cc1 = Ecoute ("MIDI-P1-C1-CC7");
			List<EventData> note = Ecoute ("MIDI-C10-N36"), ccNonPagine = Ecoute ("MIDI-C10-CC7");
			Ecrit ("pgm 1 1");
			Assert.True (Outils.Attendre (() => conduite.Midi.CurrentPage == 2));
			Ecrit ("cc 1 7 127");
			Ecrit ("cc 1 7 1");
			// On page 2, controller 127 gives 255 and then 1 gives 2, each with the previous
			// value; nothing reaches the page 1 id.
			Assert.True (Recu (cc, 255, 0) && Recu (cc, 2, 255));
			Ecrit ("on 10 36 5");
			Ecrit ("off 10 36");
			Ecrit ("cc 10 7 0");
			// A note on of velocity 5 still gives 255, note off gives 0, and channel 10
			// controllers keep their unpaged id.
			Assert.True (Recu (note, 255, 0) && Recu (note, 0, 255) && Recu (ccNonPagine, 0, 0));
			Assert.Empty (cc1);
		}

		[Fact]
		public void FeedbackOnlyForCurrentPageAndDevicesWithFeedback ()
		{
			conduite.Midi.ConnectDevice (Stub);
			IFeedbackInfo p1 = ((IEventProvider)conduite.Midi).GetFeedbackInfo ("MIDI-P1-C2-N60");
			IFeedbackInfo p2 = ((IEventProvider)conduite.Midi).GetFeedbackInfo ("MIDI-P2-C2-CC1");
			// The device has no feedback yet, so nothing is written.
			p1.FeedBack (255);
			Assert.Equal ("", File.ReadAllText (sortie));
			conduite.Midi.KnownDevices [0].HasFeedback = true;
			p1.FeedBack (128);
			p2.FeedBack (128);
			p1.FeedBack (0);
			// Level 128 on the page 1 note gives velocity 64, level 0 a note off, and the page 2
			// controller writes nothing while page 1 is current.
			Assert.Equal ("on 2 60 64\noff 2 60\n", File.ReadAllText (sortie));
		}

		[Fact]
		public void SettingsSurviveSaveAndLoad ()
		{
			conduite.Midi.ConnectDevice (Stub);
			conduite.Midi.KnownDevices [0].HasFeedback = true;
			conduite.Midi.Maxpage = 5;
			conduite.Midi.UnpaginatedChannels.Add (15);
			XmlDocument doc = conduite.Save ();
			// The show is disposed before it is rebuilt from its saved XML.
			conduite.Dispose ();
			conduite = new Conduite (doc);
			Assert.Equal (5u, conduite.Midi.Maxpage);
			Assert.Equal (new byte[] { 15 }, conduite.Midi.UnpaginatedChannels);
			MidiEventProvider.MidiDev dev = conduite.Midi.KnownDevices.Single ();
			Assert.True (dev.HasFeedback);
			Assert.Equal (Stub, dev.Name);
			Assert.Single (dev.ConnectedPorts);
		}
	}
}
