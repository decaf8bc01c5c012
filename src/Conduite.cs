/*
 * Holds the current show: circuits, DMX universes, sequencers, drivers and a master level. A
 * background loop, paced at about 10 ms, processes input events, advances the sequencers by the
 * real elapsed time and writes each circuit's level into Circuit.ValeurCourante. Each constructor
 * makes itself Conduite.Courante before building anything, so objects created while loading can
 * reach the show, and starts the loop last. Lists shared with the loop are locked on themselves
 * while they change or are copied, and the loop works on array copies. Save writes the XML that
 * the second constructor reads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Xml;

namespace DMX2
{
	/// <summary>
	/// La conduite (le spectacle) en cours : circuits, univers, sequenceurs, drivers, et la boucle
	/// qui calcule les niveaux des circuits.
	/// </summary>
	public class Conduite : IDisposable
	{
		static Conduite courante;

		public static Conduite Courante {
			get { return courante; }
		}

		string name = string.Empty;
		List<Circuit> circuits = new List<Circuit> ();
		List<UniversDMX> patches = new List<UniversDMX> ();
		List<Sequenceur> sequenceurs = new List<Sequenceur> ();
		List<DriverDMX> drivers = new List<DriverDMX> ();
		SequenceurMaitre sequenceurMaitre;
		EventManager eventManager;
		MidiEventProvider midi;
		actionEventTargetEx masterEventTarget;

		int master = 100;
		int dernierCircuitId;
		int dernierSeqId;

		Thread loopthread;
		volatile bool running;

		public Conduite ()
		{
			// Set first: driver field initializers read Conduite.Courante.Patches while they are
			// being built.
			courante = this;
			Init ();
			// A new show starts with a single universe.
			UniversDMX u = new UniversDMX ();
			u.Nom = "Univers 1";
			patches.Add (u);
			sequenceurMaitre = new SequenceurMaitre ();
			Start ();
		}

		public Conduite (XmlDocument doc)
		{
			courante = this;
			Init ();
			XmlElement root = doc.DocumentElement;
			name = root.GetAttribute ("name");
			XmlElement e;
			if ((e = root ["Midi"]) != null)
				midi.Load (e);
			// Enfants yields nothing for a missing section, so an absent Circuits element simply
			// loads no circuits.
			foreach (XmlElement el in Enfants (root ["Circuits"])) {
				Circuit c = Circuit.Load (el);
				circuits.Add (c);
				// Tracks the highest loaded id so NouveauCircuit continues after it; for example,
				// loaded ids 3 and 7 make the next new circuit 8.
				dernierCircuitId = Math.Max (dernierCircuitId, c.ID);
			}
			foreach (XmlElement el in Enfants (root ["Patches"]))
				patches.Add (UniversDMX.Load (this, el));
			foreach (XmlElement el in Enfants (root ["Sequenceurs"])) {
				Sequenceur s = Sequenceur.Load (this, el);
				// Sequencers that Sequenceur.Load cannot build (null) are skipped.
				if (s == null)
					continue;
				sequenceurs.Add (s);
				dernierSeqId = Math.Max (dernierSeqId, s.ID);
			}
			sequenceurMaitre = SequenceurMaitre.Load (this, root ["SequenceurMaitre"]);
			if ((e = root ["Master"]) != null) {
				// A missing value attribute means 100; int.Parse throws on a value that is not a
				// number.
				master = int.Parse (XmlHelpers.TryGetAttribute (e, "value", "100"));
				foreach (string evt in EventManager.LoadBindings (e))
					BindMaster (evt);
			}
			// Drivers come after Patches because their Load looks universes up by name in
			// conduite.Patches.
			foreach (XmlElement el in Enfants (root ["Drivers"])) {
				DriverDMX d = DriverDMX.Load (this, el);
				if (d != null)
					DriversAdd (d);
			}
			Start ();
		}

		static IEnumerable<XmlElement> Enfants (XmlElement parent)
		{
			if (parent == null)
				yield break;
			// Only element children are yielded; text and comment nodes between them are skipped.
			foreach (XmlNode n in parent.ChildNodes)
				if (n is XmlElement)
					yield return (XmlElement)n;
		}

		void Init ()
		{
			eventManager = new EventManager ();
			midi = new MidiEventProvider ();
			eventManager.RegisterProvider (midi);
			// Maps a 0-255 event value to a 0-100 master and back, truncating each way: 128 gives
			// 100*128/255 = 50, and a master of 50 reports 50*255/100 = 127.
			masterEventTarget = new actionEventTargetEx (
				(EventData data) => {
					Master = 100 * data.value / 255;
					return true;
				},
				() => Master * 255 / 100,
				false
			);
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		public List<Circuit> Circuits {
			get { return circuits; }
		}

		/// <summary>
		/// Cree un circuit avec un nouvel ID et l'ajoute a la conduite.
		/// </summary>
		public Circuit NouveauCircuit ()
		{
			// Locked because the loop copies this list under the same lock.
			lock (circuits) {
				// Pre-increment makes the first circuit of a new show ID 1.
				Circuit c = new Circuit (++dernierCircuitId, "Circuit " + dernierCircuitId);
				circuits.Add (c);
				return c;
			}
		}

		public Circuit GetCircuitByID (int id)
		{
			foreach (Circuit c in circuits)
				if (c.ID == id)
					return c;
			return null;
		}

		public List<UniversDMX> Patches {
			get { return patches; }
		}

		public ReadOnlyCollection<Sequenceur> Sequenceurs {
			// A read-only view over the live list, not a copy, so it reflects later additions.
			get { return sequenceurs.AsReadOnly (); }
		}

		public void AjoutSequenceur (Sequenceur s)
		{
			lock (sequenceurs) {
				// Overwrites whatever ID and Name the sequencer had with the next free id.
				s.ID = ++dernierSeqId;
				s.Name = "Sequenceur " + s.ID;
				sequenceurs.Add (s);
			}
		}

		public SequenceurMaitre SequenceurMaitre {
			get { return sequenceurMaitre; }
		}

		public EventManager EventManager {
			get { return eventManager; }
		}

		public MidiEventProvider Midi {
			get { return midi; }
		}

		public int Master {
			get { return master; }
			set { master = value; }
		}

		public bool Pause { get; set; }

		public bool BlackOut { get; set; }

		public Circuit CircuitTelecomande { get; set; }

		public int CircuitTelecomandeVal { get; set; }

		public void BindMaster (string eventId)
		{
			eventManager.BindOrUnbind (eventId, masterEventTarget);
		}

		public DriverDMX GetDriverByID (string id)
		{
			lock (drivers) {
				foreach (DriverDMX d in drivers)
					if (d.ID == id)
						return d;
			}
			return null;
		}

		public void DriversAdd (DriverDMX d)
		{
			lock (drivers)
				drivers.Add (d);
			// Drivers that also produce events are registered under the same lock the loop holds
			// during ProcessEvents.
			if (d is IEventProvider)
				lock (eventManager)
					eventManager.RegisterProvider ((IEventProvider)d);
		}

		public void DriversRemove (DriverDMX d)
		{
			lock (drivers)
				drivers.Remove (d);
			if (d is IEventProvider)
				lock (eventManager)
					eventManager.UnregisterProvider ((IEventProvider)d);
		}

		#region boucle
		void Start ()
		{
			running = true;
			loopthread = new Thread (Boucle);
			// A background thread does not keep the process alive once the other threads end.
			loopthread.IsBackground = true;
			loopthread.Start ();
		}

		void Boucle ()
		{
			DateTime dernier = DateTime.Now;
			while (running) {
				Thread.Sleep (10);
				DateTime maintenant = DateTime.Now;
				// The elapsed time is measured on the clock, so sequencers advance by the real
				// interval even when an iteration runs later than 10 ms.
				TimeSpan ecoule = maintenant - dernier;
				dernier = maintenant;
				try {
					// Events run first so that bindings such as the master take effect in the same
					// pass that computes the levels.
					lock (eventManager)
						eventManager.ProcessEvents ();
					Sequenceur[] seqs;
					lock (sequenceurs)
						seqs = sequenceurs.ToArray ();
					// Pause only freezes the sequencers; levels are still recomputed, so BlackOut,
					// master and the remote circuit still apply.
					if (!Pause) {
						foreach (Sequenceur s in seqs)
							s.Tick (ecoule);
						sequenceurMaitre.Tick (ecoule);
					}
					Circuit[] cs;
					lock (circuits)
						cs = circuits.ToArray ();
					foreach (Circuit c in cs)
						c.ValeurCourante = CalculValeur (c, seqs);
					if (MainWindow.Win != null)
						MainWindow.Win.ScheduleUpdate ();
				} catch (Exception ex) {
					Console.WriteLine ("Conduite.Boucle : {0}", ex);
				}
			}
		}

		/// <summary>
		/// La plus haute valeur des sequenceurs (et de la telecommande), fois Master/100, 0 en BlackOut.
		/// </summary>
		int CalculValeur (Circuit c, Sequenceur[] seqs)
		{
			// Takes the highest contribution rather than a sum, then scales it: sequencers 200 and
			// 120, remote 150, master 50 gives 200*50/100 = 100.
			if (BlackOut)
				return 0;
			int val = 0;
			foreach (Sequenceur s in seqs)
				val = Math.Max (val, s.ValeurCircuit (c));
			if (c == CircuitTelecomande)
				val = Math.Max (val, CircuitTelecomandeVal);
			return val * master / 100;
		}
		#endregion

		public XmlDocument Save ()
		{
			XmlDocument doc = new XmlDocument ();
			XmlElement root = doc.CreateElement ("Conduite");
			doc.AppendChild (root);
			root.SetAttribute ("name", name);

			XmlElement el = doc.CreateElement ("Master");
			root.AppendChild (el);
			el.SetAttribute ("value", master.ToString ());
			eventManager.SaveBindings (el, masterEventTarget);

			root.AppendChild (el = doc.CreateElement ("Circuits"));
			foreach (Circuit c in circuits)
				c.Save (el);
			root.AppendChild (el = doc.CreateElement ("Patches"));
			foreach (UniversDMX u in patches)
				u.Save (el);
			root.AppendChild (el = doc.CreateElement ("Sequenceurs"));
			foreach (Sequenceur s in sequenceurs)
				s.Save (el);
			// The master sequencer appends its own element under root.
			sequenceurMaitre.Save (root);
			root.AppendChild (el = doc.CreateElement ("Drivers"));
			lock (drivers)
				foreach (DriverDMX d in drivers)
					d.Save (el);
			midi.Save (root);
			return doc;
		}

		public void Dispose ()
		{
			running = false;
			// Join is skipped when Dispose runs on the loop thread itself, which would otherwise
			// wait for itself forever.
			if (loopthread != null && loopthread != Thread.CurrentThread)
				loopthread.Join ();
			foreach (Sequenceur s in sequenceurs)
				if (s is SequenceurSon)
					((SequenceurSon)s).Stop ();
			lock (drivers) {
				foreach (DriverDMX d in drivers)
					d.Dispose ();
				drivers.Clear ();
			}
			if (midi != null)
				midi.Dispose ();
			// Cleared only if this is still the current show, so disposing an older show does not
			// clear a newer one.
			if (courante == this)
				courante = null;
		}
	}
}
