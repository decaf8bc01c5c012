using System;
using System.IO.Ports;
using System.Xml;
using System.Threading;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Driver for the first-generation box: 256 output channels, no input.
	/// Wire format (serial port, raw bytes):
	///   ESC 'A'               handshake, the box answers 'A'.
	///   ESC 'D' + 256 levels  one frame, the levels of dimmers 1 to 256 of the patched universe;
	///                         the box answers 'D' once the frame is taken.
	/// A background thread connects with the handshake, then sends one frame every refresh ms and
	/// waits for its answer; a missing or wrong answer closes the port and the loop reconnects.
	/// </summary>
	public class DriverBoitierV1 : DriverDMX
	{
		const int timeout = 500;
		const int refresh = 40;

		public UniversDMX patch;

		private Thread loopthread;
		private SerialPort serial;
		private enum etatAutomate { Deconnecte, Transmission, Erreur, Fin };
		private volatile etatAutomate etat;
		private string portname = string.Empty;

		/// <summary>
		/// 2-byte command header (ESC 'D') followed by 256 channel levels.
		/// </summary>
		byte[] outputbuffer = new byte[258];

		public DriverBoitierV1(string serialport, string id) : base (id)
		{
			patch = Conduite.Courante.Patches[0];
			portname = serialport;
			outputbuffer[0] = 27;
			outputbuffer[1] = (byte)'D';
			loopthread = new Thread(new ThreadStart(MainLoop));
			loopthread.Start();
		}

		#region boucle
		void Connection()
		{
			if(serial != null)
			{
				serial.Close();
				serial.Dispose();
				serial = null;
			}
			if(System.IO.File.Exists(portname) == false)
			{
				Thread.Sleep(1500);
				return;
			}
			serial = new SerialPort(portname);
			try
			{
				serial.RtsEnable = true;
				serial.Open();
				if(Synchronisation())
				{
					etat = etatAutomate.Transmission;
				}
				else
				{
					serial.Close();
					etat = etatAutomate.Deconnecte;
				}
			}
			catch(Exception ex)
			{
				etat = etatAutomate.Deconnecte;
				Console.WriteLine("DriverV1:Connection : {0}", ex.Message);
				Thread.Sleep(1500);
			}
		}

		bool Synchronisation()
		{
			byte[] cmdA = new byte[2];
			Thread.Sleep(5);
			if(serial.BytesToRead > 0)
				serial.ReadExisting();
			cmdA[0] = 27;
			cmdA[1] = (byte)'A';
			serial.Write(cmdA, 0, 2);
			if(WaitForData(1) == false)
				return false;
			serial.Read(cmdA, 0, 1);
			return cmdA[0] == 'A';
		}

		void MainLoop()
		{
			while(disposed == false && etat != etatAutomate.Fin)
			{
				try
				{
					switch(etat)
					{
						case etatAutomate.Deconnecte:
							Connection();
						break;

						case etatAutomate.Transmission:
							DateTime finAttente = DateTime.Now.AddMilliseconds(refresh);
							EnvoiTrame();
							Attente(finAttente);
						break;

						case etatAutomate.Erreur:
							Console.WriteLine("DriverV1 : etatAutomate.Erreur");
							Deconnecte();
							Attente(DateTime.Now.AddSeconds(2));
						break;
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("Exception dans DriverV1 : {0}", ex);
					if(etat != etatAutomate.Fin)
						etat = etatAutomate.Erreur;
				}
			}
			Deconnecte();
		}

		void Attente(DateTime date)
		{
			int delay = (int)(date - DateTime.Now).TotalMilliseconds - 1;
			if(delay > 2)
				Thread.Sleep(delay);
			while(DateTime.Now < date)
				Thread.Sleep(1);
		}
		#endregion

		#region Communication
		void Deconnecte()
		{
			if(etat != etatAutomate.Fin)
				etat = etatAutomate.Deconnecte;
			if(serial == null)
				return;
			serial.Close();
			serial.Dispose();
			serial = null;
		}

		/// <summary>
		/// Sends one frame and checks the box's 'D' answer.
		/// </summary>
		void EnvoiTrame()
		{
			if(patch != null)
				patch.CalculUnivers(outputbuffer, 2, 256);
			if(!serial.IsOpen)
			{
				etat = etatAutomate.Erreur;
				return;
			}
			serial.Write(outputbuffer, 0, outputbuffer.Length);
			if(WaitForData(1) == false)
			{
				Console.WriteLine("DriverV1 : attente depassee");
				etat = etatAutomate.Erreur;
				return;
			}
			byte[] rep = new byte[1];
			serial.Read(rep, 0, 1);
			if(rep[0] != 'D')
				etat = etatAutomate.Erreur;
		}

		bool WaitForData(int len)
		{
			int t = 0;
			while(serial.BytesToRead < len)
			{
				Thread.Sleep(1);
				if(++t > timeout)
					return false;
			}
			return true;
		}
		#endregion

		#region DriverDMX
		protected override void Dispose (bool disposing)
		{
			disposed = true;
			etat = etatAutomate.Fin;
			if(disposing && loopthread != null)
			{
				loopthread.Join();
				loopthread = null;
			}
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
		#endregion
	}
}
