// Example: parses a Content-Type and a Content-Disposition value and finds the best charset for a text.
// Usage: Example.exe CONTENT-TYPE CONTENT-DISPOSITION TEXT
using System;
using GMime;

class Program {
	static int Main (string[] args)
	{
		// Exactly three arguments are needed; any other count prints the usage line and returns 2
		// before anything is parsed, while the normal path returns 0.
		if (args.Length != 3) {
			Console.Error.WriteLine ("usage: Example.exe CONTENT-TYPE CONTENT-DISPOSITION TEXT");
			return 2;
		}
		// Each argument is parsed straight into its object, and the lines after it only read back
		// what that parse found.
		var type = new ContentType (args[0]);
		Console.WriteLine ("media type: {0}/{1}", type.MediaType, type.MediaSubtype);
		Console.WriteLine ("charset: {0}", type.GetParameter ("charset"));
		Console.WriteLine ("text/*: {0}", type.IsType ("text", "*"));

		var disposition = new ContentDisposition (args[1]);
		Console.WriteLine ("disposition: {0}", disposition.Disposition);
		Console.WriteLine ("attachment: {0}", disposition.IsAttachment);
		Console.WriteLine ("filename: {0}", disposition.GetParameter ("filename"));
		Console.WriteLine ("Content-Disposition: {0}", disposition.ToString (true));

		string best = Charset.Best (args[2]);
		Console.WriteLine ("best charset: {0}", best);
		// Passes the charset name that Best just chose back to a fresh Charset instance, reporting
		// whether that name can encode the same text.
		Console.WriteLine ("can encode in {0}: {1}", best, new Charset ().CanEncode (best, args[2]));
		return 0;
	}
}
