/*
 * A linear cue sequencer. It keeps a set of circuits and an ordered list of cues, and each cue is
 * a snapshot of circuit levels with a hold time and a fade time. Tick advances a timestamp, fades
 * live levels from the values captured at the last cue change toward the current cue, and moves to
 * the next cue when the hold time runs out. Controller inputs (master, next, previous, per-circuit
 * faders) are bound through the current conduite's event manager; circuit inputs use a pick-up
 * scheme and get feedback when the sequencer changes a level. Editing cues rewrites the master
 * sequencer's command strings so cue numbers stay aligned.
 */
using System;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Text.RegularExpressions;

namespace DMX2
{
	public class SequenceurLineaire : Sequenceur
	{
		/// <summary>
		/// Time elapsed since the last cue change. ChangeEffetCourrant resets it, and Tick compares
		/// it against both the fade time and the cue's hold time.
		/// </summary>
		TimeSpan timeStamp = TimeSpan.Zero;
		
		List<Effet> effets = new List<Effet>();
		List<Circuit> circuitsSeq = new List<Circuit>();
		
		/// <summary>
		/// Cue being faded toward. The live levels fade from the valeursinitiales snapshot to this
		/// cue.
		/// </summary>
		Effet effetcourrant;
		Dictionary<Circuit, int> valeurscourantes = new Dictionary<Circuit, int>();
		Dictionary<Circuit, int> valeursinitiales = new Dictionary<Circuit, int>();
		/// <summary>
		/// Circuits set by hand since the last cue change; fades and FinDeTransition leave these
		/// alone.
		/// </summary>
		Dictionary<Circuit, bool> valeurschangees = new Dictionary<Circuit, bool>();
		
		TimeSpan tempsTransition = TimeSpan.Zero;
		bool enTransition;
		bool paused;
		
		SeqLinUI ui;
		
		public SequenceurLineaire ()
		{
			// Placeholder cue with zero duration, so it never auto-advances. Its indexer yields 0
			// for every circuit.
			effetcourrant = new Effet (string.Empty, valeurscourantes, TimeSpan.Zero, TimeSpan.Zero);
			
			masterEventTarget = new actionEventTargetEx (
				(EventData data) => {
					// Maps a 0–255 controller value to a percentage, e.g. 128 gives 100*128/255 =
					// 50 with integer division. The reverse below gives 50*255/100 = 127 for
					// feedback.
					Master = 100 * data.value / 255;
					return true;
				},
				() => Master * 255 / 100,
				false
			);
			
			goNextEventTarget = new actionEventTarget (
				(EventData data) => {
					// Only a full 255 steps, so lower values such as a button release do nothing.
					// The index setter ignores out-of-range values, so stepping past either end is
					// a no-op.
					if (data.value == 255)
						IndexEffetCourrant++;
					return true;
				}
			);
			
			goBackEventTarget = new actionEventTarget (
				(EventData data) => {
					if (data.value == 255)
						IndexEffetCourrant--;
					return true;
				}
			);
		}
		
		int master = 100;
		public int Master
		{
			get { return master; }
			set { master = value; }
		}
		
		public TimeSpan TimeStamp
		{
			get { return timeStamp; }
		}

		public ReadOnlyCollection<Circuit> Circuits
		{
			get { return circuitsSeq.AsReadOnly(); }
		}
		
		public ReadOnlyCollection<Effet> Effets
		{
			get { return effets.AsReadOnly(); }
		}

		public TimeSpan TempsTransition
		{
			get { return tempsTransition; }
		}
		
		/// <summary>
		/// Drops circuits missing from the new list, starts new ones at zero, then keeps the
		/// caller's list object itself as the circuit list.
		/// </summary>
		public void ChangeCircuits(List<Circuit> list)
		{
			// Iterates over a copy because RetireCircuit removes from circuitsSeq during the loop.
			foreach (Circuit c in circuitsSeq.ToArray()) {

				if (!list.Contains (c)) {
					lock (this)
						RetireCircuit(c);
				}
			}
			foreach (Circuit c in list) {
				if (!circuitsSeq.Contains (c)) {
					lock (this)
						AjouteCircuit(c);
				}
			}
			
			circuitsSeq = list;
		}
		
		/// <summary>
		/// New circuits start at 0 for both the live level and the fade start. Cues that lack the
		/// circuit read it as 0 through the Effet indexer.
		/// </summary>
		void AjouteCircuit(Circuit c)
		{
			valeurscourantes[c] = 0;
			valeursinitiales[c] = 0;
		}
		
		void RetireCircuit(Circuit c)
		{
			// Removing a circuit also drops it from every cue and unbinds its controller target.
			foreach (Effet e in effets) {
				e.RetireCircuit(c);
			}

			circuitsSeq.Remove(c);
			valeurscourantes.Remove(c);
			valeursinitiales.Remove(c);
			if (targets.ContainsKey(c))
				Conduite.Courante.EventManager.Unbind(targets[c]);
			targets.Remove(c);
		}
		
		/// <summary>
		/// Output level scaled by the master percentage, e.g. raw 200 at master 50 gives 100.
		/// Circuits outside this sequencer give 0.
		/// </summary>
		public override int ValeurCircuit (Circuit c)
		{
			lock (this) {
				if (!valeurscourantes.ContainsKey(c))
					return 0;
				
			    if (master != 100)
				    return (valeurscourantes[c] * master) / 100;
			    return valeurscourantes[c];
		    }
		}

		/// <summary>
		/// Unscaled level used by the pick-up logic. A circuit not in the dictionary throws
		/// KeyNotFoundException.
		/// </summary>
		public int ValeurBruteCircuit (Circuit c)
		{
		    return valeurscourantes[c];
		}
		
		/// <summary>
		/// Marks the circuit as hand-set so running fades skip it until the next cue change, then
		/// echoes the value to its bound controller. When the controller itself is the source, its
		/// nofeedback flag suppresses the echo.
		/// </summary>
		public void ChangeValeur(Circuit c, int value)
		{
			valeurschangees[c] = true;
			valeurscourantes[c] = value;
			
			lock (this) {
				if (targets.ContainsKey(c))
					targets[c].FeedBack((byte)value);
			}
		}
		
		/// <summary>
		/// Stays true from a ChangeValeur until a cue change, save, insert or replace clears the
		/// set.
		/// </summary>
		public bool EstChange(Circuit c)
		{
			return valeurschangees.ContainsKey(c);
		}
		
		public bool EnTransition(Circuit c)
		{
			if (!enTransition)
				return false;
			
			return (valeurscourantes[c] != effetcourrant[c]);
		}
		
		/// <summary>
		/// Whether the bound controller has picked up the circuit's level, so moving it now drives
		/// the circuit.
		/// </summary>
		public bool EstCapture(Circuit c)
		{
			if (!targets.ContainsKey(c))
				return false;
			
			return targets[c].Attache;
		}
		
		public bool Paused
		{
			get { return paused; }
			set { paused = value; }
		}
		
		public override void Tick(TimeSpan time)
		{
			// Pausing also freezes the timestamp, so the fade and hold resume where they stopped.
			if (paused)
				return;
			
			timeStamp += time;			

			// TryEnter lets the timing thread skip a frame instead of waiting behind an edit. The
			// timestamp has already advanced, so the next tick catches up.
			if (Monitor.TryEnter(this)) {
				try
				{
					if (enTransition)
					{
						if (timeStamp < tempsTransition)
						{
							// Fraction of the fade elapsed. For example, 500 ms into a 2 s fade
							// from 0 to 200 gives 0.25*(200-0)+0 = 50. With a zero fade time the
							// comparison above fails, so this division is never reached.
							double transition = timeStamp.TotalMilliseconds / tempsTransition.TotalMilliseconds;
							foreach (Circuit c in circuitsSeq)
							{
								if ((valeurscourantes[c] != effetcourrant[c])
									&& !valeurschangees.ContainsKey(c))
								{
									// The cast truncates toward zero. The exact target is only
									// reached in FinDeTransition.
									valeurscourantes[c] = (int)((transition * (effetcourrant[c]-valeursinitiales[c])) + valeursinitiales[c]);
									if (targets.ContainsKey(c))
										targets[c].FeedBack((byte)valeurscourantes[c]);
								}
							}
						}
						else
						{
							FinDeTransition();
						}
					}
				
					// A zero hold time means stay on this cue. The timestamp counts from the cue
					// change, so the hold includes the fade. On the last cue nothing follows.
					if (effetcourrant.Duree != TimeSpan.Zero)
					{
						if (timeStamp >= effetcourrant.Duree)
						{
							int index = effets.IndexOf(effetcourrant) + 1;
							if (index < effets.Count)
								ChangeEffetCourrant(index);
						}
					}
				} finally {
					Monitor.Exit(this);
				}
			}
		}
		
		/// <summary>
		/// Ends the fade by snapping every circuit that was not set by hand to the cue's exact
		/// level.
		/// </summary>
		public void FinDeTransition()
		{
			lock (this) {
				enTransition = false;
				foreach (Circuit c in circuitsSeq)
				{
					if (!valeurschangees.ContainsKey(c))
					{
						valeurscourantes[c] = effetcourrant[c];
						if (targets.ContainsKey(c))
							targets[c].FeedBack((byte)valeurscourantes[c]);
					}
				}
			}
		}
		
		public Effet EffetCourrant
		{
			get { return effetcourrant; }
		}
		
		public int IndexEffetCourrant
		{
			// Returns -1 while the current cue is not in the list, e.g. the placeholder from the
			// constructor.
			get { return effets.IndexOf(effetcourrant); }
			set {
				if ((value >= 0) && (value < effets.Count))
				{
					ChangeEffetCourrant(value);
				}
			}
		}
		
		/// <summary>
		/// Clears the hand-set marks, snapshots the live levels as the fade start, takes the cue's
		/// fade time and zeroes the timestamp. The next Tick starts interpolating. Command may
		/// override tempsTransition after this call.
		/// </summary>
		void ChangeEffetCourrant(int index)
		{
			lock (this) {		
				effetcourrant = effets[index];
				valeurschangees.Clear();
				valeursinitiales = new Dictionary<Circuit, int>(valeurscourantes);
				tempsTransition = effetcourrant.Transition;
				
				enTransition = true;
				timeStamp = TimeSpan.Zero;
			
				if (ui != null)
					ui.EffetChange();
			}
		}
		
		/// <summary>
		/// Appends a snapshot of the live levels and makes it the current cue without starting a
		/// fade. Returns its index.
		/// </summary>
		public int SauveEffet(string nom, TimeSpan duree, TimeSpan transition)
		{
			lock (this) {
				effets.Add(effetcourrant = new Effet(nom, valeurscourantes, duree, transition));
				valeurschangees.Clear();
				return effets.Count-1;
			}
		}
		
		public int InsereEffetApres(int index, string nom, TimeSpan duree, TimeSpan transition)
		{
			lock (this) {
				int insert_index = index + 1;
				// Inserting past the end is a plain append. No later cues exist, so no commands
				// need renumbering.
				if (insert_index >= effets.Count) 
					return SauveEffet(nom, duree, transition);
				
				effets.Insert (
					insert_index,
					effetcourrant = new Effet (nom, valeurscourantes, duree, transition)
				);
				valeurschangees.Clear();
				
				// Commands that pointed at cues after index now refer to one higher.
				CommandAdd(index);
				
				return insert_index;
			}
		}
		
		/// <summary>
		/// Keeps the cue's name, hold and fade, and replaces only its levels with the live ones.
		/// </summary>
		public void RemplaceEffet(int index)
		{
			lock (this) {
				Effet e = effets[index];
				effets[index] = new Effet(e.Nom, valeurscourantes, e.Duree, e.Transition);
				effetcourrant = effets[index];
				valeurschangees.Clear();
			}
		}

		public void SupprimeEffet(int index)
		{
			lock (this) {
				effets.RemoveAt(index);
				
				// Commands for the removed cue are emptied and later cue numbers shift down by
				// one.
				CommandRemove(index);
			}
		}
		
		public int MonteEffet(int index)
		{
			lock (this) {
				// The first cue or an out-of-range index is returned unchanged. Otherwise returns
				// the cue's new position.
				if ((index >= effets.Count) || (index < 1))
					return index;
				
				Effet e = effets[index];
				effets.RemoveAt(index);
				effets.Insert(index-1, e);
				
				CommandSwap(index-1);
				
				return index-1;
			}
		}
		
		public int BaisseEffet(int index)
		{
			lock (this) {
				// The last cue or an out-of-range index is returned unchanged.
				if ((index > effets.Count-2) || (index < 0))
					return index;
				
				Effet e = effets[index];
				effets.RemoveAt(index);
				effets.Insert(index+1, e);
				
				CommandSwap(index);
				
				return index+1;
			}
		}
		
		/// <summary>
		/// One target per circuit that has at least one controller binding.
		/// </summary>
		Dictionary<Circuit, circuitEventTarget> targets = new Dictionary<Circuit, circuitEventTarget>();

		/// <summary>
		/// Event target for one circuit. Several bound control ids feed it, and the highest
		/// received value drives the circuit.
		/// </summary>
		class circuitEventTarget : IEventTarget
		{
			Circuit circuit;
			SequenceurLineaire seq;
			int max;
			bool nofeedback;
			bool attache;

			Dictionary<string, int> valeursrecues = new Dictionary<string, int>();
			List<IFeedbackInfo> feedbacks = new List<IFeedbackInfo>();

			public circuitEventTarget (SequenceurLineaire _seq, Circuit _c)
			{
				seq = _seq;
				circuit = _c;
			}

			#region IEventTarget implementation
			bool IEventTarget.FireEvent (EventData data)
			{
				valeursrecues[data.id] = data.value;
				// The maximum over all bound ids is used, not just the control that fired.
				max = valeursrecues.Values.Max();
				
				// fait un catch-up si le circuit proche de la valeur sauvegardee
				int course = seq.ValeurBruteCircuit(circuit);
				// Pick-up rule: a move that stays entirely below the current level, or entirely
				// above it, beyond a margin of 1 is ignored and leaves the target detached. For
				// example, at level 100 a move from 40 to 60 is ignored, while a move from 95 to
				// 102 crosses and captures.
				if ((data.prev_value < (course-1)) && (data.value < (course-1)))
				{
					attache = false;
					return true;
				}

				if ((data.prev_value > (course+1)) && (data.value > (course+1)))
				{
					attache = false;
					return true;
				}
				
				// The flag makes FeedBack return early, so this change neither echoes back nor
				// detaches the target that caused it.
				nofeedback = true;				
				seq.ChangeValeur(circuit, max);
				nofeedback = false;
				
				attache = true;
				
				return true;
			}
			
			void IEventTarget.Bind (string id)
			{
				// A newly bound control counts as 0 in the maximum until it sends a value.
				valeursrecues[id] = 0;
			}
			
			void IEventTarget.Unbind (string id)
			{
				valeursrecues.Remove(id);
			}
			
			bool IEventTarget.CanFeedback {
				get {
					return true;
				}
			}
			
			void IEventTarget.AddFeedback (IFeedbackInfo info)
			{
				feedbacks.Add(info);
			}
			#endregion
			
			public bool Attache
			{
				get { return attache; }
				set {
					// Detaching forgets received values, so stale positions from other controls no
					// longer raise the maximum.
					if (!value)
						valeursrecues.Clear();
					attache = value;
				}
			}
			
			/// <summary>
			/// Renvoit la valeur aux feedbacks enregistres
			/// </summary>
			public void FeedBack (byte data)
			{
				// Any level change that this target did not cause detaches it, so the controller
				// must pick up again. The new value is then sent to every registered feedback.
				if (nofeedback)
					return;

				Attache = false;
				
				foreach (IFeedbackInfo inf in feedbacks)
				{
					inf.FeedBack(data);
				}
			}
		}
		
		public void BindCircuitEvent (Circuit c, string eventId)
		{
			// An empty id removes every binding for this circuit and drops its target. Otherwise
			// the target is created on first use, and further ids add more bindings to it.
			if (eventId.Length == 0) {
				// unbind
				if (!targets.ContainsKey (c))
					return;

				Conduite.Courante.EventManager.Unbind (targets[c]);
				targets.Remove(c);
				
				return;
			}
			
			if (!targets.ContainsKey (c))
				targets[c] = new circuitEventTarget(this, c);
			
			Conduite.Courante.EventManager.Bind (eventId, targets[c]);
		}
		
		actionEventTargetEx masterEventTarget;
		public void BindMasterEvent (string eventId)
		{
			// An empty id unbinds the master input; the next and previous binders follow the same
			// pattern.
			if (eventId.Length == 0) {
				// unbind
				Conduite.Courante.EventManager.Unbind (masterEventTarget);
				return;
			}
			
			Conduite.Courante.EventManager.Bind (eventId, masterEventTarget);
		}
		
		actionEventTarget goNextEventTarget;
		public void BindEffetSuivantEvent (string eventId)
		{
			if (eventId.Length == 0) {
				// unbind
				Conduite.Courante.EventManager.Unbind (goNextEventTarget);
				return;
			}
			
			Conduite.Courante.EventManager.Bind (eventId, goNextEventTarget);
		}
		
		actionEventTarget goBackEventTarget;
		public void BindEffetPrecedentEvent (string eventId)
		{
			if (eventId.Length == 0) {
				// unbind
				Conduite.Courante.EventManager.Unbind (goBackEventTarget);
				return;
			}
			
			Conduite.Courante.EventManager.Bind (eventId, goBackEventTarget);
		}
		
		public override void Save (XmlElement parent)
		{
			XmlElement seq = parent.OwnerDocument.CreateElement ("SequenceurLineaire");
			parent.AppendChild(seq);
			seq.SetAttribute ("id", ID.ToString());
			seq.SetAttribute ("name", Name);
			
			XmlElement el;
			
			// Master is always written; the next and previous elements are appended only when
			// SaveBindings reports that something was saved.
			seq.AppendChild(el = parent.OwnerDocument.CreateElement ("Master"));
			el.SetAttribute ("value", master.ToString());
			Conduite.Courante.EventManager.SaveBindings (el, masterEventTarget);
			
			el = parent.OwnerDocument.CreateElement ("EffetSuivant");
			if (Conduite.Courante.EventManager.SaveBindings (el, goNextEventTarget))
				seq.AppendChild(el);
			
			el = parent.OwnerDocument.CreateElement ("EffetPrecedent");
			if (Conduite.Courante.EventManager.SaveBindings (el, goBackEventTarget))
				seq.AppendChild(el);
			
			foreach (Circuit c in circuitsSeq)
			{
				seq.AppendChild(el = parent.OwnerDocument.CreateElement ("CircuitSeq"));
				el.SetAttribute ("id", c.ID.ToString());
				
				if (targets.ContainsKey (c)) {
					Conduite.Courante.EventManager.SaveBindings(el, targets[c]);
				}
			}
			
			foreach (Effet e in effets)
			{
				e.Save(seq);
			}
		}
		
		public override SequenceurUI GetUI ()
		{
			if (ui == null) {
				ui = new SeqLinUI(this);
				ui.Destroyed += UiDestroyed;
			}
			return ui;
		}
		
		void UiDestroyed (object sender, EventArgs e)
		{
			ui = null;
		}

	#region loader
	
		public static SequenceurLineaire Load(Conduite conduite, XmlElement el)
		{
			SequenceurLineaire s = new SequenceurLineaire();
			s.LoadSeq (conduite, el);
			
			return s;
		}
		
		/// <summary>
		/// Bindings go through Conduite.Courante, not the conduite argument.
		/// </summary>
		void LoadSeq(Conduite conduite, XmlElement el)
		{
			ID = int.Parse(el.GetAttribute("id"));
			Name = el.GetAttribute("name");
			
			XmlElement e;
			if ((e = el["Master"]) != null) {
				// Prefers a Master child element and falls back to a master attribute on the
				// sequencer element, with 100 as the default.
				master = int.Parse(XmlHelpers.TryGetAttribute(e, "value", "100"));
				
				foreach (string evt in EventManager.LoadBindings (e))
				{
					BindMasterEvent(evt);
				}
			}
			else
				master = int.Parse(XmlHelpers.TryGetAttribute(el, "master", "100"));
			if ((e = el["EffetSuivant"]) != null)
			{
				foreach (string evt in EventManager.LoadBindings (e))
				{
					BindEffetSuivantEvent(evt);
				}
			}
			if ((e = el["EffetPrecedent"]) != null)
			{
				foreach (string evt in EventManager.LoadBindings (e))
				{
					BindEffetPrecedentEvent(evt);
				}
			}
			
			// GetElementsByTagName matches descendants at any depth.
			foreach (XmlElement circuit in el.GetElementsByTagName("CircuitSeq"))
			{
				Circuit c = conduite.GetCircuitByID(int.Parse(circuit.GetAttribute("id")));
				circuitsSeq.Add(c);
				AjouteCircuit(c);
				
				foreach (string evt in EventManager.LoadBindings (circuit))
				{
					BindCircuitEvent(c, evt);
				}
			}
			foreach (object effet in el.GetElementsByTagName("Effet"))
			{
				effets.Add(Effet.Load(conduite, effet as XmlElement));
			}			
		}
	
	#endregion
			
		/// <summary>
		/// A cue number, optionally followed by t and a fade in tenths of a second. For example,
		/// "3t20" selects cue index 2 with a 2000 ms fade. The pattern is not anchored, so the
		/// first digit run anywhere in the string matches.
		/// </summary>
		static Regex regexCommandExec = new Regex (@"(?<effet>\d+)(t(?<transition>\d+))?", RegexOptions.Compiled);
		/// <summary>
		/// Captures everything after the cue number so renumbering can keep it unchanged.
		/// </summary>
		static Regex regexCommandProcess = new Regex (@"(?<effet>\d+)(?<params>(t\d+)?)?", RegexOptions.Compiled);
		
		/// <summary>
		/// Execute la commande sur le sequenceur
		/// Format: <No. d'Effet>[t<Temps de Transition (par 100ms)>]
		/// </summary>
		public override void Command (string command)
		{
			lock (this) {
				Match m = regexCommandExec.Match (command);
				if (m.Success) {
					if (m.Groups["effet"].Success) {
						// Command cue numbers are 1-based. An out-of-range number changes no cue,
						// but a t value still sets the fade time.
						int effet = int.Parse (m.Groups["effet"].Value) - 1;
						
						if (effet >= 0 && effet < effets.Count)
							ChangeEffetCourrant (effet);
					}
					
					if (m.Groups["transition"].Success) {
						int trans = int.Parse (m.Groups["transition"].Value);
						
						// Applied after the cue change, so it replaces the cue's own fade time.
						tempsTransition = TimeSpan.FromMilliseconds (trans * 100);
					}
				}
			}
		}
		
		/// <summary>
		/// Recalculate les commandes du sequenceur, apres un "InsereEffet"
		/// </summary>
		void CommandAdd (int index)
		{
			// Example: inserting after index 1 puts the new cue at number 3, so "3t5" becomes
			// "4t5" and "2" is unchanged.
			lock (Conduite.Courante.SequenceurMaitre) {
				string[] cmds = Conduite.Courante.SequenceurMaitre.GetCommands (this);
				
				for (int i = 0 ; i < cmds.Length ; ++i) {
					Match m = regexCommandProcess.Match (cmds[i]);
					if (m.Success) {
						int effet = int.Parse (m.Groups["effet"].Value);
						
						if ((effet-1) > index) {
							effet ++;
							cmds[i] = effet.ToString() + m.Groups["params"].Value;
						}
					}
				}
				
				Conduite.Courante.SequenceurMaitre.SetCommands (this, cmds);
			}
		}

		/// <summary>
		/// Recalculate les commandes du sequenceur, apres un "SupprimeEffet"
		/// </summary>
		void CommandRemove (int index)
		{
			lock (Conduite.Courante.SequenceurMaitre) {
				string[] cmds = Conduite.Courante.SequenceurMaitre.GetCommands (this);
				
				for (int i = 0 ; i < cmds.Length ; ++i) {
					Match m = regexCommandProcess.Match (cmds[i]);
					if (m.Success) {
						int effet = int.Parse (m.Groups["effet"].Value);
						
						// Example: removing index 1 empties "2" and turns "5t10" into "4t10".
						if ((effet-1) == index) {
							cmds[i] = string.Empty;
						}
						else if ((effet-1) > index) {
							effet --;
							cmds[i] = effet.ToString() + m.Groups["params"].Value;
						}
					}
				}
				
				Conduite.Courante.SequenceurMaitre.SetCommands (this, cmds);
			}
		}

		/// <summary>
		/// Recalculate les commandes du sequenceur, apres un "MonteEffet" "BaisseEffet"
		/// </summary>
		void CommandSwap (int index)
		{
			lock (Conduite.Courante.SequenceurMaitre) {
				string[] cmds = Conduite.Courante.SequenceurMaitre.GetCommands (this);
				
				// Swaps numbers index+1 and index+2. Both tests use the parsed number, so at most
				// one rewrite applies per command.
				int effetA = index + 1;
				int effetB = index + 2;
				
				for (int i = 0 ; i < cmds.Length ; ++i) {
					Match m = regexCommandProcess.Match (cmds[i]);
					if (m.Success) {
						int effet = int.Parse (m.Groups["effet"].Value);
						
						if (effet == effetA)
							cmds[i] = effetB.ToString() + m.Groups["params"].Value;
						if (effet == effetB)
							cmds[i] = effetA.ToString() + m.Groups["params"].Value;
					}
				}
				
				Conduite.Courante.SequenceurMaitre.SetCommands (this, cmds);
			}
		}
		
		#region Effet
		/// <summary>
		/// A stored cue: its own copy of the circuit levels plus a hold time and a fade time.
		/// </summary>
		public class Effet
		{
			string _nom;
			public string Nom
			{
				get { return _nom; }
				set { _nom = value; }				
			}
			
			Dictionary<Circuit, int> _valeurs;
			public int this[Circuit circuit]
			{
				get {
					// Reading a missing circuit inserts it at 0, so later saves of this cue
					// include it.
					if (!_valeurs.ContainsKey(circuit)) {
						_valeurs.Add(circuit,0);
					}
					return _valeurs[circuit];
				}
			}
			public Dictionary<Circuit, int> Valeurs
			{
				get { return _valeurs; }
			}
			
			public void RetireCircuit(Circuit c)
			{
				_valeurs.Remove (c);
			}
			
			TimeSpan _duree = TimeSpan.Zero;
			public TimeSpan Duree
			{
				get { return _duree; }
				set { _duree = value; }
			}
			
			TimeSpan _transition = TimeSpan.Zero;
			public TimeSpan Transition
			{
				get { return _transition; }
				set { _transition = value; }
			}
			
			public Effet(string nom, Dictionary<Circuit, int> valeurs, TimeSpan duree, TimeSpan transition)
			{
				_nom = nom;
				// Copies the map, so later live level changes do not alter the stored cue.
				_valeurs = new Dictionary<Circuit, int>(valeurs);
				_duree = duree;
				_transition = transition;
			}
			
			public void Save(XmlElement parent)
			{
				XmlElement e = parent.OwnerDocument.CreateElement("Effet");
				parent.AppendChild(e);
				
				e.SetAttribute("nom", _nom);
				// TimeSpan.ToString writes the constant format that TimeSpan.Parse in Load reads
				// back.
				e.SetAttribute("duree", _duree.ToString());
				e.SetAttribute("transition", _transition.ToString());
				
				foreach (KeyValuePair<Circuit, int> k in _valeurs)
				{
					XmlElement v = parent.OwnerDocument.CreateElement("Valeur");
					e.AppendChild(v);
					
					v.SetAttribute("circuit", k.Key.ID.ToString());
					v.SetAttribute("valeur", k.Value.ToString());
				}
			}
			
			public static Effet Load(Conduite conduite, XmlElement el)
			{
				Dictionary<Circuit, int> valeurs = new Dictionary<Circuit, int>();
				
				foreach (object val in el.GetElementsByTagName("Valeur"))
				{
					XmlElement v = val as XmlElement;
					valeurs.Add(conduite.GetCircuitByID(int.Parse(v.GetAttribute("circuit"))), int.Parse(v.GetAttribute("valeur")));
				}

				return new Effet(el.GetAttribute("nom"),
				                 valeurs,
				                 TimeSpan.Parse(el.GetAttribute("duree")),
				                 TimeSpan.Parse(el.GetAttribute("transition")));
			}						
		}
		#endregion
	}
}
