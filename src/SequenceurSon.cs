using System;
using System.Xml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;

namespace DMX2
{
	/// <summary>
	/// Sequenceur de fichiers son: une liste de fichiers, dont un est charge (le fichier courant)
	/// et joue par GStreamer. Ne pilote aucun circuit.
	/// </summary>
	public class SequenceurSon : Sequenceur
	{
		enum Etat { Arret, Lecture, Pause }

		List<string> files = new List<string> ();
		int index = -1;
		Etat etat = Etat.Arret;
		GstPlayer player;

		uint volume = 100;
		// Fondu de volume en cours: de fonduDepart a fonduCible en fonduDuree.
		bool enFondu;
		uint fonduDepart, fonduCible;
		TimeSpan fonduDuree, fonduTemps;

		TimeSpan duree = TimeSpan.Zero, position = TimeSpan.Zero;

		SeqSonUI ui;

		public SequenceurSon ()
		{
			player = new GstPlayer ();
			player.Volume = 1.0;
		}

		public ReadOnlyCollection<string> Files {
			get { return files.AsReadOnly (); }
		}

		public string CurFile {
			get { return index < 0 ? string.Empty : files [index]; }
		}

		/// <summary>
		/// Le fichier courant (-1 aucun). Le changer arrete la lecture et charge le fichier choisi.
		/// </summary>
		public int Index {
			get { return index; }
			set {
				if (value < 0 || value >= files.Count)
					return;
				lock (this) {
					index = value;
					etat = Etat.Arret;
					duree = position = TimeSpan.Zero;
					player.Charge (files [index]);
					player.FinAtteinte ();
				}
				MajUI ();
			}
		}

		void MajUI ()
		{
			if (ui != null)
				ui.updateflag = true;
		}

		/// <summary>
		/// Insere le fichier a la position pos (ramenee dans la liste) et rend la position utilisee.
		/// </summary>
		public int AddFile (int pos, string path)
		{
			lock (this) {
				if (pos < 0) pos = 0;
				if (pos > files.Count) pos = files.Count;
				files.Insert (pos, path);
				if (index >= pos)
					index++;
			}
			MajUI ();
			return pos;
		}

		/// <summary>
		/// Retire le fichier i; si c'est le fichier courant, il est arrete et plus rien n'est charge.
		/// </summary>
		public void DelFile (int i)
		{
			if (i < 0 || i >= files.Count)
				return;
			lock (this) {
				files.RemoveAt (i);
				if (i == index) {
					player.Decharge ();
					index = -1;
					etat = Etat.Arret;
					duree = position = TimeSpan.Zero;
				} else if (i < index)
					index--;
			}
			MajUI ();
		}

		public void Play ()
		{
			if (index < 0)
				return;
			lock (this) {
				player.Play ();
				etat = Etat.Lecture;
			}
		}

		public void Pause ()
		{
			if (index < 0)
				return;
			lock (this) {
				player.Pause ();
				etat = Etat.Pause;
			}
		}

		/// <summary>
		/// Arrete la lecture et revient au debut du fichier (qui reste charge, en pause).
		/// </summary>
		public void Stop ()
		{
			if (index < 0)
				return;
			lock (this) {
				player.Pause ();
				player.Seek (TimeSpan.Zero);
				position = TimeSpan.Zero;
				etat = Etat.Arret;
			}
		}

		/// <summary>
		/// Volume de 0 a 100. Un fondu en cours n'est pas interrompu.
		/// </summary>
		public uint Volume {
			get { return volume; }
			set {
				lock (this) {
					volume = Math.Min (value, 100);
					player.Volume = volume / 100.0;
				}
			}
		}

		public TimeSpan Duration {
			get {
				if (index < 0)
					return TimeSpan.Zero;
				TimeSpan? d = player.Duree;
				if (d.HasValue)
					duree = d.Value;
				return duree;
			}
		}

		/// <summary>
		/// Position de lecture; l'ecrire deplace la lecture (ramenee entre 0 et la duree).
		/// </summary>
		public TimeSpan PlayTime {
			get {
				if (index < 0)
					return TimeSpan.Zero;
				TimeSpan? p = player.Position;
				if (p.HasValue)
					position = p.Value;
				return position;
			}
			set {
				if (index < 0)
					return;
				lock (this) {
					TimeSpan pos = value;
					if (pos < TimeSpan.Zero) pos = TimeSpan.Zero;
					if (Duration > TimeSpan.Zero && pos > duree) pos = duree;
					player.Seek (pos);
					position = pos;
				}
			}
		}

		/// <summary>
		/// Texte pour le panneau (balisage Pango): l'etat et le fichier courant.
		/// </summary>
		public string State {
			get {
				if (index < 0)
					return "Aucun fichier";
				string nom = GLib.Markup.EscapeText (System.IO.Path.GetFileName (CurFile));
				switch (etat) {
				case Etat.Lecture:
					return "Lecture : " + nom;
				case Etat.Pause:
					return "Pause : " + nom;
				default:
					return "Arrêt : " + nom;
				}
			}
		}

		public override int ValeurCircuit (Circuit c)
		{
			return 0;
		}

		/// <summary>
		/// Fait avancer le fondu de volume et arrete la lecture a la fin du fichier.
		/// </summary>
		public override void Tick (TimeSpan time)
		{
			// Comme SequenceurLineaire: un tick qui trouve le sequenceur occupe (chargement d'un
			// fichier) est saute, sans bloquer la boucle de la conduite; le temps du fondu avance.
			if (enFondu)
				fonduTemps += time;
			if (!Monitor.TryEnter (this))
				return;
			try {
				if (enFondu) {
					if (fonduTemps >= fonduDuree) {
						enFondu = false;
						Volume = fonduCible;
					} else {
						double f = fonduTemps.TotalMilliseconds / fonduDuree.TotalMilliseconds;
						Volume = (uint)Math.Round (fonduDepart + f * ((int)fonduCible - (int)fonduDepart));
					}
				}
				if (player.FinAtteinte () && index >= 0)
					Stop ();
			} finally {
				Monitor.Exit (this);
			}
		}

		/// <summary>
		/// Lance un fondu du volume actuel vers vol en temps (immediat si temps est nul).
		/// </summary>
		void Fondu (uint vol, TimeSpan temps)
		{
			lock (this) {
				vol = Math.Min (vol, 100);
				if (temps <= TimeSpan.Zero) {
					enFondu = false;
					Volume = vol;
					return;
				}
				fonduDepart = volume;
				fonduCible = vol;
				fonduDuree = temps;
				fonduTemps = TimeSpan.Zero;
				enFondu = true;
			}
		}

		static Regex regexCommand = new Regex (
			@"^\s*(?<file>\d+)?(g(?<min>\d+):(?<sec>\d+(\.\d+)?))?(v(?<vol>\d+)(,(?<fade>\d+(\.\d+)?))?)?(?<action>ps|p|s)?\s*$",
			RegexOptions.Compiled);

		/// <summary>
		/// Execute la commande sur le sequenceur
		/// Format: [No. de fichier][gMM:SS.f][vVolume,Temps de fondu (en secondes)][p|ps|s]
		/// p = lecture, ps = pause, s = arret. Une commande mal formee est ignoree.
		/// </summary>
		public override void Command (string command)
		{
			Match m = regexCommand.Match (command);
			if (!m.Success)
				return;

			if (m.Groups ["file"].Success)
				Index = int.Parse (m.Groups ["file"].Value) - 1;

			if (m.Groups ["min"].Success)
				PlayTime = TimeSpan.FromMinutes (int.Parse (m.Groups ["min"].Value))
					+ TimeSpan.FromSeconds (double.Parse (m.Groups ["sec"].Value, CultureInfo.InvariantCulture));

			if (m.Groups ["vol"].Success) {
				TimeSpan fade = TimeSpan.Zero;
				if (m.Groups ["fade"].Success)
					fade = TimeSpan.FromSeconds (double.Parse (m.Groups ["fade"].Value, CultureInfo.InvariantCulture));
				Fondu ((uint)Math.Min (int.Parse (m.Groups ["vol"].Value), 100), fade);
			}

			switch (m.Groups ["action"].Value) {
			case "p":
				Play ();
				break;
			case "ps":
				Pause ();
				break;
			case "s":
				Stop ();
				break;
			}
		}

		public override void Save (XmlElement parent)
		{
			XmlElement seq = parent.OwnerDocument.CreateElement ("SequenceurSon");
			parent.AppendChild (seq);
			seq.SetAttribute ("id", ID.ToString ());
			seq.SetAttribute ("name", Name);
			seq.SetAttribute ("volume", volume.ToString ());

			XmlElement el;
			foreach (string file in files) {
				seq.AppendChild (el = parent.OwnerDocument.CreateElement ("File"));
				el.SetAttribute ("path", file);
			}
		}

		public override SequenceurUI GetUI ()
		{
			if (ui == null) {
				ui = new SeqSonUI (this);
				ui.Destroyed += UiDestroyed;
			}
			return ui;
		}

		void UiDestroyed (object sender, EventArgs e)
		{
			ui = null;
		}

	#region loader

		/// <summary>
		/// Recree le sequenceur sauve; le premier fichier de la liste est charge.
		/// </summary>
		public static SequenceurSon Load (Conduite conduite, XmlElement el)
		{
			SequenceurSon s = new SequenceurSon ();
			s.ID = int.Parse (el.GetAttribute ("id"));
			s.Name = el.GetAttribute ("name");
			s.Volume = uint.Parse (XmlHelpers.TryGetAttribute (el, "volume", "100"));
			foreach (XmlElement file in el.GetElementsByTagName ("File"))
				s.files.Add (file.GetAttribute ("path"));
			if (s.files.Count > 0)
				s.Index = 0;
			return s;
		}

	#endregion
	}
}
