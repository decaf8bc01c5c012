using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Text.RegularExpressions;

namespace DMX2
{
	public class SequenceurMacro : Sequenceur
	{
		// Time since the current line started; Tops of the queued line are measured against it.
		TimeSpan timeStamp = TimeSpan.Zero;
		// Running time of the sequencer (stops while paused); fades are measured against it.
		TimeSpan horloge = TimeSpan.Zero;
		
		List<Ligne> lignes = new List<Ligne>();
		List<Circuit> circuitsSeq = new List<Circuit>();
		
		Ligne enCours;
		Ligne aSuivre;
		
		Dictionary<Circuit, int> valeurscourantes = new Dictionary<Circuit, int>();
		Dictionary<Circuit, Fondu> fondus = new Dictionary<Circuit, Fondu>();
		
		bool paused;
		
		SeqMacroUI ui;
		
		class Fondu
		{
			public int depart;
			public int cible;
			public TimeSpan debut;
			public TimeSpan duree;
		}
		
		public SequenceurMacro ()
		{
			masterEventTarget = new actionEventTargetEx (
				(EventData data) => {
					// Same mapping as SequenceurLineaire: 0-255 to 0-100 with integer division.
					Master = 100 * data.value / 255;
					return true;
				},
				() => Master * 255 / 100,
				false
			);
			
			goNextEventTarget = new actionEventTarget (
				(EventData data) => {
					// Only a full value of 255 counts as a press.
					if (data.value == 255)
						LigneSuivante();
					return true;
				}
			);
			
			goBackEventTarget = new actionEventTarget (
				(EventData data) => {
					// As the panel's back button: queue the line before the current one and play it.
					if (data.value == 255 && IndexLigneEnCours > 0) {
						IndexLigneaSuivre = IndexLigneEnCours - 1;
						LigneSuivante();
					}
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
		
		public bool Paused
		{
			get { return paused; }
			set { paused = value; }
		}
		
		public ReadOnlyCollection<Circuit> Circuits
		{
			get { return circuitsSeq.AsReadOnly(); }
		}
		
		public ReadOnlyCollection<Ligne> Lignes
		{
			get { return lignes.AsReadOnly(); }
		}
		
		public int IndexLigneEnCours
		{
			get { 
				if (enCours == null)
					return -1;
				return lignes.IndexOf(enCours);
			}
		}
		
		public int IndexLigneaSuivre
		{
			get {
				if (aSuivre == null)
					return -1;
				return lignes.IndexOf(aSuivre);
			}
			set {
				lock (this) {
					// -1 (or any index out of range) leaves nothing queued; the next go then plays
					// the line after the current one.
					if (value >= 0 && value < lignes.Count)
						aSuivre = lignes[value];
					else
						aSuivre = null;
				}
			}
		}
		
		public void AjoutLigne (int index)
		{
			lock (this) {
				lignes.Insert(index, new Ligne());
			}
		}
		
		public void RetireLigne (int index)
		{
			lock (this) {
				if (lignes[index] == aSuivre)
					aSuivre = null;
				lignes.RemoveAt(index);
			}
		}
		
		public void ChangeCircuits (List<Circuit> list)
		{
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
		
		void AjouteCircuit (Circuit c)
		{
			valeurscourantes[c] = 0;
		}
		
		void RetireCircuit (Circuit c)
		{
			circuitsSeq.Remove(c);
			valeurscourantes.Remove(c);
			fondus.Remove(c);
		}
		
		public override int ValeurCircuit (Circuit c)
		{
			lock (this) {
				if (!valeurscourantes.ContainsKey(c))
					return 0;
				
				// Master scales output in percent with integer division, as in SequenceurLineaire.
				if (master != 100)
					return (valeurscourantes[c] * master) / 100;
				return valeurscourantes[c];
			}
		}
		
		public int ValeurBruteCircuit (Circuit c)
		{
			return valeurscourantes[c];
		}
		
		/// <summary>
		/// Vrai quand le circuit est dans un fondu en cours.
		/// </summary>
		public bool EstActif (Circuit c)
		{
			lock (this)
				return fondus.ContainsKey(c);
		}
		
		public override void Tick (TimeSpan time)
		{
			if (paused)
				return;
			
			timeStamp += time;
			horloge += time;
			
			// A tick that finds the sequencer locked by an edit is skipped; both clocks already
			// moved on, so fades and Tops catch up on the next tick.
			if (Monitor.TryEnter(this)) {
				try
				{
					foreach (Circuit c in new List<Circuit>(fondus.Keys))
					{
						Fondu f = fondus[c];
						TimeSpan ecoule = horloge - f.debut;
						if (ecoule >= f.duree) {
							valeurscourantes[c] = f.cible;
							fondus.Remove(c);
						}
						else
						{
							// Linear fade: start 0, target 200, 750 ms into 1000 ms gives 150.
							double transition = ecoule.TotalMilliseconds / f.duree.TotalMilliseconds;
							valeurscourantes[c] = (int)((transition * (f.cible - f.depart)) + f.depart);
						}
					}
					
					// The queued line starts by itself once the time since the current line
					// started reaches its Top. Lines with a Top of zero follow in the same tick.
					while (aSuivre != null && aSuivre.Top >= TimeSpan.Zero && timeStamp >= aSuivre.Top)
						JoueLigne(aSuivre);
				} finally {
					Monitor.Exit(this);
				}
			}
		}
		
		/// <summary>
		/// Joue la ligne a suivre, ou a defaut celle qui suit la ligne en cours.
		/// </summary>
		public void LigneSuivante ()
		{
			lock (this) {
				if (aSuivre != null) {
					JoueLigne(aSuivre);
					return;
				}
				int index = IndexLigneEnCours + 1;
				if (index < lignes.Count)
					JoueLigne(lignes[index]);
			}
		}
		
		void JoueLigne (Ligne l)
		{
			lock (this) {
				enCours = l;
				int index = lignes.IndexOf(l) + 1;
				aSuivre = (index < lignes.Count) ? lignes[index] : null;
				timeStamp = TimeSpan.Zero;
				
				LanceFondus(l.Circuits, l.Valeur, l.Temps);
				
				if (ui != null)
					ui.EffetChange();
			}
		}
		
		/// <summary>
		/// Fait partir chaque circuit cite (ids separes par des espaces) de sa valeur presente
		/// vers la valeur donnee. Les ids illisibles ou hors du sequenceur sont ignores.
		/// </summary>
		void LanceFondus (string circuits, int valeur, TimeSpan temps)
		{
			valeur = Math.Max(0, Math.Min(255, valeur));
			foreach (string s in circuits.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int id;
				if (!int.TryParse(s, out id))
					continue;
				Circuit c = circuitsSeq.Find(x => x.ID == id);
				if (c == null)
					continue;
				
				if (temps <= TimeSpan.Zero) {
					valeurscourantes[c] = valeur;
					fondus.Remove(c);
					continue;
				}
				Fondu f = new Fondu();
				f.depart = valeurscourantes[c];
				f.cible = valeur;
				f.debut = horloge;
				f.duree = temps;
				fondus[c] = f;
			}
		}
		
		static Regex regexCommandeDirecte = new Regex (@"^(?<circuits>[^@]*)@\s*(?<valeur>\d+)\s*(t\s*(?<temps>\d+))?\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);
		
		/// <summary>
		/// Ligne immediate tapee dans le panneau.
		/// Format: <ids des circuits> @ <valeur> [t <temps (par 100ms)>], par exemple "3 4 @ 128 t 10".
		/// </summary>
		public void CommandDirecte (string text)
		{
			Match m = regexCommandeDirecte.Match(text);
			if (!m.Success)
				return;
			int valeur;
			if (!int.TryParse(m.Groups["valeur"].Value, out valeur))
				return;
			int temps = 0;
			if (m.Groups["temps"].Success && !int.TryParse(m.Groups["temps"].Value, out temps))
				return;
			
			lock (this) {
				LanceFondus(m.Groups["circuits"].Value, valeur, TimeSpan.FromMilliseconds(temps * 100));
			}
		}
		
		/// <summary>
		/// Commande du sequenceur maitre: le numero de la ligne a jouer (a partir de 1).
		/// </summary>
		public override void Command (string command)
		{
			int index;
			if (!int.TryParse(command.Trim(), out index))
				return;
			lock (this) {
				index--;
				if (index >= 0 && index < lignes.Count)
					JoueLigne(lignes[index]);
			}
		}
		
		actionEventTargetEx masterEventTarget;
		public void BindMasterEvent (string eventId)
		{
			Conduite.Courante.EventManager.BindOrUnbind (eventId, masterEventTarget);
		}
		
		actionEventTarget goNextEventTarget;
		public void BindEffetSuivantEvent (string eventId)
		{
			Conduite.Courante.EventManager.BindOrUnbind (eventId, goNextEventTarget);
		}
		
		actionEventTarget goBackEventTarget;
		public void BindEffetPrecedentEvent (string eventId)
		{
			Conduite.Courante.EventManager.BindOrUnbind (eventId, goBackEventTarget);
		}
		
		public override void Save (XmlElement parent)
		{
			XmlElement seq = parent.OwnerDocument.CreateElement ("SequenceurMacro");
			parent.AppendChild(seq);
			seq.SetAttribute ("id", ID.ToString());
			seq.SetAttribute ("name", Name);
			
			XmlElement el;
			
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
			}
			
			foreach (Ligne l in lignes)
			{
				l.Save(seq);
			}
		}
		
		public override SequenceurUI GetUI ()
		{
			if (ui == null) {
				ui = new SeqMacroUI(this);
				ui.Destroyed += UiDestroyed;
			}
			return ui;
		}
		
		void UiDestroyed (object sender, EventArgs e)
		{
			ui = null;
		}
		
	#region loader
	
		public static SequenceurMacro Load (Conduite conduite, XmlElement el)
		{
			SequenceurMacro s = new SequenceurMacro();
			s.LoadSeq (conduite, el);
			
			return s;
		}
		
		void LoadSeq (Conduite conduite, XmlElement el)
		{
			ID = int.Parse(el.GetAttribute("id"));
			Name = el.GetAttribute("name");
			
			XmlElement e;
			if ((e = el["Master"]) != null) {
				master = int.Parse(XmlHelpers.TryGetAttribute(e, "value", "100"));
				
				foreach (string evt in EventManager.LoadBindings (e))
				{
					BindMasterEvent(evt);
				}
			}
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
			
			foreach (XmlElement circuit in el.GetElementsByTagName("CircuitSeq"))
			{
				Circuit c = conduite.GetCircuitByID(int.Parse(circuit.GetAttribute("id")));
				circuitsSeq.Add(c);
				AjouteCircuit(c);
			}
			foreach (XmlElement ligne in el.GetElementsByTagName("Ligne"))
			{
				lignes.Add(Ligne.Load(ligne));
			}
		}
	
	#endregion
		
		#region Ligne
		public class Ligne
		{
			string nom = string.Empty;
			public string Nom
			{
				get { return nom; }
				set { nom = value; }
			}
			
			// TimeSpan.MinValue: no Top, the line waits for a go.
			TimeSpan top = TimeSpan.MinValue;
			public TimeSpan Top
			{
				get { return top; }
				set { top = value; }
			}
			
			string circuits = string.Empty;
			public string Circuits
			{
				get { return circuits; }
				set { circuits = value; }
			}
			
			int valeur;
			public int Valeur
			{
				get { return valeur; }
				set { valeur = value; }
			}
			
			TimeSpan temps = TimeSpan.Zero;
			public TimeSpan Temps
			{
				get { return temps; }
				set { temps = value; }
			}
			
			public void Save (XmlElement parent)
			{
				XmlElement el = parent.OwnerDocument.CreateElement("Ligne");
				parent.AppendChild(el);
				
				el.SetAttribute("nom", nom);
				el.SetAttribute("top", top.ToString());
				el.SetAttribute("circuits", circuits);
				el.SetAttribute("valeur", valeur.ToString());
				el.SetAttribute("temps", temps.ToString());
			}
			
			public static Ligne Load (XmlElement el)
			{
				Ligne l = new Ligne();
				l.nom = el.GetAttribute("nom");
				l.top = TimeSpan.Parse(el.GetAttribute("top"));
				l.circuits = el.GetAttribute("circuits");
				l.valeur = int.Parse(el.GetAttribute("valeur"));
				l.temps = TimeSpan.Parse(el.GetAttribute("temps"));
				return l;
			}
		}
		#endregion
	}
}
