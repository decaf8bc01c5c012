/*
 * Drives a serial DMX interface from a dedicated thread and exposes its DMX input as events. The
 * constructor starts MainLoop, a state machine that connects with an ESC 'A' handshake. Each cycle
 * it optionally resynchronises, writes a 514-byte ESC 'D' frame filled from patch1, reads a
 * 517-byte reply and queues changes on watched input circuits. It then waits out the usbrefresh
 * period and sends any pending parameter or reinit command. Any failure moves to Erreur, which
 * closes the port and leads to reconnection, while property setters and ReInit only raise flags
 * that the loop consumes.
 */
using System;
using System.IO.Ports;
using System.Xml;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Text.RegularExpressions;
using Gtk;

namespace DMX2
{
	public sealed class DriverBoitierV3 : DriverDMX, IEventProvider
	{
		const int timeout = 500;
		/// <summary>
		/// One input change: circuit number, new value and previous value, carried from the serial
		/// thread to ProcessEvents.
		/// </summary>
		struct dmxState
		{
			public int dmx;
			public byte value, lastvalue;

			public dmxState(int _dmx, byte _value, byte _lastvalue)
			{
				value = _value;
				dmx = _dmx;
				lastvalue = _lastvalue;
			}
		}
		/// <summary>
		/// Event ids have the form BV3-D followed by a circuit number, as produced by
		/// GetProviderSubMenu and ProcessEvents.
		/// </summary>
		static Regex regexEventID = new Regex(@"BV3-D(?<dmx>\d+)?", RegexOptions.Compiled);
		
		/// <summary>
		/// Registers a circuit for change tracking. A new circuit starts with a last value of 0, so
		/// its first nonzero reading produces an event, while re-registering a watched circuit
		/// keeps its stored value. The lock is shared with ProcessData on the loop thread.
		/// </summary>
		bool IEventProvider.Bind(string eventId)
		{
			Match m = regexEventID.Match(eventId);
			if(m.Success)
			{
				int circuit = int.Parse(m.Groups["dmx"].Value);
				if(circuit < 0 || circuit > 511)
				{
					return false;
				}
				lock (watchdmx)
				{
					if(watchdmx.Contains(circuit) == false)
					{
						watchdmx.Add(circuit);
						lastVal[circuit] = 0;
					}
				}
				return true;
			}
			return false;
		}
		
		void IEventProvider.Unbind(string eventId)
		{
			Match m = regexEventID.Match(eventId);
			if(m.Success)
			{
				int circuit = int.Parse(m.Groups["dmx"].Value);
				if(circuit < 1 || circuit > 512)
				{
					return;
				}
				lock (watchdmx)
				{
					watchdmx.Remove(circuit);
				}
			}
		}
		
		/// <summary>
		/// Builds a three-level menu: hundreds, then tens, then single circuits numbered 1 to 512.
		/// For example, the block starting at 500 has tens groups 500 and 510; the second is
		/// labelled up to 512 and holds items 510, 511 and 512. Each leaf carries its event id and
		/// the caller's state, and reports clicks to the given handler.
		/// </summary>
		Gtk.Menu IEventProvider.GetProviderSubMenu(EventManager.EventMenuData state, ButtonPressEventHandler handler)
		{
			Menu menu = new Menu();
			MenuItem itemboitier = new MenuItem("Entrée DMX");
			menu.Add(itemboitier);
			Menu dmxmenu = new Menu();
			itemboitier.Submenu = dmxmenu;
			
			for(int i = 0; i < 512; i+= 100)
			{
				MenuItem itemdmx = new MenuItem(string.Format("De {0} à {1}", i == 0 ? 1 : i, i == 500 ? 512 : i + 99));
				Menu dmxmenu2 = new Menu();
				itemdmx.Submenu = dmxmenu2;
				dmxmenu.Add(itemdmx);
				for(int j = 0; j < 100; j+= 10)
				{
					if(i + j > 512)
						break;
					MenuItem itemdmx2 = new MenuItem(string.Format("De {0} à {1}", i + j == 0 ? 1 : i + j, (i + j == 510 ? 512 : i + j + 9)));
					Menu dmxmenu3 = new Menu();
					itemdmx2.Submenu = dmxmenu3;
					dmxmenu2.Add(itemdmx2);
					for(int k = 0; k < 10; k++)
					{
						if(i + j + k == 0)
							continue;
						if(i + j + k > 512)
							break;
						
						MenuItem itemdmx3 = new MenuItem(string.Format("Entrée DMX {0}", i + j + k));
						itemdmx3.Data[EventManager.EventIdKey] = string.Format("BV3-D{0}", i + j + k);
						itemdmx3.Data[EventManager.StateKey] = state;
						itemdmx3.ButtonPressEvent += handler;
						dmxmenu3.Add(itemdmx3);
						
					}
				}
			}
			return menu;
		}
		
		/// <summary>
		/// Runs on the caller's thread and drains every change the loop thread has queued so far,
		/// turning each into an EventData with id, value and previous value.
		/// </summary>
		void IEventProvider.ProcessEvents(EventManagerCallback callback)
		{
			dmxState e;
			EventData data;
			while(eventsPending.TryDequeue(out e))
			{
				data.id = string.Format("BV3-D{0}", e.dmx);
				data.value = e.value;
				data.prev_value = e.lastvalue;
				callback(data);
			}
		}
		
		string IEventProvider.MenuName
		{
			get
			{
				return "Boitier V3";
			}
		}
		
		IFeedbackInfo IEventProvider.GetFeedbackInfo(string eventId)
		{
			return null;
		}
					
		private Thread loopthread;
		
		/// <summary>
		/// Universe whose computed channels fill the output frame; when null, the channel bytes
		/// stay as they were in the previous frame.
		/// </summary>
		public UniversDMX patch1;
		
		private SerialPort serial;
		private enum etatAutomate { Deconnecte, Transmission, Erreur, Fin };
		/// <summary>
		/// volatile because Dispose and the loop thread both read and write it.
		/// </summary>
		private volatile etatAutomate etat;
		
		private string portname=string.Empty;
		
		private int brk = 150;
		private int mab = 50;
		/// <summary>
		/// Bit 0 is Merge and bit 1 is Sync; the device receives them as one byte in the ESC 'B'
		/// command.
		/// </summary>
		private byte flags;
		private bool sync;

		private bool reinit;
		private bool paramFlag;

		/// <summary>
		/// The 517-byte reply frame. ProcessData reads it at indexes equal to watched circuit
		/// numbers, and byte 512 is logged whenever it changes.
		/// </summary>
		public byte[] inputbuffer = new byte[517];
		/// <summary>
		/// ESC 'D' header in bytes 0 and 1, then 512 channel bytes from index 2.
		/// </summary>
		byte[] outputbuffer = new byte[514];
		private int compteErreur;
		private byte flag_input;

		private int nbc1 = 512;
		byte dmxinterval = 40;
		int usbrefresh = 40;
		DateTime finAttente = DateTime.Now;
		
		List<int> watchdmx = new List<int>();
		
		Dictionary<int, byte> lastVal = new Dictionary<int, byte>();
		
		private ConcurrentQueue<dmxState> eventsPending = new ConcurrentQueue<dmxState>();
		
		/// <summary>
		/// The thread starts here, before Load applies saved settings. Those setters raise
		/// paramFlag, so the settings reach the device on a later cycle.
		/// </summary>
		public DriverBoitierV3(string serialport, string id) : base (id)
		{
			patch1 = Conduite.Courante.Patches.Count > 0 ? Conduite.Courante.Patches[0] : null;
			portname=serialport;
			
			outputbuffer[0]	= 27;
			outputbuffer[1] = (byte)'D';
			
			Start();
		}

		public void ReInit ()
		{
			reinit = true;
		}

		#region telecommande
		//Parametrage

		public int Break
		{
			get
			{
				return brk;
			}
			// Each parameter setter only records the value and raises paramFlag; the loop thread
			// sends all parameters together after its next wait.
			set
			{
				brk = value;
				paramFlag = true;
			}
		}

		public int Mab
		{
			get
			{
				return mab;
			}
			set
			{
				mab = value;
				paramFlag = true;
			}
		}

		public bool Merge
		{
			get
			{
				return (flags&0x01)>0;
			}
			set
			{
				flags&=0xFE;
				if (value)
					flags|=0x01;
				paramFlag = true;
			}
		}

		public bool Sync
		{
			get
			{
				return sync;
			}
			// Unlike Merge, Sync also keeps a separate field, which the loop reads to decide
			// whether to send the ESC 'A' resync each cycle.
			set
			{
				flags&=0xFD;
				if(value)
					flags|=0x02;
				sync=value;
				paramFlag = true;
			}
		}

		public int NbCircuits
		{
			get
			{
				return nbc1;
			}
			set
			{
				nbc1=value;
				paramFlag=true;
			}
		}
		
		public byte DmxInterval
		{
			get
			{
				return dmxinterval;
			}
			set
			{
				dmxinterval = value;
				paramFlag = true;
			}
		}
		public int UsbRefresh
		{
			get
			{
				return usbrefresh;
			}
			// Only sets the loop's cycle length, so no parameter command is raised.
			set
			{
				usbrefresh = value;
			}
		}
		#endregion
		
		#region boucle
		void Start ()
		{
			if(loopthread == null)
			{
				loopthread = new Thread(new ThreadStart(MainLoop));
				loopthread.Start();
			}
		}
		
		/// <summary>
		/// Reopens the port from scratch. When the device path is missing, it waits 1.5 s and
		/// returns with the state unchanged, so MainLoop retries. A failed handshake or an
		/// exception leaves the state at Deconnecte.
		/// </summary>
		void Connection()
		{
			Console.WriteLine("DriverV3.Connection()");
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
			Console.WriteLine(portname);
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
				Console.WriteLine("DriverV3:Connection : {0}", ex);
				Thread.Sleep(1500);
			}

		}
		
		/// <summary>
		/// Flushes pending input, sends ESC 'A' and expects an 'A' echo. Once any reply byte
		/// arrives, paramFlag is raised, so the current parameters are resent after every
		/// reconnection.
		/// </summary>
		bool Synchronisation()
		{
			if(serial == null)
				return false;
			
			if(!serial.IsOpen)
				return false;
			
			byte[] cmdA = new byte[2];
			
			Thread.Sleep(5);
			if(serial.BytesToRead > 0)
				serial.ReadExisting();
				
			cmdA[0]	=27;
			cmdA[1]	=(byte)'A';
			
			serial.Write(cmdA,0,2);

			if(WaitForData(1) == false)
				return false;
			paramFlag = true;
			
			serial.Read(cmdA,0,1);
			
			if(cmdA[0]=='A')
				return true;
			
			return false;
		}
		
		/// <summary>
		/// Per-cycle form of the handshake, used when Sync is on; a missing or wrong echo moves the
		/// state to Erreur.
		/// </summary>
		void DmxSync()
		{
			if(!serial.IsOpen)
			{
				etat = etatAutomate.Erreur;
				return;
			}
			byte[] cmdA = new byte[2];
			cmdA[0]	=27;
			cmdA[1]	=(byte)'A';
			
			serial.Write(cmdA,0,cmdA.Length);

			if(WaitForData(1) == false)
			{
				etat = etatAutomate.Erreur;
				return;
			}

			serial.Read(cmdA,0,1);
			if(cmdA[0]!='A')
				etat = etatAutomate.Erreur;
		}
		
		/// <summary>
		/// Runs until disposal or Fin. Exceptions not caught inside the steps set Erreur, whose
		/// branch closes the port and waits 2 s so that the next pass reconnects. The port is
		/// closed on exit.
		/// </summary>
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
						compteErreur = 0;
						break;
						
						case etatAutomate.Transmission :
						
							// The deadline is taken before any I/O, so a cycle lasts usbrefresh
							// milliseconds including send and receive time, unless those alone
							// take longer.
							finAttente = DateTime.Now.AddMilliseconds(usbrefresh);

							if(sync)
							{
								DmxSync();
							}

							EnvoiTrame();
							Reception();
							Attente(finAttente);
							// Parameters and reinit are sent after the wait, between one cycle's
							// reply and the next cycle's frame.
							if(paramFlag)
							{
								Parametrage();
							}

							if (reinit)
							{
								EnvoieReInit();
							}
							
						break;
						
						case etatAutomate.Erreur:
							Console.WriteLine("DriverV3 : etatAutomate.Erreur");
							compteErreur++;
							Deconnecte();
							Attente(DateTime.Now.AddSeconds(2));
						break;
					}
				}
				catch(Exception ex)
				{
					Console.WriteLine("Exception dans DriverV3 : {0}", ex);
					if(etat != etatAutomate.Fin)
					{
						etat = etatAutomate.Erreur;
					}
				}
			}
			Deconnecte();
		}
		
		/// <summary>
		/// Sleeps most of the interval in one call, then polls in 1 ms steps until the deadline.
		/// For a deadline 22 ms away it sleeps 21 ms and then polls; for 3 ms or less it only
		/// polls.
		/// </summary>
		void Attente(DateTime date)
		{
			int delay = (int)(date - DateTime.Now).TotalMilliseconds - 1;
			if(delay > 2)
			{
				Thread.Sleep(delay);
			}
			while(DateTime.Now < date)
			{
				Thread.Sleep(1);
			}
		}
		#endregion
		
		#region Communication
		/// <summary>
		/// Sets Deconnecte first, so the next loop pass tries to reconnect.
		/// </summary>
		void Deconnecte()
		{
			etat = etatAutomate.Deconnecte;
			if(serial == null)
				return;
			serial.Close();
			serial.Dispose();
		}
	
		/// <summary>
		/// Waits for earlier output to drain before writing the whole 514-byte frame, so a new
		/// frame is not queued behind an unsent one.
		/// </summary>
		void EnvoiTrame()
		{
			try
			{
				if(patch1 != null)
					patch1.CalculUnivers(outputbuffer, 2, 512);
				
				if(!serial.IsOpen)
				{
					etat = etatAutomate.Erreur;
					return;
				}

				while (serial.BytesToWrite > 0) {
					Thread.Sleep(1);
				}
				serial.Write(outputbuffer, 0, outputbuffer.Length);
			}
			catch(Exception ex)
			{
				Console.WriteLine("Exception Envoi {0}", ex);
				etat = etatAutomate.Erreur;
			}
		}
		
		/// <summary>
		/// Polls after each 1 ms sleep and gives up after 500 polls without len bytes available, so
		/// a failed wait lasts at least about half a second.
		/// </summary>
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
		
		
		
		void Reception()
		{
			try
			{
				if(!serial.IsOpen || etat == etatAutomate.Erreur)
				{
					etat = etatAutomate.Erreur;
					return;
				}
				// Waits for the full 517-byte reply; anything beyond it is discarded so the next
				// cycle starts aligned.
				if(WaitForData(inputbuffer.Length) == false)
				{
					etat = etatAutomate.Erreur;
					Console.WriteLine("DriverV3.Reception : attente depassee");
					return;
				}
				serial.Read(inputbuffer,0,inputbuffer.Length);
				if(flag_input != inputbuffer[512])
				{
					flag_input = inputbuffer[512];
					Console.WriteLine((int)flag_input);
				}
				if(serial.BytesToRead > 0)
					serial.ReadExisting();
				ProcessData();
				compteErreur = 0;
			}
			catch(Exception ex)
			{
				Console.WriteLine(serial.BytesToRead);
				Console.WriteLine("Exception Reception {0}", ex);
				etat = etatAutomate.Erreur;
			}
		}

		/// <summary>
		/// Sends ESC 'B' with circuit count, break, MAB, flags and interval, and expects a 'B'
		/// echo. The circuit count is sent as nbc1/2-1, so 512 becomes 255 and 24 becomes 11, while
		/// break and MAB go out as single bytes. paramFlag is cleared first, so a setter called
		/// during the exchange still triggers another send.
		/// </summary>
		void Parametrage()
		{
			paramFlag = false;
			if(!serial.IsOpen)
			{
				etat = etatAutomate.Erreur;
				return;
			}
			byte[] outputbuf = new byte[7];
			outputbuf[0] = 27;
			outputbuf[1] = (byte)'B';
			outputbuf[2] = (byte)(nbc1/2-1);
			outputbuf[3] = (byte)brk;
			outputbuf[4] = (byte)mab;
			outputbuf[5] = flags;
			outputbuf[6] = dmxinterval;
			serial.Write(outputbuf,0,outputbuf.Length);
			
			if(WaitForData(1) == false)
			{
				etat = etatAutomate.Erreur;
				return;
			}

			serial.Read(outputbuf,0,1);
			if(outputbuf[0] != 'B')
				etat = etatAutomate.Erreur;
		}

		/// <summary>
		/// Sends ESC 'C' once per ReInit request and expects a 'C' echo.
		/// </summary>
		void EnvoieReInit()
		{
			reinit = false;
			if(!serial.IsOpen)
			{
				etat = etatAutomate.Erreur;
				return;
			}
			byte[] outputbuf = new byte[2];
			outputbuf[0] = 27;
			outputbuf[1] = (byte)'C';
			serial.Write(outputbuf,0,outputbuf.Length);
			
			if(WaitForData(1) == false)
			{
				etat = etatAutomate.Erreur;
				return;
			}

			serial.Read(outputbuf,0,1);
			if(outputbuf[0] != 'C')
				etat = etatAutomate.Erreur;
		}

		#endregion

		#region InputProcessing
		/// <summary>
		/// Compares each watched circuit's received byte with its last value and queues a dmxState
		/// only on a change, then stores the new value. The queue therefore holds transitions
		/// rather than samples.
		/// </summary>
		void ProcessData()
		{
			lock (watchdmx)
			{
				foreach (int k in watchdmx)
				{
					if(inputbuffer[k] != lastVal[k])
					{
						eventsPending.Enqueue(new dmxState(k, inputbuffer[k], lastVal[k]));
						lastVal[k] = inputbuffer[k];
					}
				}
			}
		}
		#endregion
		
		#region DriverDMX
		/// <summary>
		/// Setting Fin before Join lets the loop leave its while condition, close the port and end,
		/// so Join can return. When not disposing, only the flags are set.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			disposed = true;
			etat = etatAutomate.Fin;
			if(disposing)
			{
				if(loopthread != null)
				{
					loopthread.Join();
					loopthread = null;
				}
				if(serial != null)
				{
					serial.Dispose();
				}
			}
		}
		
		public override Widget GetUI ()
		{
			return new DriverBoitierV3UI(this);
		}
		
		/// <summary>
		/// Merge is saved from bit 0 of flags; the other settings come from their fields.
		/// </summary>
		public override void Save(XmlElement parent)
		{
			XmlElement element = parent.OwnerDocument.CreateElement("DriverBoitierV3");
			parent.AppendChild(element);
			element.SetAttribute("portname", portname);
			element.SetAttribute("id", ID);
			if(patch1 != null)
				element.SetAttribute("univers1", patch1.Nom);
			element.SetAttribute("circuits", nbc1.ToString());
			element.SetAttribute("mab", mab.ToString());
			element.SetAttribute("brk", brk.ToString());
			element.SetAttribute("merge1", ((flags&0x01)>0).ToString());
			element.SetAttribute("sync", sync.ToString());
			element.SetAttribute("dmxinterval", dmxinterval.ToString());
			element.SetAttribute("usbrefresh", usbrefresh.ToString());
		}
		
		/// <summary>
		/// Returns null when the saved port path does not exist. univers1 is matched by name; with
		/// no match, the constructor's default patch stays. Missing attributes fall back to
		/// defaults, which are 22 for dmxinterval and usbrefresh rather than the fields' initial
		/// 40.
		/// </summary>
		public static DriverDMX Load(Conduite conduite, XmlElement el)
		{
			string portname = el.GetAttribute("portname");
			if(System.IO.File.Exists(portname) == false)
			{
				return null;
			}
			string id = el.GetAttribute("id");
			
			DriverBoitierV3 driver = new DriverBoitierV3(portname, id);
			
			if(el.HasAttribute("univers1"))
			{
				string nom = el.GetAttribute("univers1");
				foreach(UniversDMX p in conduite.Patches)
				{
					if(p.Nom == nom)
					{
						driver.patch1 = p;
						break;
					}
				}
			}
			
			driver.NbCircuits = int.Parse(XmlHelpers.TryGetAttribute(el, "circuits", "512"));
			driver.Mab = int.Parse(XmlHelpers.TryGetAttribute(el, "mab", "50"));
			driver.Break = int.Parse(XmlHelpers.TryGetAttribute(el, "brk", "150"));
			driver.Merge = bool.Parse(XmlHelpers.TryGetAttribute(el, "merge1", "True"));
			driver.Sync = bool.Parse(XmlHelpers.TryGetAttribute(el, "sync", "True"));
			driver.DmxInterval = byte.Parse(XmlHelpers.TryGetAttribute(el, "dmxinterval", "22"));
			driver.UsbRefresh = int.Parse(XmlHelpers.TryGetAttribute(el, "usbrefresh", "22"));
			return driver;
		}
		#endregion
		
	}
}
