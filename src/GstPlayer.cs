using System;
using System.Runtime.InteropServices;

namespace DMX2
{
	/// <summary>
	/// Lecteur audio: un element playbin de GStreamer, appele par P/Invoke dans les bibliotheques
	/// de Debian (libgstreamer-1.0, libgobject-2.0, libglib-2.0). Aucun appel variadique: les
	/// proprietes passent par g_object_set_property avec une GValue.
	/// </summary>
	class GstPlayer
	{
		const string LibGst = "libgstreamer-1.0.so.0";
		const string LibGObject = "libgobject-2.0.so.0";
		const string LibGLib = "libglib-2.0.so.0";

		// GstState
		const int GST_STATE_NULL = 1;
		const int GST_STATE_PAUSED = 3;
		const int GST_STATE_PLAYING = 4;
		// GstFormat
		const int GST_FORMAT_TIME = 3;
		// GstSeekFlags: FLUSH | ACCURATE
		const int GST_SEEK_FLAGS = 1 | 2;
		// GstMessageType
		const int GST_MESSAGE_EOS = 1 << 0;
		const int GST_MESSAGE_ERROR = 1 << 1;
		// Types fondamentaux de GLib (G_TYPE_MAKE_FUNDAMENTAL(n) = n << 2)
		static readonly IntPtr G_TYPE_DOUBLE = new IntPtr (15 << 2);
		static readonly IntPtr G_TYPE_STRING = new IntPtr (16 << 2);
		// sizeof(GValue) sur une machine 64 bits: un GType et deux unions de 8 octets
		const int GVALUE_SIZE = 24;

		[DllImport(LibGst)] static extern void gst_init (IntPtr argc, IntPtr argv);
		[DllImport(LibGst)] static extern IntPtr gst_element_factory_make (string factoryname, string name);
		[DllImport(LibGst)] static extern int gst_element_set_state (IntPtr element, int state);
		[DllImport(LibGst)] static extern int gst_element_get_state (IntPtr element, out int state, out int pending, ulong timeout);
		[DllImport(LibGst)] static extern bool gst_element_query_position (IntPtr element, int format, out long cur);
		[DllImport(LibGst)] static extern bool gst_element_query_duration (IntPtr element, int format, out long duration);
		[DllImport(LibGst)] static extern bool gst_element_seek_simple (IntPtr element, int format, int seek_flags, long seek_pos);
		[DllImport(LibGst)] static extern IntPtr gst_element_get_bus (IntPtr element);
		[DllImport(LibGst)] static extern IntPtr gst_bus_pop_filtered (IntPtr bus, int types);
		[DllImport(LibGst)] static extern void gst_mini_object_unref (IntPtr mini_object);
		[DllImport(LibGst)] static extern IntPtr gst_filename_to_uri (string filename, IntPtr error);

		[DllImport(LibGObject)] static extern IntPtr g_value_init (IntPtr value, IntPtr g_type);
		[DllImport(LibGObject)] static extern void g_value_set_double (IntPtr value, double v_double);
		[DllImport(LibGObject)] static extern void g_value_set_string (IntPtr value, string v_string);
		[DllImport(LibGObject)] static extern void g_value_unset (IntPtr value);
		[DllImport(LibGObject)] static extern void g_object_set_property (IntPtr obj, string property_name, IntPtr value);

		[DllImport(LibGLib)] static extern void g_free (IntPtr mem);

		static bool initialise = false;

		IntPtr playbin, bus;

		public GstPlayer ()
		{
			lock (typeof(GstPlayer)) {
				if (!initialise) {
					gst_init (IntPtr.Zero, IntPtr.Zero);
					initialise = true;
				}
			}
			playbin = gst_element_factory_make ("playbin", null);
			if (playbin == IntPtr.Zero)
				throw new InvalidOperationException ("GStreamer: playbin indisponible");
			bus = gst_element_get_bus (playbin);
		}

		static void SetProperty (IntPtr obj, string name, IntPtr type, Action<IntPtr> set)
		{
			IntPtr val = Marshal.AllocHGlobal (GVALUE_SIZE);
			try {
				for (int i = 0; i < GVALUE_SIZE; i++)
					Marshal.WriteByte (val, i, 0);
				g_value_init (val, type);
				set (val);
				g_object_set_property (obj, name, val);
				g_value_unset (val);
			} finally {
				Marshal.FreeHGlobal (val);
			}
		}

		/// <summary>
		/// Arrete tout et charge le fichier, puis attend (2 s au plus) qu'il soit pret en pause,
		/// pour que la duree soit connue et que les deplacements fonctionnent.
		/// </summary>
		public void Charge (string path)
		{
			gst_element_set_state (playbin, GST_STATE_NULL);
			IntPtr uri = gst_filename_to_uri (path, IntPtr.Zero);
			if (uri == IntPtr.Zero)
				return;
			string suri = Marshal.PtrToStringAnsi (uri);
			g_free (uri);
			SetProperty (playbin, "uri", G_TYPE_STRING, v => g_value_set_string (v, suri));
			Pause ();
			// Le passage en pause echoue parfois sans message d'erreur (vu sur une machine sans
			// carte son); un second essai depuis NULL reussit.
			if (!AttenteEtat ()) {
				gst_element_set_state (playbin, GST_STATE_NULL);
				Pause ();
				AttenteEtat ();
			}
		}

		/// <summary>Faux si le dernier changement d'etat a echoue (GST_STATE_CHANGE_FAILURE).</summary>
		bool AttenteEtat ()
		{
			int state, pending;
			return gst_element_get_state (playbin, out state, out pending, 2000000000UL) != 0;
		}

		public void Decharge ()
		{
			gst_element_set_state (playbin, GST_STATE_NULL);
		}

		public void Play ()
		{
			gst_element_set_state (playbin, GST_STATE_PLAYING);
		}

		public void Pause ()
		{
			gst_element_set_state (playbin, GST_STATE_PAUSED);
		}

		/// <summary>Volume lineaire: 1.0 pour 100 %.</summary>
		public double Volume {
			set { SetProperty (playbin, "volume", G_TYPE_DOUBLE, v => g_value_set_double (v, value)); }
		}

		/// <summary>Position en cours; null quand GStreamer ne la connait pas.</summary>
		public TimeSpan? Position {
			get {
				long cur;
				if (gst_element_query_position (playbin, GST_FORMAT_TIME, out cur) && cur >= 0)
					return TimeSpan.FromTicks (cur / 100);
				return null;
			}
		}

		public TimeSpan? Duree {
			get {
				long dur;
				if (gst_element_query_duration (playbin, GST_FORMAT_TIME, out dur) && dur >= 0)
					return TimeSpan.FromTicks (dur / 100);
				return null;
			}
		}

		public void Seek (TimeSpan pos)
		{
			AttenteEtat ();
			gst_element_seek_simple (playbin, GST_FORMAT_TIME, GST_SEEK_FLAGS, pos.Ticks * 100);
		}

		/// <summary>
		/// Vide le bus: vrai si la fin du fichier (ou une erreur) y a ete annoncee.
		/// </summary>
		public bool FinAtteinte ()
		{
			bool fin = false;
			IntPtr msg;
			while ((msg = gst_bus_pop_filtered (bus, GST_MESSAGE_EOS | GST_MESSAGE_ERROR)) != IntPtr.Zero) {
				gst_mini_object_unref (msg);
				fin = true;
			}
			return fin;
		}
	}
}
