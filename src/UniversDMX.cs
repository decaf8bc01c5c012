/*
 * Models a 512-channel DMX universe: each dimmer is patched to a circuit with a scaling
 * percentage. CalculUnivers turns circuit levels into output bytes, and one dimmer can be forced
 * to a fixed value. Save writes only the patched dimmers; Load restores them by number and
 * resolves circuits by ID through the conduite.
 */
using System.Xml;

namespace DMX2
{
	public class UniversDMX
	{
		public enum FTransfer { lineaire }

		public class Dimmer
		{
			public Circuit circuitAssocié;
			public FTransfer fonctionTransfert = FTransfer.lineaire;
			/// <summary>
			/// Percentage applied to the circuit level in CalculUnivers; 100 passes the level
			/// through unchanged.
			/// </summary>
			public float param1 = 100;
			public float param2 = 500;
		}

		public string Nom;

		/// <summary>
		/// Filled in the constructor, so no entry is ever null and Load can index by num directly.
		/// </summary>
		Dimmer[] dimmers = new Dimmer[512];

		/// <summary>
		/// Index du dimmer force (-1 aucun) et sa valeur.
		/// </summary>
		public int AllumageForce = -1;
		public int AllumageForceVal;

		public UniversDMX ()
		{
			for (int i = 0; i < dimmers.Length; i++)
				dimmers [i] = new Dimmer ();
		}

		public Dimmer[] Dimmers {
			get { return dimmers; }
		}

		/// <summary>
		/// Ecrit le niveau du dimmer i dans buf[offset+i], pour i de 0 a count-1.
		/// </summary>
		public void CalculUnivers (byte[] buf, int offset, int count)
		{
			// count must not exceed 512, and buf must hold offset + count bytes. Example: a
			// circuit at 200 with param1 50 gives 100; with param1 200 it gives 400, which the
			// clamp turns into 255. AllumageForce is compared with the dimmer index i, not with
			// the buffer position.
			for (int i = 0; i < count; i++) {
				Dimmer d = dimmers [i];
				int val;
				if (i == AllumageForce)
					val = AllumageForceVal;
				else if (d.circuitAssocié == null)
					val = 0;
				else
					val = (int)(d.circuitAssocié.ValeurCourante * d.param1 / 100);
				buf [offset + i] = (byte)(val < 0 ? 0 : (val > 255 ? 255 : val));
			}
		}

		public void Save (XmlElement parent)
		{
			XmlElement el = parent.OwnerDocument.CreateElement ("Univers");
			parent.AppendChild (el);
			el.SetAttribute ("nom", Nom);
			for (int i = 0; i < dimmers.Length; i++) {
				Dimmer d = dimmers [i];
				if (d.circuitAssocié == null)
					continue;
				XmlElement xd = parent.OwnerDocument.CreateElement ("Dimmer");
				el.AppendChild (xd);
				xd.SetAttribute ("num", i.ToString ());
				xd.SetAttribute ("circuit", d.circuitAssocié.ID.ToString ());
				xd.SetAttribute ("ft", d.fonctionTransfert.ToString ());
				xd.SetAttribute ("param1", d.param1.ToString (System.Globalization.CultureInfo.InvariantCulture));
				xd.SetAttribute ("param2", d.param2.ToString (System.Globalization.CultureInfo.InvariantCulture));
			}
		}

		public static UniversDMX Load (Conduite conduite, XmlElement el)
		{
			UniversDMX u = new UniversDMX ();
			u.Nom = el.GetAttribute ("nom");
			foreach (XmlElement xd in el.GetElementsByTagName ("Dimmer")) {
				Dimmer d = u.dimmers [int.Parse (xd.GetAttribute ("num"))];
				d.circuitAssocié = conduite.GetCircuitByID (int.Parse (xd.GetAttribute ("circuit")));
				// If ft fails to parse, TryParse leaves the default member, lineaire.
				System.Enum.TryParse (xd.GetAttribute ("ft"), out d.fonctionTransfert);
				// Missing attributes fall back to 100 and 500, parsed in the invariant culture
				// that Save writes.
				d.param1 = float.Parse (XmlHelpers.TryGetAttribute (xd, "param1", "100"), System.Globalization.CultureInfo.InvariantCulture);
				d.param2 = float.Parse (XmlHelpers.TryGetAttribute (xd, "param2", "500"), System.Globalization.CultureInfo.InvariantCulture);
			}
			return u;
		}
	}
}
