/*
 * Tests for the Charset wrapper, covering charset name canonicalisation and lookup tables,
 * choosing the smallest charset that can hold a string, and checking whether text fits a named
 * charset. The checks also cover a Charset instance that takes its input in pieces and the table
 * shutdown and re-init pair. Each expected name is a literal, so a change in the native tables
 * shows up here as a failed assertion.
 */
using System;
using GMime;
using Xunit;

public class CharsetTests {
	[Fact]
	public void NamesCharsets ()
	{
		Assert.Equal ("iso-8859-1", Charset.CanonName ("iso8859_1"));
		Assert.Equal ("iso-8859-1", Charset.CanonName ("ISO_8859-1"));
		Assert.Equal ("iso-8859-1", Charset.CanonName ("latin1"));
		Assert.Equal ("windows-1252", Charset.CanonName ("cp1252"));
		Assert.Equal ("utf-8", Charset.CanonName ("UTF8"));
		Assert.Equal ("us-ascii", Charset.CanonName ("ANSI_X3.4-1968"));
		Assert.Equal ("x-unknown", Charset.CanonName ("X-Unknown"));
		Assert.Equal ("cp949", Charset.IconvName ("KS_C_5601-1987"));
		Assert.Equal ("iso-8859-2", Charset.IconvName ("iso8859-2"));
		Assert.Equal ("windows-1252", Charset.IsoToWindows ("ISO-8859-1"));
		Assert.Equal ("windows-1251", Charset.IsoToWindows ("iso-8859-5"));
		Assert.Equal ("utf-8", Charset.IsoToWindows ("utf-8"));
		Assert.Equal ("ja", Charset.Language ("Shift_JIS"));
		Assert.Equal ("ru", Charset.Language ("koi8-r"));
		Assert.Null (Charset.Language ("utf-8"));
#pragma warning disable 612
		// CS0612 is the warning for members marked Obsolete without a message, so Name and
		// LocaleName are obsolete. The locale name is expected to already be in canonical form.
		Assert.Equal ("shift_jis", Charset.Name ("sjis"));
		Assert.Equal (Charset.CanonName (Charset.LocaleName ()), Charset.LocaleName ());
#pragma warning restore 612
		// After MapShutdown, lookups are still expected to resolve, and MapInit is called again
		// before the next check.
		Charset.MapShutdown ();
		Assert.Equal ("iso-8859-1", Charset.CanonName ("latin1"));
		Charset.MapInit ();
		Assert.Equal ("us-ascii", Charset.CanonName ("ascii"));
	}

	[Fact]
	public void FindsBestCharset ()
	{
		Assert.Equal ("us-ascii", Charset.Best ("plain text"));
		Assert.Equal ("iso-8859-1", Charset.Best ("café"));
		Assert.Equal ("iso-8859-2", Charset.Best ("Łódź"));
		Assert.Equal ("koi8-r", Charset.Best ("Привет"));
		Assert.Equal ("iso-8859-7", Charset.Best ("Καλημέρα"));
		Assert.Equal ("iso-2022-jp", Charset.Best ("日本語"));
		Assert.Equal ("utf-8", Charset.Best ("Привет ไทย"));

		// Init comes before any Step. Splitting "Привет, café" over two Step calls must give the
		// same pick as Best on the whole string, and the test expects Level 2 for this input.
		var state = new Charset ();
		state.Init ();
		state.Step ("Прив");
		state.Step ("ет, café");
		Assert.Equal (Charset.Best ("Привет, café"), state.BestName ());
		Assert.Equal (2u, state.Level);
		// A zero handle is expected to give back the shared Charset.Zero value.
		Assert.Equal (Charset.Zero, Charset.New (IntPtr.Zero));
	}

	[Fact]
	public void TellsWhetherTextFitsCharset ()
	{
		var state = new Charset ();
		// CanEncode accepts an alias such as "latin1". For the unknown "x-unknown", plain ASCII
		// passes and "café" does not.
		Assert.True (state.CanEncode ("latin1", "café"));
		Assert.False (state.CanEncode ("iso-8859-1", "Привет"));
		Assert.True (state.CanEncode ("utf-8", "Привет"));
		Assert.True (state.CanEncode ("iso-8859-5", "Привет"));
		Assert.False (state.CanEncode ("us-ascii", "café"));
		Assert.True (state.CanEncode ("x-unknown", "plain"));
		Assert.False (state.CanEncode ("x-unknown", "café"));
	}
}
