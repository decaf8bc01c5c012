/*
 * Keeps an ordered list of cue lines, each mapping sequencers to command strings with an optional
 * duration, and plays them one at a time. EffetSuivant, EffetPrecedent and the two event targets
 * choose a line index. EnclencheLigne marks that line as current, queues the next one and sends
 * each non-empty command to its sequencer. Tick adds elapsed time and moves on by itself once a
 * line with a non-zero duration has run that long and a line is queued. Fields are guarded by
 * lock(this); changeFlag is raised by firing a line or setting commands and is consumed once by
 * EffetChange. Save and Load carry the lines, the commands keyed by sequencer ID, and the event
 * bindings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Xml;

namespace DMX2
{
	/// <summary>
	/// Conduite principale : une liste de lignes, chacune envoyant une commande a chaque sequenceur.
	/// </summary>
	public class SequenceurMaitre
	{
		/// <summary>
		/// One cue line; a Duree of zero means Tick never leaves it on its own.
		/// </summary>
		public class Ligne
		{
			public string Nom = string.Empty;
			public TimeSpan Duree = TimeSpan.Zero;
			/// <summary>
			/// Keyed by the Sequenceur instance itself, so a sequencer with no entry reads as an
			/// empty command.
			/// </summary>
			Dictionary<Sequenceur, string> commandes = new Dictionary<Sequenceur, string> ();

			/// <summary>
			/// The getter returns an empty string rather than null, so callers test Length; the
			/// setter adds or overwrites.
			/// </summary>
			public string this [Sequenceur s] {
				get {
					string cmd;
					return commandes.TryGetValue (s, out cmd) ? cmd : string.Empty;
				}
				set { commandes [s] = value; }
			}
		}

		List<Ligne> lignes = new List<Ligne> ();
		/// <summary>
		/// -1 means no line has fired yet, so EffetSuivant computes -1 + 1 = 0 and starts at the
		/// first line.
		/// </summary>
		int indexLigneEnCours = -1;
		/// <summary>
		/// -1 means nothing is queued. The public setter does not check the range; EnclencheLigne
		/// simply ignores an index outside the list.
		/// </summary>
		int indexLigneaSuivre = -1;
		/// <summary>
		/// Time since the current line fired: reset in EnclencheLigne and grown by Tick.
		/// </summary>
		TimeSpan timeStamp = TimeSpan.Zero;
		bool changeFlag;

		actionEventTarget goNextEventTarget;
		actionEventTarget goBackEventTarget;

		public SequenceurMaitre ()
		{
			// Only an event whose value is 255 moves the cue list; any other value is accepted
			// without action and still returns true.
			goNextEventTarget = new actionEventTarget (
				(EventData data) => {
					if (data.value == 255)
						EffetSuivant ();
					return true;
				}
			);
			goBackEventTarget = new actionEventTarget (
				(EventData data) => {
					if (data.value == 255)
						EffetPrecedent ();
					return true;
				}
			);
		}

		public ReadOnlyCollection<Ligne> Lignes {
			get { return lignes.AsReadOnly (); }
		}

		public int IndexLigneEnCours {
			get { return indexLigneEnCours; }
		}

		public int IndexLigneaSuivre {
			get { return indexLigneaSuivre; }
			set { indexLigneaSuivre = value; }
		}

		public TimeSpan TimeStamp {
			get { return timeStamp; }
		}

		/// <summary>
		/// An index outside 0..Count, including -1, appends. Example: with 3 lines, index 7 inserts
		/// at 3 and returns 3. The current and queued indexes are left unchanged.
		/// </summary>
		public int AjoutLigne (int index)
		{
			lock (this) {
				if (index < 0 || index > lignes.Count)
					index = lignes.Count;
				lignes.Insert (index, new Ligne ());
				return index;
			}
		}

		public void RetireLigne (int index)
		{
			lock (this) {
				if (index < 0 || index >= lignes.Count)
					return;
				lignes.RemoveAt (index);
				if (indexLigneEnCours == index)
					indexLigneEnCours = -1;
				else if (indexLigneEnCours > index)
					indexLigneEnCours--;
				if (indexLigneaSuivre >= lignes.Count || indexLigneaSuivre == index)
					indexLigneaSuivre = -1;
				else if (indexLigneaSuivre > index)
					indexLigneaSuivre--;
			}
		}

		/// <summary>
		/// A queued line takes priority over current + 1. After the last line nothing is queued and
		/// current + 1 equals Count, so nothing fires.
		/// </summary>
		public void EffetSuivant ()
		{
			int index;
			lock (this)
				index = indexLigneaSuivre >= 0 ? indexLigneaSuivre : indexLigneEnCours + 1;
			EnclencheLigne (index);
		}

		public void EffetPrecedent ()
		{
			int index;
			lock (this)
				index = indexLigneEnCours - 1;
			EnclencheLigne (index);
		}

		/// <summary>
		/// Joue la ligne : chaque sequenceur recoit sa commande non vide, la ligne suivante est mise en attente.
		/// </summary>
		void EnclencheLigne (int index)
		{
			List<KeyValuePair<Sequenceur, string>> cmds = new List<KeyValuePair<Sequenceur, string>> ();
			lock (this) {
				if (index < 0 || index >= lignes.Count)
					return;
				Ligne l = lignes [index];
				// Walks the sequencers of the current Conduite, not the dictionary keys, so
				// commands for sequencers outside it are never sent.
				foreach (Sequenceur s in Conduite.Courante.Sequenceurs) {
					if (l [s].Length > 0)
						cmds.Add (new KeyValuePair<Sequenceur, string> (s, l [s]));
				}
				indexLigneEnCours = index;
				// The last line queues -1, so Tick stops at the end of the list.
				indexLigneaSuivre = index + 1 < lignes.Count ? index + 1 : -1;
				timeStamp = TimeSpan.Zero;
				changeFlag = true;
			}
			// Les commandes partent hors du verrou : un sequenceur peut verrouiller la conduite en retour.
			foreach (KeyValuePair<Sequenceur, string> c in cmds)
				c.Key.Command (c.Value);
		}

		/// <summary>
		/// Vrai une seule fois apres un changement de ligne ou de commandes.
		/// </summary>
		public bool EffetChange ()
		{
			bool ret = changeFlag;
			changeFlag = false;
			return ret;
		}

		public void Tick (TimeSpan time)
		{
			bool suivant;
			lock (this) {
				timeStamp += time;
				// The current index is range-checked because RetireLigne can remove lines.
				// Example: Duree 100 ms and ticks of 25 ms; the fourth tick reaches 100 ms and
				// fires the queued line outside the lock.
				suivant = indexLigneEnCours >= 0 && indexLigneEnCours < lignes.Count
					&& lignes [indexLigneEnCours].Duree != TimeSpan.Zero
					&& timeStamp >= lignes [indexLigneEnCours].Duree
					&& indexLigneaSuivre >= 0;
			}
			if (suivant)
				EffetSuivant ();
		}

		public string[] GetCommands (Sequenceur s)
		{
			lock (this) {
				// One entry per line, with an empty string where the sequencer has no command.
				string[] cmds = new string[lignes.Count];
				for (int i = 0; i < cmds.Length; i++)
					cmds [i] = lignes [i] [s];
				return cmds;
			}
		}

		public void SetCommands (Sequenceur s, string[] cmds)
		{
			lock (this) {
				// Extra entries are ignored, and lines past the end of a short array keep their
				// commands. The flag is raised even if nothing changed.
				for (int i = 0; i < cmds.Length && i < lignes.Count; i++)
					lignes [i] [s] = cmds [i];
				changeFlag = true;
			}
		}

		public void BindEffetSuivant (string eventId)
		{
			Conduite.Courante.EventManager.BindOrUnbind (eventId, goNextEventTarget);
		}

		public void BindEffetPrecedent (string eventId)
		{
			Conduite.Courante.EventManager.BindOrUnbind (eventId, goBackEventTarget);
		}

		public void Save (XmlElement parent)
		{
			XmlDocument doc = parent.OwnerDocument;
			XmlElement el = doc.CreateElement ("SequenceurMaitre");
			parent.AppendChild (el);
			XmlElement xb = doc.CreateElement ("EffetSuivant");
			// An element is added only when SaveBindings returns true.
			if (Conduite.Courante.EventManager.SaveBindings (xb, goNextEventTarget))
				el.AppendChild (xb);
			xb = doc.CreateElement ("EffetPrecedent");
			if (Conduite.Courante.EventManager.SaveBindings (xb, goBackEventTarget))
				el.AppendChild (xb);
			foreach (Ligne l in lignes) {
				XmlElement xl = doc.CreateElement ("Ligne");
				el.AppendChild (xl);
				xl.SetAttribute ("nom", l.Nom);
				// TimeSpan.ToString gives the format that TimeSpan.Parse reads back in Load.
				xl.SetAttribute ("duree", l.Duree.ToString ());
				foreach (Sequenceur s in Conduite.Courante.Sequenceurs) {
					if (l [s].Length == 0)
						continue;
					XmlElement xc = doc.CreateElement ("Commande");
					xl.AppendChild (xc);
					xc.SetAttribute ("seq", s.ID.ToString ());
					xc.SetAttribute ("texte", l [s]);
				}
			}
		}

		/// <summary>
		/// A null element yields an empty cue list. Bindings go to the given conduite's event
		/// manager, and a command whose seq ID matches none of its sequencers is dropped. A missing
		/// or malformed duree or seq makes Parse throw.
		/// </summary>
		public static SequenceurMaitre Load (Conduite conduite, XmlElement el)
		{
			SequenceurMaitre sm = new SequenceurMaitre ();
			if (el == null)
				return sm;
			XmlElement e;
			if ((e = el ["EffetSuivant"]) != null)
				foreach (string evt in EventManager.LoadBindings (e))
					conduite.EventManager.Bind (evt, sm.goNextEventTarget);
			if ((e = el ["EffetPrecedent"]) != null)
				foreach (string evt in EventManager.LoadBindings (e))
					conduite.EventManager.Bind (evt, sm.goBackEventTarget);
			foreach (XmlElement xl in el.GetElementsByTagName ("Ligne")) {
				Ligne l = new Ligne ();
				l.Nom = xl.GetAttribute ("nom");
				l.Duree = TimeSpan.Parse (xl.GetAttribute ("duree"));
				foreach (XmlElement xc in xl.GetElementsByTagName ("Commande")) {
					int id = int.Parse (xc.GetAttribute ("seq"));
					foreach (Sequenceur s in conduite.Sequenceurs)
						if (s.ID == id)
							l [s] = xc.GetAttribute ("texte");
				}
				sm.lignes.Add (l);
			}
			return sm;
		}
	}
}
