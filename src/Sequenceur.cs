using System;
using System.Xml;

namespace DMX2
{
	public abstract class Sequenceur
	{
		public int ID { get; set; }

		public string Name { get; set; }

		public abstract int ValeurCircuit (Circuit c);

		public abstract void Tick (TimeSpan time);

		public abstract void Save (XmlElement parent);

		public abstract SequenceurUI GetUI ();

		public abstract void Command (string command);

		/// <summary>
		/// Choisit la classe du sequenceur par le nom de l'element sauve; null pour un nom inconnu.
		/// </summary>
		public static Sequenceur Load (Conduite conduite, XmlElement el)
		{
			switch (el.Name) {
			case "SequenceurLineaire":
				return SequenceurLineaire.Load (conduite, el);
			case "SequenceurMacro":
				return SequenceurMacro.Load (conduite, el);
			case "SequenceurSon":
				return SequenceurSon.Load (conduite, el);
			}
			return null;
		}
	}
}
