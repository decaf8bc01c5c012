using System;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior (DisableTestParallelization = true)]

namespace DMX2.Tests
{
	static class Outils
	{
		static bool gtk;

		public static void InitGtk ()
		{
			if (!gtk)
				Gtk.Application.Init ();
			gtk = true;
		}

		/// <summary>
		/// Attend que la condition soit vraie (la boucle de la conduite tourne toutes les 10 ms).
		/// </summary>
		public static bool Attendre (Func<bool> condition, int ms = 2000)
		{
			DateTime fin = DateTime.Now.AddMilliseconds (ms);
			while (!condition ()) {
				if (DateTime.Now > fin)
					return false;
				Thread.Sleep (10);
			}
			return true;
		}
	}
}
