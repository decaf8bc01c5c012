/*
 * Abstract GTK container that each sequencer's panel derives from, with every subclass
 * implementing Update.
 */
namespace DMX2
{
	public abstract class SequenceurUI : Gtk.Bin
	{
		protected SequenceurUI (Sequenceur s)
		{
		}

		public abstract void Update (bool full);
	}
}
