/*
 * Tests for the ContentType and ContentDisposition wrappers: parsing, fallback defaults, editing,
 * wildcard matching, serialising and folding, moving parameter lists between objects, and wrapping
 * native handles. The two native constructors are imported directly so that raw handles can be
 * made without the managed constructors. The subclasses check which constructors a derived class
 * may use.
 */
using System;
using System.Runtime.InteropServices;
using GMime;
using Xunit;

public class ContentTests {
	/// <summary>
	/// The returned handles go to GLib.Object.GetObject or to the IntPtr constructors.
	/// </summary>
	[DllImport ("gmime")]
	static extern IntPtr g_mime_content_type_new_from_string (string str);
	[DllImport ("gmime")]
	static extern IntPtr g_mime_content_disposition_new_from_string (string str);

	/// <summary>
	/// Only the parameterless constructor is expected to work; the string one throws. NativeType
	/// exposes the protected LookupGType result.
	/// </summary>
	class MyDisposition : ContentDisposition {
		public MyDisposition () {}
		public MyDisposition (string str) : base (str) {}
		public GLib.GType NativeType => LookupGType ();
	}

	class MyContentType : ContentType {
		public MyContentType (string str) : base (str) {}
	}

	[Fact]
	public void ParsesContentType ()
	{
		// Leading spaces are dropped and the type's case is kept. Parameter names match in any
		// case, quoted values lose their escapes, and ToString gives only type/subtype.
		var ct = new ContentType (" Text/HTML ; charset = \"utf-8\"; format=\"a \\\"b\\\"\"");
		Assert.Equal ("Text", ct.MediaType);
		Assert.Equal ("HTML", ct.MediaSubtype);
		Assert.Equal ("utf-8", ct.GetParameter ("CHARSET"));
		Assert.Equal ("a \"b\"", ct.GetParameter ("format"));
		Assert.Equal ("Text/HTML", ct.ToString ());
	}

	[Fact]
	public void ContentTypeWithoutTypeSubtypeIsTextPlain ()
	{
		// An empty value, a missing subtype or a missing type all fall back to text/plain, yet any
		// parameters are still parsed.
		foreach (var value in new[] { "", "text", "text/; charset=x", "/html" }) {
			var ct = new ContentType (value);
			Assert.Equal ("text/plain", ct.ToString ());
		}
		Assert.Equal ("x", new ContentType ("text/; charset=x").GetParameter ("charset"));
	}

	[Fact]
	public void BuildsAndEditsContentType ()
	{
		var ct = new ContentType ("text", "plain");
		ct.MediaType = "image";
		ct.MediaSubtype = "png";
		// A name that differs only in case replaces the earlier value.
		ct.SetParameter ("name", "a.png");
		ct.SetParameter ("NAME", "b.png");
		Assert.Equal ("image/png", ct.ToString ());
		Assert.Equal ("b.png", ct.GetParameter ("name"));
		Assert.Null (ct.GetParameter ("charset"));
	}

	[Fact]
	public void MatchesContentType ()
	{
		var ct = new ContentType ("Text/HTML");
		Assert.True (ct.IsType ("text", "html"));
		// "*" matches either part, and matching ignores case.
		Assert.True (ct.IsType ("text", "*"));
		Assert.True (ct.IsType ("*", "*"));
		Assert.False (ct.IsType ("text", "plain"));
		Assert.False (ct.IsType ("image", "*"));
	}

	[Fact]
	public void ParsesDisposition ()
	{
		var cd = new ContentDisposition ("inline; filename=\"a b.txt\"; size=10");
		Assert.Equal ("inline", cd.Disposition);
		Assert.Equal ("a b.txt", cd.GetParameter ("FileName"));
		Assert.Null (cd.GetParameter ("creation-date"));
		Assert.False (cd.IsAttachment);
		Assert.True (new ContentDisposition ("ATTACHMENT").IsAttachment);
		// An empty disposition string counts as an attachment.
		Assert.True (new ContentDisposition ("").IsAttachment);
	}

	[Fact]
	public void BuildsAndWritesDisposition ()
	{
		var cd = new ContentDisposition ();
		Assert.True (cd.IsAttachment);
		cd.Disposition = "inline";
		cd.SetParameter ("filename", "my \"report\".pdf");
		cd.SetParameter ("size", "10");
		// Values with spaces or quotes are quoted with escaped inner quotes, while "10" stays
		// bare. Parsing the output gets the original value back.
		Assert.Equal ("inline; filename=\"my \\\"report\\\".pdf\"; size=10", cd.ToString (false));
		Assert.Equal ("my \"report\".pdf", new ContentDisposition (cd.ToString (false)).GetParameter ("filename"));
	}

	[Fact]
	public void FoldsLongDisposition ()
	{
		// The unfolded form is "attachment" plus six "; nameN=" parts, each 28 characters, so 31 +
		// 168 = 199 characters with the header name. That exceeds 78 and forces folding.
		var cd = new ContentDisposition ();
		for (int i = 0; i < 6; i++)
			cd.SetParameter ("name" + i, new string ('x', 20));
		string folded = cd.ToString (true);
		// The header name is prepended because the 78-column limit counts from the start of the
		// header line.
		string[] lines = ("Content-Disposition: " + folded).Split ('\n');
		Assert.True (lines.Length > 1);
		foreach (var line in lines)
			Assert.True (line.Length <= 78, line);
		for (int i = 0; i < lines.Length - 1; i++)
			Assert.EndsWith (";", lines[i]);
		// Folding only turns "; " into ";\n\t".
		Assert.Equal (cd.ToString (false), folded.Replace (";\n\t", "; "));
		Assert.DoesNotContain ("\n", cd.ToString (false));
	}

	[Fact]
	public void MovesAndClearsParams ()
	{
		var from = new ContentType ("text/plain; charset=utf-8; format=flowed");
		var to = new ContentType ("text", "html");
		// The values must stay readable through the target after the source's list is set to null.
		to.Params = from.Params;
		from.Params = null;
		Assert.Null (from.Params);
		Assert.Null (from.GetParameter ("charset"));
		Assert.Equal ("utf-8", to.GetParameter ("charset"));
		Assert.Equal ("flowed", to.GetParameter ("format"));

		var cd = new ContentDisposition ();
		cd.Params = to.Params;
		// Parameters keep the order in which they were added when written.
		Assert.Equal ("attachment; charset=utf-8; format=flowed", cd.ToString (false));
		cd.Params = null;
		Assert.Null (cd.Params);
		Assert.Equal ("attachment", cd.ToString (false));
	}

	[Fact]
	public void WrapsNativeObjects ()
	{
		// The true argument hands over the fresh native reference. GetObject is expected to return
		// the registered wrapper classes.
		var ct = GLib.Object.GetObject (g_mime_content_type_new_from_string ("text/html"), true);
		Assert.IsType<ContentType> (ct);
		Assert.Equal ("text/html", ct.ToString ());
		var cd = GLib.Object.GetObject (g_mime_content_disposition_new_from_string ("inline"), true);
		Assert.Equal ("inline", Assert.IsType<ContentDisposition> (cd).Disposition);

		Assert.Equal ("text/plain", new ContentType (g_mime_content_type_new_from_string ("text/plain")).ToString ());
		Assert.True (new ContentDisposition (g_mime_content_disposition_new_from_string ("attachment")).IsAttachment);
	}

	[Fact]
	public void SubclassesGetTheirOwnNativeObject ()
	{
		// The subclass gets a native object of its own, distinct GType, and GetObject on that
		// handle returns this same managed instance.
		var cd = new MyDisposition ();
		Assert.NotEqual (IntPtr.Zero, cd.Handle);
		Assert.NotEqual (ContentDisposition.GType, cd.NativeType);
		Assert.Same (cd, GLib.Object.GetObject (cd.Handle));
		Assert.True (cd.IsAttachment);
		cd.SetParameter ("filename", "a.txt");
		Assert.Equal ("attachment; filename=a.txt", cd.ToString (false));

		Assert.Throws<InvalidOperationException> (() => new MyDisposition ("inline"));
		Assert.Throws<InvalidOperationException> (() => new MyContentType ("text/plain"));
	}
}
