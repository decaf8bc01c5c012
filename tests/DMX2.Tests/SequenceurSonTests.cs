/*
 * Tests the sound sequencer with short 440 Hz WAV files that sox writes into a fresh temporary
 * folder for each test. Each test builds a show holding one sequencer. Play, seek and end of file
 * are checked against real time through the show loop, with a margin. Volume fades use hand-fed
 * ticks on a sequencer outside the show. Other tests cover text commands, list edits seen by the
 * panel, and a save and reload.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Xml;
using Xunit;

namespace DMX2.Tests
{
	public class SequenceurSonTests : IDisposable
	{
		readonly string dir;
		readonly string wavA, wavB;
		readonly Conduite conduite;
		readonly SequenceurSon seq;

		[System.Runtime.InteropServices.DllImport ("libc")]
		static extern int setenv (string name, string value, int overwrite);

		static SequenceurSonTests ()
		{
			// Pas de carte son ici : le client Jack de GStreamer, essaye par autoaudiosink, fait
			// parfois echouer le passage en pause. Lu par gst_init.
			setenv ("GST_PLUGIN_FEATURE_RANK", "jackaudiosink:NONE,pulsesink:NONE,osssink:NONE,oss4sink:NONE", 1);
		}

		public SequenceurSonTests ()
		{
			// The folder name takes a new Guid, so no two tests share files, and Dispose deletes
			// it with its contents.
			dir = Path.Combine (Path.GetTempPath (), "seqson" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			wavA = Sox ("a.wav", "1");
			wavB = Sox ("b.wav", "3");
			conduite = new Conduite ();
			seq = new SequenceurSon ();
			conduite.AjoutSequenceur (seq);
		}

		string Sox (string name, string secondes)
		{
			string path = Path.Combine (dir, name);
			// Makes a stereo 44100 Hz sine of the given length; a nonzero sox exit code fails the
			// test at once.
			var p = Process.Start (new ProcessStartInfo ("sox", "-n -r 44100 -c 2 " + path + " synth " + secondes + " sine 440") { UseShellExecute = false });
			p.WaitForExit ();
			Assert.Equal (0, p.ExitCode);
			return path;
		}

		public void Dispose ()
		{
			conduite.Dispose ();
			Directory.Delete (dir, true);
		}

		static void Near (double attendu, TimeSpan t, double marge = 0.15)
		{
			// Passes when the time in seconds is within the margin of the expected value, by
			// default 0.15 s either way.
			Assert.InRange (t.TotalSeconds, attendu - marge, attendu + marge);
		}

		[Fact]
		public void PlayAdvancesInTimeAndStopsAtTheEndThroughTheShowLoop ()
		{
			seq.AddFile (0, wavA);
			seq.Index = 0;
			Near (1.0, seq.Duration, 0.05);
			Assert.StartsWith ("Arrêt", seq.State);

			seq.Play ();
			Thread.Sleep (500);
			Assert.StartsWith ("Lecture", seq.State);
			// Half a second into a one-second file, the play time should be about 0.5 s.
			Near (0.5, seq.PlayTime, 0.25);

			// The show loop ticks the sequencer, which sees the end of the file on the bus.
			Thread.Sleep (1000);
			Assert.StartsWith ("Arrêt", seq.State);
			Assert.Equal (TimeSpan.Zero, seq.PlayTime);
		}

		[Fact]
		public void CommandSelectsSeeksAndPlays ()
		{
			seq.AddFile (0, wavA);
			// Position 5 is past the end of a one-file list, so the file lands at index 1, which
			// is returned.
			Assert.Equal (1, seq.AddFile (5, wavB));
			seq.Index = 0;

			// The command selects file number 2, which is wavB at index 1, seeks to 1.5 s and
			// plays.
			seq.Command ("2g00:01.5p");
			Assert.Equal (wavB, seq.CurFile);
			Assert.StartsWith ("Lecture", seq.State);
			Near (1.5, seq.PlayTime);

			seq.Command ("ps");
			Assert.StartsWith ("Pause", seq.State);
			seq.Command ("g00:00.5");
			Near (0.5, seq.PlayTime, 0.05);
			seq.Command ("s");
			Assert.StartsWith ("Arrêt", seq.State);
			Assert.Equal (TimeSpan.Zero, seq.PlayTime);

			seq.Command ("v30");
			// v followed by a number sets the volume at once.
			Assert.Equal (30u, seq.Volume);
		}

		[Theory]
		[InlineData ("3p")]        // file number out of range: the file is kept, play still runs
		[InlineData ("x2p")]       // not the syntax: ignored as a whole
		[InlineData ("g1:2:3")]
		public void CommandOutOfRangeOrMalformed (string cmd)
		{
			seq.AddFile (0, wavA);
			seq.AddFile (1, wavB);
			seq.Index = 1;
			seq.Command (cmd);
			Assert.Equal (wavB, seq.CurFile);
			// With two files, number 3 is out of range, yet the p still plays; the other two
			// commands leave the state as it was.
			Assert.Equal (cmd == "3p", seq.State.StartsWith ("Lecture"));
			Near (0, seq.PlayTime, 0.1);
		}

		[Fact]
		public void VolumeFadesThroughTick ()
		{
			var s = new SequenceurSon (); // not in the show: only these ticks move it
			s.Command ("v0,2");
			// v0,2 fades from 100 to 0 over 2 s: 0.5 s gives 75, one more second 25, the next 0,
			// and further ticks keep it at 0.
			Assert.Equal (100u, s.Volume);
			s.Tick (TimeSpan.FromSeconds (0.5));
			Assert.Equal (75u, s.Volume);
			s.Tick (TimeSpan.FromSeconds (1));
			Assert.Equal (25u, s.Volume);
			s.Tick (TimeSpan.FromSeconds (1));
			Assert.Equal (0u, s.Volume);
			s.Tick (TimeSpan.FromSeconds (1));
			Assert.Equal (0u, s.Volume);

			s.Command ("v80,0.5");
			s.Volume = 10; // the slider does not stop a running fade
			s.Tick (TimeSpan.FromSeconds (0.25));
			// The fade to 80 over 0.5 s keeps its own start of 0, so 0.25 s gives 40 despite the
			// slider value of 10.
			Assert.Equal (40u, s.Volume);
		}

		[Fact]
		public void ListEditsKeepTheCurrentFileAndFlagThePanel ()
		{
			Gtk.Application.Init ();
			var ui = (SeqSonUI)seq.GetUI ();
			// GetUI returns the same panel each time until that panel is closed.
			Assert.Same (ui, seq.GetUI ());
			ui.Update (true);
			Assert.False (ui.updateflag);

			seq.AddFile (0, wavB);
			Assert.True (ui.updateflag);
			seq.Index = 0;
			seq.AddFile (0, wavA);
			// Inserting before the current file moves the index from 0 to 1, so wavB stays
			// current.
			Assert.Equal (1, seq.Index);
			Assert.Equal (wavB, seq.CurFile);

			seq.Index = 7; // out of range: ignored
			Assert.Equal (1, seq.Index);

			seq.DelFile (0);
			// Deleting the file before the current one moves the index back to 0.
			Assert.Equal (0, seq.Index);
			seq.Play ();
			seq.DelFile (0);
			Assert.Equal ("", seq.CurFile);
			Assert.Equal (-1, seq.Index);
			// Deleting the only file, even while it plays, leaves no current file and an index of
			// -1.
			Assert.StartsWith ("Aucun", seq.State);

			((Gtk.Button)((Gtk.ToolButton)DriverTests.Trouve<Gtk.Toolbar> (ui, "toolbar4").Children [0]).Child).Click ();
			Assert.NotSame (ui, seq.GetUI ());
		}

		[Fact]
		public void SaveLoadRoundTrip ()
		{
			seq.Name = "Bande son";
			seq.AddFile (0, wavA);
			seq.AddFile (1, wavB);
			seq.Volume = 40;

			XmlDocument doc = conduite.Save ();
			SequenceurSon s2;
			using (var c2 = new Conduite (doc)) {
				s2 = Assert.IsType<SequenceurSon> (Assert.Single (c2.Sequenceurs));
				Assert.Equal (seq.ID, s2.ID);
				Assert.Equal ("Bande son", s2.Name);
				// The reloaded sequencer keeps the ID, name, file order and volume, and its
				// current file is the first one.
				Assert.Equal (new[] { wavA, wavB }, s2.Files);
				Assert.Equal (40u, s2.Volume);
				Assert.Equal (wavA, s2.CurFile);
				Near (1.0, s2.Duration, 0.05);
				s2.Play ();
			}
			Assert.StartsWith ("Arrêt", s2.State); // closing the show stops its sounds
		}
	}
}
