using System.Xml;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Driver for the first-generation box: 256 output channels, no input.
	/// Wire format (serial port, raw bytes):
	///   ESC 'A'               handshake, the box answers 'A'.
	///   ESC 'D' + 256 levels  one frame, the levels of dimmers 1 to 256 of the patched universe;
	///                         the box answers 'D' once the frame is taken.
	/// </summary>
	public class DriverBoitierV1 : DriverBoitierSerie
	{
		// Set before the base constructor starts the loop.
		public UniversDMX patch = Conduite.Courante.Patches.Count > 0 ? Conduite.Courante.Patches[0] : null;

		public DriverBoitierV1(string serialport, string id) : base (serialport, id, 256, "DriverV1")
		{
		}

		protected override void CalculTrame(byte[] trame)
		{
			if(patch != null)
				patch.CalculUnivers(trame, 2, 256);
		}

		public override Widget GetUI ()
		{
			return new DriverBoitierV1UI(this);
		}

		public override void Save (XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement("DriverBoitierV1");
			parent.AppendChild(element);
			element.SetAttribute("portname", portname);
			element.SetAttribute("id", ID);
			if(patch != null)
				element.SetAttribute("univers", patch.Nom);
		}

		public static DriverDMX Load (Conduite conduite, XmlElement el)
		{
			string portname = el.GetAttribute("portname");
			// Like V3: a box that is not plugged in when the show loads is dropped.
			if(System.IO.File.Exists(portname) == false)
				return null;
			DriverBoitierV1 driver = new DriverBoitierV1(portname, el.GetAttribute("id"));
			string nom = el.GetAttribute("univers");
			foreach(UniversDMX u in conduite.Patches)
			{
				if(u.Nom == nom)
				{
					driver.patch = u;
					break;
				}
			}
			return driver;
		}
	}
}
