/*
 * Wraps the ALSA sequencer through P/Invoke. Open keeps one client handle and its two port numbers
 * in static fields that every other method reads, and those methods return false or do nothing
 * while no client is open. EnumClients walks all clients and their ports with ALSA's query-next
 * cursors. ConnectFrom and DisconnectFrom change subscriptions of the input port to a
 * "client:port" address. GetEvent polls input without blocking and copies each event into a
 * managed struct. SendControl and SendNote fill an event that Send addresses and writes out at
 * once through the output port.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DMX2
{
	/// <summary>
	/// P/Invoke binding to the ALSA sequencer of libasound.so.2. One client at a time, with one
	/// input port (events from the devices) and one output port (feedback to them).
	/// </summary>
	public static class AlsaSeqLib
	{
		/// <summary>
		/// Resolved by the runtime loader at the first P/Invoke call; when it cannot be loaded that
		/// call throws DllNotFoundException, which Open turns into false.
		/// </summary>
		const string lib = "libasound.so.2";

		// Port capability bits (alsa/seq.h)
		public const uint SND_SEQ_PORT_CAP_READ = 1 << 0;
		public const uint SND_SEQ_PORT_CAP_WRITE = 1 << 1;
		public const uint SND_SEQ_PORT_CAP_SUBS_READ = 1 << 5;
		public const uint SND_SEQ_PORT_CAP_SUBS_WRITE = 1 << 6;
		const uint SND_SEQ_PORT_TYPE_MIDI_GENERIC = 1 << 1;
		const uint SND_SEQ_PORT_TYPE_APPLICATION = 1 << 20;

		// Event types (alsa/seq_event.h)
		public const byte SND_SEQ_EVENT_NOTEON = 6;
		public const byte SND_SEQ_EVENT_NOTEOFF = 7;
		public const byte SND_SEQ_EVENT_CONTROLLER = 10;
		public const byte SND_SEQ_EVENT_PGMCHANGE = 11;

		/// <summary>
		/// Duplex opens the client for both input and output; non-blocking makes input calls return
		/// at once instead of waiting, which GetEvent relies on.
		/// </summary>
		const int SND_SEQ_OPEN_DUPLEX = 3;
		const int SND_SEQ_NONBLOCK = 1;
		/// <summary>
		/// Direct queue: the event is delivered at once instead of being scheduled on a queue; Send
		/// sets it before snd_seq_event_output_direct.
		/// </summary>
		const byte SND_SEQ_QUEUE_DIRECT = 253;

		/// <summary>
		/// snd_seq_event_t as ALSA lays it out (28 bytes): type, flags, tag, queue, time (8),
		/// source and dest addresses (client, port), then the data union, read here as a note
		/// (channel, note, velocity, off_velocity, duration) or a control (channel, 3 unused
		/// bytes, param, value).
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 28)]
		public struct snd_seq_event_t
		{
			/// <summary>
			/// Offsets must match ALSA's C layout exactly, since the marshaller copies these 28
			/// bytes in both directions. The data union starts at 16: note events use channel,
			/// note, velocity and off_velocity, and control events use channel, param at 20 and
			/// value at 24, so the two views share the same bytes.
			/// </summary>
			[FieldOffset(0)] public byte type;
			[FieldOffset(1)] public byte flags;
			[FieldOffset(2)] public byte tag;
			[FieldOffset(3)] public byte queue;
			[FieldOffset(4)] public uint time_tick;
			[FieldOffset(8)] public uint time_nsec;
			[FieldOffset(12)] public byte source_client;
			[FieldOffset(13)] public byte source_port;
			[FieldOffset(14)] public byte dest_client;
			[FieldOffset(15)] public byte dest_port;
			[FieldOffset(16)] public byte channel;
			[FieldOffset(17)] public byte note;
			[FieldOffset(18)] public byte velocity;
			[FieldOffset(19)] public byte off_velocity;
			[FieldOffset(20)] public uint param;
			[FieldOffset(24)] public int value;
		}

		/// <summary>
		/// Two bytes filled by snd_seq_parse_address; the callers widen them to int for the connect
		/// calls.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		struct snd_seq_addr_t
		{
			public byte client;
			public byte port;
		}

		[DllImport(lib)] static extern int snd_seq_open(out IntPtr handle, string name, int streams, int mode);
		[DllImport(lib)] static extern int snd_seq_close(IntPtr seq);
		[DllImport(lib)] static extern int snd_seq_set_client_name(IntPtr seq, string name);
		[DllImport(lib)] static extern int snd_seq_client_id(IntPtr seq);
		[DllImport(lib)] static extern int snd_seq_create_simple_port(IntPtr seq, string name, uint caps, uint type);
		[DllImport(lib)] static extern int snd_seq_client_info_malloc(out IntPtr info);
		[DllImport(lib)] static extern void snd_seq_client_info_free(IntPtr info);
		[DllImport(lib)] static extern void snd_seq_client_info_set_client(IntPtr info, int client);
		[DllImport(lib)] static extern int snd_seq_client_info_get_client(IntPtr info);
		[DllImport(lib)] static extern IntPtr snd_seq_client_info_get_name(IntPtr info);
		[DllImport(lib)] static extern int snd_seq_query_next_client(IntPtr seq, IntPtr info);
		[DllImport(lib)] static extern int snd_seq_port_info_malloc(out IntPtr info);
		[DllImport(lib)] static extern void snd_seq_port_info_free(IntPtr info);
		[DllImport(lib)] static extern void snd_seq_port_info_set_client(IntPtr info, int client);
		[DllImport(lib)] static extern void snd_seq_port_info_set_port(IntPtr info, int port);
		[DllImport(lib)] static extern int snd_seq_port_info_get_port(IntPtr info);
		[DllImport(lib)] static extern IntPtr snd_seq_port_info_get_name(IntPtr info);
		[DllImport(lib)] static extern uint snd_seq_port_info_get_capability(IntPtr info);
		[DllImport(lib)] static extern int snd_seq_query_next_port(IntPtr seq, IntPtr info);
		[DllImport(lib)] static extern int snd_seq_parse_address(IntPtr seq, out snd_seq_addr_t addr, string arg);
		[DllImport(lib)] static extern int snd_seq_connect_from(IntPtr seq, int myport, int src_client, int src_port);
		[DllImport(lib)] static extern int snd_seq_disconnect_from(IntPtr seq, int myport, int src_client, int src_port);
		[DllImport(lib)] static extern int snd_seq_event_input_pending(IntPtr seq, int fetch_sequencer);
		[DllImport(lib)] static extern int snd_seq_event_input(IntPtr seq, out IntPtr ev);
		[DllImport(lib)] static extern int snd_seq_event_output_direct(IntPtr seq, ref snd_seq_event_t ev);

		public class Port
		{
			public int Id;
			public string Name;
			public uint Caps;
		}

		public class Client
		{
			public int Id;
			public string Name;
			public List<Port> Ports = new List<Port>();
		}

		/// <summary>
		/// IntPtr.Zero means no client is open, and every public method tests it first. inport and
		/// outport hold the port numbers that snd_seq_create_simple_port returned. clientId is -1
		/// while closed.
		/// </summary>
		static IntPtr seq = IntPtr.Zero;
		static int inport, outport;
		static int clientId = -1;

		public static int ClientId { get { return clientId; } }

		/// <summary>
		/// Opens a non-blocking client with one input port and one output port. False when no
		/// sequencer can be opened (no /dev/snd, no libasound).
		/// </summary>
		public static bool Open(string name)
		{
			// Closing first means a second Open releases the previous client instead of
			// overwriting its handle.
			Close();
			try
			{
				IntPtr h;
				// "default" selects the default sequencer device; a negative return is an ALSA
				// error code, and seq stays zero.
				if (snd_seq_open(out h, "default", SND_SEQ_OPEN_DUPLEX, SND_SEQ_NONBLOCK) < 0)
					return false;
				seq = h;
				snd_seq_set_client_name(seq, name);
				clientId = snd_seq_client_id(seq);
				// The input port accepts writes and write subscriptions so devices can send to it,
				// and ConnectFrom subscribes it. The output port is readable, and Send uses it as
				// the source of outgoing events.
				inport = snd_seq_create_simple_port(seq, "Entrée", SND_SEQ_PORT_CAP_WRITE | SND_SEQ_PORT_CAP_SUBS_WRITE,
					SND_SEQ_PORT_TYPE_MIDI_GENERIC | SND_SEQ_PORT_TYPE_APPLICATION);
				outport = snd_seq_create_simple_port(seq, "Sortie", SND_SEQ_PORT_CAP_READ | SND_SEQ_PORT_CAP_SUBS_READ,
					SND_SEQ_PORT_TYPE_MIDI_GENERIC | SND_SEQ_PORT_TYPE_APPLICATION);
				return true;
			}
			catch (DllNotFoundException)
			{
				return false;
			}
			catch (EntryPointNotFoundException)
			{
				return false;
			}
		}

		public static void Close()
		{
			if (seq == IntPtr.Zero)
				return;
			snd_seq_close(seq);
			// Resetting the handle and id puts every other method back into its closed-state path.
			seq = IntPtr.Zero;
			clientId = -1;
		}

		public static List<Client> EnumClients()
		{
			List<Client> clients = new List<Client>();
			// Returns an empty list when no client is open.
			if (seq == IntPtr.Zero)
				return clients;

			IntPtr cinfo, pinfo;
			// Both info structs are reused for every client and port of the walk and freed only
			// after both loops end.
			snd_seq_client_info_malloc(out cinfo);
			snd_seq_port_info_malloc(out pinfo);
			// Starting at client -1 makes the first query return the lowest client; each query
			// advances to the next one and returns a negative value once there are no more.
			snd_seq_client_info_set_client(cinfo, -1);
			while (snd_seq_query_next_client(seq, cinfo) >= 0)
			{
				Client client = new Client();
				client.Id = snd_seq_client_info_get_client(cinfo);
				// PtrToStringAnsi copies the name out of the info struct into a managed string, so
				// the name stays valid after the struct is reused.
				client.Name = Marshal.PtrToStringAnsi(snd_seq_client_info_get_name(cinfo));
				// The port cursor is reset to this client and port -1 for each client, so the
				// inner walk restarts from that client's first port.
				snd_seq_port_info_set_client(pinfo, client.Id);
				snd_seq_port_info_set_port(pinfo, -1);
				while (snd_seq_query_next_port(seq, pinfo) >= 0)
				{
					Port port = new Port();
					port.Id = snd_seq_port_info_get_port(pinfo);
					port.Name = Marshal.PtrToStringAnsi(snd_seq_port_info_get_name(pinfo));
					port.Caps = snd_seq_port_info_get_capability(pinfo);
					client.Ports.Add(port);
				}
				clients.Add(client);
			}
			snd_seq_port_info_free(pinfo);
			snd_seq_client_info_free(cinfo);
			return clients;
		}

		/// <summary>
		/// Subscribes the input port to the port at address ("client:port").
		/// </summary>
		public static bool ConnectFrom(string address)
		{
			snd_seq_addr_t addr;
			// snd_seq_parse_address turns the text address into numeric client and port; a parse
			// failure returns false without touching subscriptions.
			if (seq == IntPtr.Zero || snd_seq_parse_address(seq, out addr, address) < 0)
				return false;
			return snd_seq_connect_from(seq, inport, addr.client, addr.port) >= 0;
		}

		public static bool DisconnectFrom(string address)
		{
			snd_seq_addr_t addr;
			if (seq == IntPtr.Zero || snd_seq_parse_address(seq, out addr, address) < 0)
				return false;
			return snd_seq_disconnect_from(seq, inport, addr.client, addr.port) >= 0;
		}

		/// <summary>
		/// Takes the next pending input event without waiting; false when there is none.
		/// </summary>
		public static bool GetEvent(out snd_seq_event_t ev)
		{
			ev = new snd_seq_event_t();
			// Passing 1 lets the pending count also pull events from the sequencer into the input
			// buffer; 0 or less means nothing to read, and ev stays zeroed.
			if (seq == IntPtr.Zero || snd_seq_event_input_pending(seq, 1) <= 0)
				return false;
			IntPtr p;
			// The returned pointer points into ALSA's input buffer, so the event is copied into a
			// managed struct before the next input call can reuse that memory.
			if (snd_seq_event_input(seq, out p) < 0)
				return false;
			ev = (snd_seq_event_t)Marshal.PtrToStructure(p, typeof(snd_seq_event_t));
			return true;
		}

		public static void SendControl(string address, byte channel, uint param, int value)
		{
			// The struct starts zeroed, so flags, time and the unused union bytes go out as 0.
			snd_seq_event_t ev = new snd_seq_event_t();
			ev.type = SND_SEQ_EVENT_CONTROLLER;
			ev.channel = channel;
			ev.param = param;
			ev.value = value;
			Send(address, ref ev);
		}

		/// <summary>
		/// A note on with the velocity, or a note off when the velocity is 0.
		/// </summary>
		public static void SendNote(string address, byte channel, byte note, byte velocity)
		{
			snd_seq_event_t ev = new snd_seq_event_t();
			// A velocity of 0 sends a note-off instead of a note-on; for example, SendNote(addr,
			// 0, 60, 0) sends NOTEOFF for note 60 with velocity 0.
			ev.type = velocity > 0 ? SND_SEQ_EVENT_NOTEON : SND_SEQ_EVENT_NOTEOFF;
			ev.channel = channel;
			ev.note = note;
			ev.velocity = velocity;
			Send(address, ref ev);
		}

		static void Send(string address, ref snd_seq_event_t ev)
		{
			snd_seq_addr_t addr;
			// An unparsable address or a closed client drops the event silently.
			if (seq == IntPtr.Zero || snd_seq_parse_address(seq, out addr, address) < 0)
				return;
			// Direct delivery needs the direct queue. The source port is the output port, and the
			// destination comes from the parsed address.
			ev.queue = SND_SEQ_QUEUE_DIRECT;
			ev.source_port = (byte)outport;
			ev.dest_client = addr.client;
			ev.dest_port = addr.port;
			snd_seq_event_output_direct(seq, ref ev);
		}
	}
}
