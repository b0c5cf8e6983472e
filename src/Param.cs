namespace GMime {
	using System;

	/// <summary>
	/// The first node of a native parameter list; the list stays owned by the content type or
	/// disposition that holds it.
	/// </summary>
	public class Param : GLib.Opaque {
		public Param(IntPtr raw) : base(raw) {}
	}
}
