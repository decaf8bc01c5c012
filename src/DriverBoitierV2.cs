using System.Xml;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Driver for the second-generation box: two DMX outputs of 512 channels.
	/// Wire format (serial port, raw bytes):
	///   ESC 'A'                handshake, the box answers 'A'.
	///   ESC 'D' + 1024 levels  one frame: dimmers 1 to 512 of patch1 (output 1), then dimmers 1
	///                          to 512 of patch2 (output 2); the box answers 'D' once it is taken.
	/// </summary>
	public class DriverBoitierV2 : DriverBoitierSerie
	{
		// Set before the base constructor starts the loop.
		public UniversDMX patch1 = Conduite.Courante.Patches.Count > 0 ? Conduite.Courante.Patches[0] : null;
		public UniversDMX patch2 = Conduite.Courante.Patches.Count > 0 ? Conduite.Courante.Patches[0] : null;

		public DriverBoitierV2(string serialport, string id) : base (serialport, id, 1024, "DriverV2")
		{
		}

		protected override void CalculTrame(byte[] trame)
		{
			if(patch1 != null)
				patch1.CalculUnivers(trame, 2, 512);
			if(patch2 != null)
				patch2.CalculUnivers(trame, 514, 512);
		}

		public override Widget GetUI ()
		{
			return new DriverBoitierV2UI(this);
		}

		public override void Save (XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement("DriverBoitierV2");
			parent.AppendChild(element);
			element.SetAttribute("portname", portname);
			element.SetAttribute("id", ID);
			if(patch1 != null)
				element.SetAttribute("univers1", patch1.Nom);
			if(patch2 != null)
				element.SetAttribute("univers2", patch2.Nom);
		}

		public static DriverDMX Load (Conduite conduite, XmlElement el)
		{
			string portname = el.GetAttribute("portname");
			// Like V3: a box that is not plugged in when the show loads is dropped.
			if(System.IO.File.Exists(portname) == false)
				return null;
			DriverBoitierV2 driver = new DriverBoitierV2(portname, el.GetAttribute("id"));
			foreach(UniversDMX u in conduite.Patches)
			{
				if(u.Nom == el.GetAttribute("univers1"))
					driver.patch1 = u;
				if(u.Nom == el.GetAttribute("univers2"))
					driver.patch2 = u;
			}
			return driver;
		}
	}
}
