/*
 * Manages which ALSA sequencer MIDI ports the current Conduite listens to, and edits its MIDI
 * paging and feedback options. The upper list shows readable ports as "client:port" strings that
 * are not yet known. The lower list holds the known MidiDev objects and renders their text through
 * RenderMidiDev. Activating or deactivating calls ConnectDevice or DisconnectDevice and then
 * rebuilds both lists. A 500 ms timer also rebuilds them whenever GuiRefreshFlag is set, and the
 * timer is removed when the dialog is destroyed. The option widgets write straight to
 * Conduite.Courante.Midi, and the unpaginated channel is held there zero-based while it is shown
 * one-based.
 */
using System;
using Gtk;

namespace DMX2
{
	
	
	public partial class GestionMidiUI : Gtk.Dialog
	{
		/// <summary>
		/// Model for listDetect, with one string column holding the ALSA names.
		/// </summary>
		ListStore lsDetect;
		ListStore lsKnown;
		/// <summary>
		/// GLib source id of the refresh timeout; 0 means there is none to remove.
		/// </summary>
		uint timer;
		
		public GestionMidiUI ()
		{
			// Must come first, because every widget field is null until Build creates it.
			this.Build ();
			
			//initialise les ListStores
			lsDetect = new ListStore (typeof(string));
			lsKnown = new ListStore (typeof(MidiEventProvider.MidiDev));
			
			// Nom
			TreeViewColumn col1 = new Gtk.TreeViewColumn();
			CellRendererText colcr1 = new Gtk.CellRendererText ();
			col1.Title = "Interfaces";
			col1.PackStart (colcr1, true);
			col1.AddAttribute (colcr1, "text", 0);
			listDetect.AppendColumn(col1);	
			
			// Nom
			TreeViewColumn col2 = new Gtk.TreeViewColumn();
			CellRendererText colcr2 = new Gtk.CellRendererText ();
			col2.Title = "Interfaces";
			col2.PackStart (colcr2, true);
			// Rows of lsKnown hold objects rather than text, so the text is computed per row by
			// RenderMidiDev.
			col2.SetCellDataFunc (colcr2, RenderMidiDev);
			listKnown.AppendColumn (col2);
			
			//assigne les listStores aux listes
			listDetect.Model = lsDetect;
			listKnown.Model = lsKnown;			
			
			//remplit les listes
			FillLsDetect();
			FillLsKnown();
			
			// Refresh returns true, so GLib keeps calling it every 500 ms until the source is
			// removed.
			timer=GLib.Timeout.Add (500, new GLib.TimeoutHandler(this.Refresh));
			this.Destroyed+=HandleDestroyed;
			
			// gestion des options
			
			spinNbPage.Value = (double) Conduite.Courante.Midi.Maxpage;
			if (Conduite.Courante.Midi.UnpaginatedChannels.Count == 0)
			{
				spinUPCh.Sensitive = false;
				chkPg.Active = false;
			}
			else
			{
				spinUPCh.Sensitive = true;
				// Shows the first stored channel one-based, so a stored 9 appears as 10; the value
				// change and the toggle of chkPg both clear the list and add the value again, so
				// only that one channel remains.
				spinUPCh.Value = (double) Conduite.Courante.Midi.UnpaginatedChannels[0] + 1;
				chkPg.Active = true;
			}
		}
		
		void HandleDestroyed (object sender, EventArgs e)
		{
			// Stops the timer so that Refresh cannot run against a destroyed dialog.
			if (timer != 0) GLib.Source.Remove(timer);
		}
		
		bool Refresh()
		{
			if (Conduite.Courante.Midi.GuiRefreshFlag)
			{
				FillLsDetect();
				FillLsKnown();
			}
			return true;
		}
		
		void RenderMidiDev(TreeViewColumn tree_column, CellRenderer cell, TreeModel tree_model, TreeIter iter)
		{
			// The cell shows, for example, "Name (2 connectés)", or "Name (Déconnecté)" when the
			// device has no connected ports.
			MidiEventProvider.MidiDev mdev = tree_model.GetValue (iter, 0) as MidiEventProvider.MidiDev;
			(cell as Gtk.CellRendererText).Text = (mdev.ConnectedPorts.Count > 0)? string.Format ("{0} ({1} connectés)", mdev.Name, mdev.ConnectedPorts.Count): string.Format("{0} (Déconnecté)", mdev.Name);
		}
		
		void FillLsDetect()
		{
			// The list is emptied and rebuilt from the current ALSA state on every call.
			lsDetect.Clear();
			
			foreach(AlsaSeqLib.Client client in AlsaSeqLib.EnumClients())
			{	
				// Skips this program's own sequencer client, so it never lists its own ports.
				if ((client.Id == AlsaSeqLib.ClientId) ||
					(client.Id == 0) || // Alsa Sequencer
					(client.Id == 14) ) // Timer Info
					continue;
				
				foreach (AlsaSeqLib.Port port in client.Ports)
				{		
					// A port that can be read can send events to us.
					if ((port.Caps & AlsaSeqLib.SND_SEQ_PORT_CAP_READ) != 0) //lisible
					{
						// The "client:port" name is the key used by IsKnownDevice here and by
						// ConnectDevice in OnBtnActivClicked.
						string alsaName = client.Name + ":" + port.Name;
						if (Conduite.Courante.Midi.IsKnownDevice (alsaName) == false)
							lsDetect.AppendValues (alsaName);
					}
				}
			}
		}
		
		void FillLsKnown()
		{
			lsKnown.Clear();

			foreach(MidiEventProvider.MidiDev device in Conduite.Courante.Midi.KnownDevices)
			{	
				lsKnown.AppendValues (device);
			}
		}
		
		// signaux
		protected void OnButtonCloseClicked (object sender, System.EventArgs e)
		{
			Destroy();
		}

		protected void OnListDetectCursorChanged (object sender, System.EventArgs e)
		{
			// Activation is possible only while an available port is selected.
			btnActiv.Sensitive = listDetect.Selection.CountSelectedRows() > 0;
		}

		protected void OnListKnownCursorChanged (object sender, System.EventArgs e)
		{
			//interdire la désactivation du device MIdi
			bool isSensitive = (listKnown.Selection.CountSelectedRows() > 0);
			// Deactivation and the feedback option both need a selected known device.
			btnDesactiv.Sensitive = isSensitive;			
			chkFB.Sensitive = isSensitive;
			
			TreeIter iter;
			if (!listKnown.Selection.GetSelected (out iter))
				return;
			
			MidiEventProvider.MidiDev dev = lsKnown.GetValue (iter, 0) as MidiEventProvider.MidiDev;
			// Setting Active fires OnChkFBToggled when the state changes, which writes the same
			// flag back and refreshes feedback for this device.
			chkFB.Active = dev.HasFeedback;
		}

		protected void OnBtnActivClicked (object sender, System.EventArgs e)
		{
			TreeIter iter;
			
			if (!listDetect.Selection.GetSelected (out iter))
				return;
			
			string alsaName = lsDetect.GetValue (iter, 0) as string;
			// Both lists are rebuilt afterwards, so the connected port leaves the upper list and
			// appears in the lower one.
			Conduite.Courante.Midi.ConnectDevice (alsaName);
			FillLsDetect();
			FillLsKnown();
		}

		protected void OnBtnDesactivClicked (object sender, System.EventArgs e)
		{
			TreeIter iter;
			
			if (!listKnown.Selection.GetSelected (out iter))
				return;
			
			MidiEventProvider.MidiDev dev = lsKnown.GetValue (iter, 0) as MidiEventProvider.MidiDev;
			Conduite.Courante.Midi.DisconnectDevice (dev);
			FillLsDetect();
			FillLsKnown();
		}

		protected void OnChkFBToggled (object sender, System.EventArgs e)
		{
			TreeIter iter;
			
			if (!listKnown.Selection.GetSelected (out iter))
				return;
			
			MidiEventProvider.MidiDev dev = lsKnown.GetValue (iter, 0) as MidiEventProvider.MidiDev;
			dev.HasFeedback = chkFB.Active;
			// Feedback is refreshed by device name right after the flag changes.
			Conduite.Courante.Midi.RefreshFeedback (dev.Name);
		}

		protected void OnSpinNbPageValueChanged (object sender, System.EventArgs e)
		{
			// The spin range of 1–99 keeps the unsigned cast non-negative.
			Conduite.Courante.Midi.Maxpage = (uint) spinNbPage.ValueAsInt;
		}

		protected void OnSpinUPChValueChanged (object sender, System.EventArgs e)
		{
			// The list is cleared first, so it holds at most one channel.
			Conduite.Courante.Midi.UnpaginatedChannels.Clear();
			
			if (spinUPCh.ValueAsInt == 0) return;
				
			// Converts the one-based display to zero-based storage: 1 becomes 0 and 16 becomes 15.
			Conduite.Courante.Midi.UnpaginatedChannels.Add ( (byte) (spinUPCh.ValueAsInt - 1));
		}

		protected void OnChkPgToggled (object sender, System.EventArgs e)
		{
			// Unchecking leaves no unpaginated channel; checking stores the channel currently
			// shown in spinUPCh.
			Conduite.Courante.Midi.UnpaginatedChannels.Clear();
			
			if (!chkPg.Active)
			{
				spinUPCh.Sensitive = false;
				return;
			}
			

			spinUPCh.Sensitive = true;
			Conduite.Courante.Midi.UnpaginatedChannels.Add ( (byte) (spinUPCh.ValueAsInt - 1));
		}
	}
}
