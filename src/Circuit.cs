using System.Xml;

namespace DMX2
{
	public class Circuit
	{
		int id;
		string name;

		public Circuit (int _id, string _name)
		{
			id = _id;
			name = _name;
		}

		public int ID {
			get { return id; }
		}

		public string Name {
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// Le nom coupe a ses 8 premiers caracteres.
		/// </summary>
		public string ShortName {
			get { return name.Length > 8 ? name.Substring (0, 8) : name; }
		}

		/// <summary>
		/// Niveau 0-255, ecrit par la boucle de la Conduite.
		/// </summary>
		public int ValeurCourante { get; set; }

		public void Save (XmlElement parent)
		{
			XmlElement el = parent.OwnerDocument.CreateElement ("Circuit");
			parent.AppendChild (el);
			el.SetAttribute ("id", id.ToString ());
			el.SetAttribute ("name", name);
		}

		public static Circuit Load (XmlElement el)
		{
			return new Circuit (int.Parse (el.GetAttribute ("id")), el.GetAttribute ("name"));
		}
	}
}
