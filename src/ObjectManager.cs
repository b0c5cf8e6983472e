namespace GtkSharp.GmimeSharp {

	public class ObjectManager {

		static bool initialized = false;

		/// <summary>
		/// Registers each wrapper class against its native GType, once, so that
		/// GLib.Object.GetObject gives the right class for a native handle.
		/// </summary>
		public static void Initialize ()
		{
			if (initialized)
				return;
			initialized = true;
			GLib.GType.Register (GMime.ContentType.GType, typeof (GMime.ContentType));
			GLib.GType.Register (GMime.ContentDisposition.GType, typeof (GMime.ContentDisposition));
		}
	}
}
