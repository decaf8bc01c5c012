using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Gtk;

namespace DMX2
{
	/// <summary>
	/// Midi controllers through the ALSA sequencer. Event ids look like "MIDI-P2-C1-CC7": the
	/// page (left out for unpaginated channels), the channel (1-16), then CC and a controller
	/// number or N and a note number. Values 0-127 become 0-255.
	/// </summary>
	public class MidiEventProvider : IEventProvider, IDisposable
	{
		public class MidiDev
		{
			string name;
			List<string> connectedPorts = new List<string>();

			public MidiDev(string _name)
			{
				name = _name;
			}

			/// <summary>
			/// "client name:port name" as ALSA lists it.
			/// </summary>
			public string Name { get { return name; } }

			/// <summary>
			/// ALSA addresses ("client:port") of the ports of this name that are connected.
			/// </summary>
			public List<string> ConnectedPorts { get { return connectedPorts; } }

			public bool HasFeedback { get; set; }
		}

		static Regex regexEventID = new Regex(@"^MIDI-(P(?<page>\d+)-)?C(?<ch>\d+)-(?<kind>CC|N)(?<num>\d+)$", RegexOptions.Compiled);

		List<MidiDev> knownDevices = new List<MidiDev>();
		List<byte> unpaginatedChannels = new List<byte>();
		// Last value (0-255) of each id, received or sent back; gives prev_value and the refresh.
		Dictionary<string, int> lastValues = new Dictionary<string, int>();
		uint maxpage = 8;
		uint currentPage = 1;
		bool guiRefreshFlag = false;
		string lastScan = null;
		DateTime nextScan = DateTime.MinValue;
		readonly object sync = new object();

		public MidiEventProvider()
		{
			AlsaSeqLib.Open("DMX2");
		}

		public List<MidiDev> KnownDevices { get { return knownDevices; } }

		public List<byte> UnpaginatedChannels { get { return unpaginatedChannels; } }

		public uint Maxpage
		{
			get { return maxpage; }
			set { maxpage = value; }
		}

		public uint CurrentPage { get { return currentPage; } }

		/// <summary>
		/// True once after the detected ports or the connections of the known devices changed.
		/// </summary>
		public bool GuiRefreshFlag
		{
			get
			{
				bool f = guiRefreshFlag;
				guiRefreshFlag = false;
				return f;
			}
		}

		public bool IsKnownDevice(string alsaName)
		{
			lock (sync)
				return knownDevices.Any(d => d.Name == alsaName);
		}

		public void ConnectDevice(string alsaName)
		{
			lock (sync)
			{
				if (!knownDevices.Any(d => d.Name == alsaName))
					knownDevices.Add(new MidiDev(alsaName));
				Scan();
			}
		}

		public void DisconnectDevice(MidiDev dev)
		{
			lock (sync)
			{
				foreach (string address in dev.ConnectedPorts)
					AlsaSeqLib.DisconnectFrom(address);
				dev.ConnectedPorts.Clear();
				knownDevices.Remove(dev);
			}
		}

		/// <summary>
		/// Connects the input to every readable port of a known device that is not connected yet,
		/// and forgets the ports that are gone.
		/// </summary>
		void Scan()
		{
			Dictionary<string, List<string>> ports = new Dictionary<string, List<string>>();
			foreach (AlsaSeqLib.Client client in AlsaSeqLib.EnumClients())
			{
				if (client.Id == AlsaSeqLib.ClientId)
					continue;
				foreach (AlsaSeqLib.Port port in client.Ports)
				{
					if ((port.Caps & AlsaSeqLib.SND_SEQ_PORT_CAP_READ) == 0)
						continue;
					string alsaName = client.Name + ":" + port.Name;
					if (!ports.ContainsKey(alsaName))
						ports[alsaName] = new List<string>();
					ports[alsaName].Add(client.Id + ":" + port.Id);
				}
			}

			foreach (MidiDev dev in knownDevices)
			{
				List<string> present = ports.ContainsKey(dev.Name) ? ports[dev.Name] : new List<string>();
				dev.ConnectedPorts.RemoveAll(a => !present.Contains(a));
				foreach (string address in present)
				{
					if (!dev.ConnectedPorts.Contains(address) && AlsaSeqLib.ConnectFrom(address))
						dev.ConnectedPorts.Add(address);
				}
			}

			string scan = string.Join(";", ports.SelectMany(p => p.Value.Select(a => p.Key + "=" + a)))
				+ "|" + string.Join(";", knownDevices.Select(d => d.Name + "=" + d.ConnectedPorts.Count));
			if (scan != lastScan)
			{
				guiRefreshFlag = true;
				lastScan = scan;
			}
		}

		static string MakeId(bool note, byte channel, uint num, uint page)
		{
			// channel is 0-15 here and 1-16 in the id.
			return string.Format("MIDI-{0}C{1}-{2}{3}", page == 0 ? "" : "P" + page + "-", channel + 1, note ? "N" : "CC", num);
		}

		/// <summary>
		/// The page an event of this channel (0-15) belongs to, 0 for an unpaginated channel.
		/// </summary>
		uint PageOf(byte channel)
		{
			return unpaginatedChannels.Contains(channel) ? 0 : currentPage;
		}

		#region IEventProvider implementation
		bool IEventProvider.Bind(string eventId)
		{
			return regexEventID.IsMatch(eventId);
		}

		void IEventProvider.Unbind(string eventId)
		{
			;
		}

		Gtk.Menu IEventProvider.GetProviderSubMenu(EventManager.EventMenuData state, ButtonPressEventHandler handler)
		{
			Menu menu = new Menu();
			// Channel, then controllers or notes, then blocks of 10, then the numbers. Paginated
			// channels bind on the current page.
			for (byte ch = 0; ch < 16; ch++)
			{
				MenuItem itemch = new MenuItem(string.Format("Canal {0}", ch + 1));
				Menu chmenu = new Menu();
				itemch.Submenu = chmenu;
				menu.Add(itemch);
				foreach (bool note in new bool[] { false, true })
				{
					MenuItem itemkind = new MenuItem(note ? "Notes" : "Contrôleurs");
					Menu kindmenu = new Menu();
					itemkind.Submenu = kindmenu;
					chmenu.Add(itemkind);
					for (uint i = 0; i < 128; i += 10)
					{
						MenuItem itemblock = new MenuItem(string.Format("De {0} à {1}", i, Math.Min(i + 9, 127)));
						Menu blockmenu = new Menu();
						itemblock.Submenu = blockmenu;
						kindmenu.Add(itemblock);
						for (uint n = i; n < i + 10 && n < 128; n++)
						{
							MenuItem item = new MenuItem(string.Format(note ? "Note {0}" : "Contrôleur {0}", n));
							item.Data[EventManager.EventIdKey] = MakeId(note, ch, n, PageOf(ch));
							item.Data[EventManager.StateKey] = state;
							item.ButtonPressEvent += handler;
							blockmenu.Add(item);
						}
					}
				}
			}
			return menu;
		}

		void IEventProvider.ProcessEvents(EventManagerCallback callback)
		{
			lock (sync)
			{
				// A known device is connected again whenever it appears.
				if (DateTime.Now >= nextScan)
				{
					Scan();
					nextScan = DateTime.Now.AddSeconds(1);
				}

				AlsaSeqLib.snd_seq_event_t ev;
				while (AlsaSeqLib.GetEvent(out ev))
				{
					EventData data;
					switch (ev.type)
					{
					case AlsaSeqLib.SND_SEQ_EVENT_CONTROLLER:
						data.id = MakeId(false, ev.channel, ev.param, PageOf(ev.channel));
						data.value = Math.Max(0, Math.Min(127, ev.value)) * 255 / 127;
						break;
					case AlsaSeqLib.SND_SEQ_EVENT_NOTEON:
						// A note on with velocity 0 is a note off.
						data.id = MakeId(true, ev.channel, ev.note, PageOf(ev.channel));
						data.value = ev.velocity > 0 ? 255 : 0;
						break;
					case AlsaSeqLib.SND_SEQ_EVENT_NOTEOFF:
						data.id = MakeId(true, ev.channel, ev.note, PageOf(ev.channel));
						data.value = 0;
						break;
					case AlsaSeqLib.SND_SEQ_EVENT_PGMCHANGE:
						// Program 0 is page 1.
						if (ev.value >= 0 && ev.value < maxpage)
						{
							currentPage = (uint)ev.value + 1;
							Info.Publish(string.Format("Page Midi {0}", currentPage));
							foreach (MidiDev dev in knownDevices)
								if (dev.HasFeedback)
									RefreshFeedback(dev.Name);
						}
						continue;
					default:
						continue;
					}
					int prev;
					lastValues.TryGetValue(data.id, out prev);
					data.prev_value = prev;
					lastValues[data.id] = data.value;
					callback(data);
				}
			}
		}

		string IEventProvider.MenuName
		{
			get { return "Midi"; }
		}

		IFeedbackInfo IEventProvider.GetFeedbackInfo(string eventId)
		{
			if (!regexEventID.IsMatch(eventId))
				return null;
			return new MidiFeedback(this, eventId);
		}
		#endregion

		class MidiFeedback : IFeedbackInfo
		{
			MidiEventProvider prov;
			string id;

			public MidiFeedback(MidiEventProvider _prov, string _id)
			{
				prov = _prov;
				id = _id;
			}

			void IFeedbackInfo.FeedBack(byte data)
			{
				lock (prov.sync)
				{
					prov.lastValues[id] = data;
					foreach (MidiDev dev in prov.knownDevices)
						if (dev.HasFeedback)
							prov.Send(dev, id, data);
				}
			}
		}

		/// <summary>
		/// Sends the value of an id (0-255, sent as 0-127) to the ports of the device, unless the
		/// id belongs to another page than the current one.
		/// </summary>
		void Send(MidiDev dev, string id, int value)
		{
			Match m = regexEventID.Match(id);
			if (m.Groups["page"].Success && uint.Parse(m.Groups["page"].Value) != currentPage)
				return;
			byte channel = (byte)(int.Parse(m.Groups["ch"].Value) - 1);
			uint num = uint.Parse(m.Groups["num"].Value);
			int midivalue = (value * 127 + 127) / 255;
			foreach (string address in dev.ConnectedPorts)
			{
				if (m.Groups["kind"].Value == "N")
					AlsaSeqLib.SendNote(address, channel, (byte)num, (byte)midivalue);
				else
					AlsaSeqLib.SendControl(address, channel, num, midivalue);
			}
		}

		/// <summary>
		/// Sends the last values of the current page and of the unpaginated channels to the device.
		/// </summary>
		public void RefreshFeedback(string name)
		{
			lock (sync)
			{
				MidiDev dev = knownDevices.FirstOrDefault(d => d.Name == name);
				if (dev == null)
					return;
				foreach (KeyValuePair<string, int> kv in lastValues)
					Send(dev, kv.Key, kv.Value);
			}
		}

		public void Save(XmlElement parent)
		{
			XmlElement el = parent.OwnerDocument.CreateElement("Midi");
			parent.AppendChild(el);
			el.SetAttribute("maxpage", maxpage.ToString());
			foreach (MidiDev dev in knownDevices)
			{
				XmlElement d = parent.OwnerDocument.CreateElement("Device");
				el.AppendChild(d);
				d.SetAttribute("name", dev.Name);
				d.SetAttribute("feedback", dev.HasFeedback.ToString());
			}
			foreach (byte ch in unpaginatedChannels)
			{
				XmlElement u = parent.OwnerDocument.CreateElement("Unpaginated");
				el.AppendChild(u);
				u.SetAttribute("channel", ch.ToString());
			}
		}

		public void Load(XmlElement midiEl)
		{
			lock (sync)
			{
				maxpage = uint.Parse(XmlHelpers.TryGetAttribute(midiEl, "maxpage", "8"));
				foreach (XmlElement d in midiEl.GetElementsByTagName("Device"))
				{
					MidiDev dev = new MidiDev(d.GetAttribute("name"));
					dev.HasFeedback = bool.Parse(XmlHelpers.TryGetAttribute(d, "feedback", "False"));
					knownDevices.Add(dev);
				}
				foreach (XmlElement u in midiEl.GetElementsByTagName("Unpaginated"))
					unpaginatedChannels.Add(byte.Parse(u.GetAttribute("channel")));
				Scan();
			}
		}

		public void Dispose()
		{
			lock (sync)
				AlsaSeqLib.Close();
		}
	}
}
