/*
 * Exercises the macro sequencer, whose lines fade named circuits to a value over a time and may
 * start on their own at a Top time. Each test builds three circuits in its own show. Seq makes a
 * sequencer that owns only the first two, so any line naming circuit 3 leaves it alone. Most tests
 * call Tick by hand; one adds the sequencer to the show and lets the show loop fade it. Others
 * cover direct text commands, the master cue list and saving.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using DMX2;
using Xunit;

public class SequenceurMacroTests : IDisposable
{
	/// <summary>
	/// A new show and three circuits are made for each test, and Dispose closes the show after it.
	/// </summary>
	Conduite conduite = new Conduite ();
	Circuit c1, c2, c3;

	public SequenceurMacroTests ()
	{
		c1 = conduite.NouveauCircuit ();
		c2 = conduite.NouveauCircuit ();
		c3 = conduite.NouveauCircuit ();
	}

	public void Dispose ()
	{
		conduite.Dispose ();
	}

	// Sequencer owning circuits 1 and 2 (not 3); each line is (circuits, valeur, temps ms, top ms or -1).
	SequenceurMacro Seq (params object[][] lignes)
	{
		SequenceurMacro s = new SequenceurMacro ();
		s.ChangeCircuits (new List<Circuit> { c1, c2 });
		for (int i = 0; i < lignes.Length; i++) {
			// Each line is added at index i, then filled from its object array; a negative top
			// becomes TimeSpan.MinValue, meaning no Top.
			s.AjoutLigne (i);
			SequenceurMacro.Ligne l = s.Lignes [i];
			l.Circuits = (string)lignes [i] [0];
			l.Valeur = (int)lignes [i] [1];
			l.Temps = TimeSpan.FromMilliseconds ((int)lignes [i] [2]);
			int top = (int)lignes [i] [3];
			l.Top = top < 0 ? TimeSpan.MinValue : TimeSpan.FromMilliseconds (top);
		}
		return s;
	}

	static void Tick (SequenceurMacro s, int ms)
	{
		// Advances the sequencer by the given milliseconds without waiting in real time.
		s.Tick (TimeSpan.FromMilliseconds (ms));
	}

	[Fact]
	public void GoFadesLineCircuitsThroughShowLoop ()
	{
		SequenceurMacro s = Seq (new object[] { "1 2 3", 200, 400, -1 });
		s.Master = 50;
		conduite.AjoutSequenceur (s);
		// The line fades 200 at master 50, so circuits 1 and 2 should reach 100 over 400 ms, with
		// some level strictly between 0 and 100 seen on the way.
		s.LigneSuivante ();

		bool milieu = false;
		Stopwatch sw = Stopwatch.StartNew ();
		while (c1.ValeurCourante != 100 && sw.ElapsedMilliseconds < 3000) {
			milieu |= c1.ValeurCourante > 0 && c1.ValeurCourante < 100;
			Thread.Sleep (5);
		}
		// A short pause lets a last show-loop pass run before the final levels are read.
		Thread.Sleep (50);
		Assert.True (milieu);
		Assert.Equal (100, c1.ValeurCourante);
		Assert.Equal (100, c2.ValeurCourante);
		// Circuit 3 is named in the line but does not belong to the sequencer.
		Assert.Equal (0, c3.ValeurCourante);
		Assert.False (s.EstActif (c1));
	}

	[Fact]
	public void FadeRunsFromPresentLevelOverTemps ()
	{
		SequenceurMacro s = Seq (new object[] { "1", 200, 0, -1 }, new object[] { "1 2", 100, 1000, -1 });
		// A line with Temps 0 sets circuit 1 to 200 on the next tick, after which the circuit is
		// no longer fading.
		s.LigneSuivante ();
		Tick (s, 10);
		Assert.Equal (200, s.ValeurBruteCircuit (c1));
		Assert.False (s.EstActif (c1));

		s.LigneSuivante ();
		Tick (s, 500);
		// Half of the 1000 ms fade from 200 to 100 gives 150, and from 0 to 50 for circuit 2.
		Assert.Equal (150, s.ValeurBruteCircuit (c1));
		Assert.Equal (50, s.ValeurBruteCircuit (c2));
		Assert.True (s.EstActif (c1));

		s.Paused = true;
		// While paused, even 5000 ms of ticks leave the fade at 150.
		Tick (s, 5000);
		Assert.Equal (150, s.ValeurBruteCircuit (c1));
		s.Paused = false;

		s.Master = 33;
		Tick (s, 500);
		Assert.Equal (100, s.ValeurBruteCircuit (c1));
		// The remaining 500 ms ends the fade at raw 100; master 33 scales the output to 33, and a
		// circuit the sequencer does not own gives 0.
		Assert.Equal (33, s.ValeurCircuit (c1));
		Assert.Equal (0, s.ValeurCircuit (c3));
		Assert.False (s.EstActif (c1));
	}

	[Fact]
	public void QueuedLineStartsAtItsTop ()
	{
		SequenceurMacro s = Seq (new object[] { "1", 10, 0, -1 }, new object[] { "1", 20, 0, 1000 },
			new object[] { "1", 30, 0, 0 }, new object[] { "1", 40, 0, -1 }, new object[] { "2", 50, 0, 100 });
		Tick (s, 5000);
		Assert.Equal (-1, s.IndexLigneEnCours);

		s.LigneSuivante ();
		Assert.Equal (1, s.IndexLigneaSuivre);
		Tick (s, 900);
		Assert.Equal (0, s.IndexLigneEnCours);
		Assert.Equal (TimeSpan.FromMilliseconds (900), s.TimeStamp);
		// Line 2 starts at its Top and line 3 (Top 0) follows in the same tick; line 4 has no Top.
		Tick (s, 200);
		Assert.Equal (2, s.IndexLigneEnCours);
		Assert.Equal (30, s.ValeurBruteCircuit (c1));
		Assert.Equal (TimeSpan.Zero, s.TimeStamp);
		Tick (s, 10000);
		Assert.Equal (2, s.IndexLigneEnCours);

		// A chosen line plays instead of the next one, and queues the one after it.
		s.IndexLigneaSuivre = 0;
		s.LigneSuivante ();
		Assert.Equal (0, s.IndexLigneEnCours);
		Assert.Equal (1, s.IndexLigneaSuivre);
		// With nothing queued, go plays the line after the current one; none after the last.
		s.IndexLigneaSuivre = -1;
		s.LigneSuivante ();
		Assert.Equal (1, s.IndexLigneEnCours);
		s.RetireLigne (2);
		Assert.Equal (-1, s.IndexLigneaSuivre);
		s.LigneSuivante ();
		s.LigneSuivante ();
		s.LigneSuivante ();
		Assert.Equal (3, s.IndexLigneEnCours);
		Assert.Equal (-1, s.IndexLigneaSuivre);
	}

	[Fact]
	public void CommandDirecteParsesIdsValueAndTenths ()
	{
		SequenceurMacro s = Seq ();
		// The time after t is in tenths of a second, so 10 means 1000 ms, and half of it takes
		// both circuits from 0 to 64.
		s.CommandDirecte ("1 2 @ 128 t 10");
		Tick (s, 500);
		Assert.Equal (64, s.ValeurBruteCircuit (c1));
		Assert.Equal (64, s.ValeurBruteCircuit (c2));
		Tick (s, 500);

		// Without t the value applies at once; 9 and 3 are not owned by this sequencer and abc is
		// not a number, so only circuit 2 changes.
		s.CommandDirecte ("9 abc 3 2 @ 10");
		Assert.Equal (128, s.ValeurBruteCircuit (c1));
		Assert.Equal (10, s.ValeurBruteCircuit (c2));

		foreach (string bad in new[] { "1 @ abc", "1 @ 99999999999", "1 @ 5 t x", "1 200", "" })
			s.CommandDirecte (bad);
		Tick (s, 10);
		Assert.Equal (128, s.ValeurBruteCircuit (c1));
		// Direct commands never make a line current.
		Assert.Equal (-1, s.IndexLigneEnCours);
	}

	[Fact]
	public void MasterCueListCommandPlaysLine ()
	{
		SequenceurMacro s = Seq (new object[] { "1", 10, 0, -1 }, new object[] { "2", 77, 0, -1 });
		// The show is paused, so the show loop does not tick the sequencer during the test.
		conduite.Pause = true;
		conduite.AjoutSequenceur (s);
		SequenceurMaitre m = conduite.SequenceurMaitre;
		m.AjoutLigne (0);
		m.AjoutLigne (1);
		m.AjoutLigne (2);
		// The commands of the three master lines for this sequencer are line number 2, then x,
		// then 9.
		m.SetCommands (s, new[] { "2", "x", "9" });

		m.EffetSuivant ();
		// Command 2 plays the second line, index 1, and its Temps 0 sets circuit 2 to 77 with no
		// tick.
		Assert.Equal (1, s.IndexLigneEnCours);
		Assert.Equal (77, s.ValeurBruteCircuit (c2));
		m.EffetSuivant ();
		m.EffetSuivant ();
		// Neither x nor the line number 9, past the two lines, changes the current line.
		Assert.Equal (1, s.IndexLigneEnCours);
	}

	[Fact]
	public void SaveLoadKeepsLinesCircuitsMasterAndBindings ()
	{
		SequenceurMacro s = Seq (new object[] { "1 2", 200, 1500, -1 }, new object[] { "2", 7, 0, 2500 });
		s.Lignes [0].Nom = "entree";
		s.Master = 40;
		conduite.AjoutSequenceur (s);
		s.BindEffetSuivantEvent ("go");
		s.BindMasterEvent ("fader");
		System.Xml.XmlDocument doc = conduite.Save ();
		// The show is disposed before it is rebuilt from its saved XML.
		conduite.Dispose ();

		conduite = new Conduite (doc);
		SequenceurMacro l = conduite.Sequenceurs.OfType<SequenceurMacro> ().Single ();
		Assert.Equal (s.Name, l.Name);
		Assert.Equal (40, l.Master);
		Assert.Equal (new[] { 1, 2 }, l.Circuits.Select (c => c.ID));
		Assert.Equal (2, l.Lignes.Count);
		Assert.Equal ("entree", l.Lignes [0].Nom);
		Assert.Equal (TimeSpan.MinValue, l.Lignes [0].Top);
		Assert.Equal ("1 2", l.Lignes [0].Circuits);
		Assert.Equal (200, l.Lignes [0].Valeur);
		Assert.Equal (TimeSpan.FromMilliseconds (1500), l.Lignes [0].Temps);
		Assert.Equal (TimeSpan.FromMilliseconds (2500), l.Lignes [1].Top);

		conduite.EventManager.EventCallBack (new EventData { id = "go", value = 255 });
		Assert.Equal (0, l.IndexLigneEnCours);
		conduite.EventManager.EventCallBack (new EventData { id = "fader", value = 255, prev_value = 100 });
		// The fader at 255 is expected to set the master to 100.
		Assert.Equal (100, l.Master);
	}
}
