using System;
using System.IO.Ports;
using System.Threading;

namespace DMX2
{
	/// <summary>
	/// Serial loop shared by the V1 and V2 boxes. A background thread connects with the handshake
	/// (ESC 'A', answered 'A'), then sends one frame (ESC 'D' + levels) every refresh ms and waits
	/// for its 'D' answer; a missing or wrong answer closes the port and the loop reconnects.
	/// </summary>
	public abstract class DriverBoitierSerie : DriverDMX
	{
		const int timeout = 500;
		const int refresh = 40;

		private Thread loopthread;
		private SerialPort serial;
		private enum etatAutomate { Deconnecte, Transmission, Erreur, Fin };
		private volatile etatAutomate etat;
		protected string portname = string.Empty;

		/// <summary>
		/// 2-byte command header (ESC 'D') followed by the levels.
		/// </summary>
		byte[] outputbuffer;
		string nom;

		protected DriverBoitierSerie(string serialport, string id, int nbNiveaux, string _nom) : base (id)
		{
			portname = serialport;
			nom = _nom;
			outputbuffer = new byte[2 + nbNiveaux];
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
				Console.WriteLine("{0}:Connection : {1}", nom, ex.Message);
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
							Console.WriteLine("{0} : etatAutomate.Erreur", nom);
							Deconnecte();
							Attente(DateTime.Now.AddSeconds(2));
						break;
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("Exception dans {0} : {1}", nom, ex);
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

		/// <summary>
		/// Fills the levels of the frame, from offset 2.
		/// </summary>
		protected abstract void CalculTrame(byte[] trame);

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
			CalculTrame(outputbuffer);
			if(!serial.IsOpen)
			{
				etat = etatAutomate.Erreur;
				return;
			}
			serial.Write(outputbuffer, 0, outputbuffer.Length);
			if(WaitForData(1) == false)
			{
				Console.WriteLine("{0} : attente depassee", nom);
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
	}
}
