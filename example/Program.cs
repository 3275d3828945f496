using System;
using System.IO;
using FENRALIX;

// Opens the licence file named on the command line (a new one becomes a 30-day
// demo) and prints its status: Example.exe FILE [PASSWORD]
class Program
{
	static int Main( string[] args )
	{
		if (args.Length < 1)
		{
			Console.WriteLine( "usage: Example.exe FILE [PASSWORD]" );
			return 2;
		}

		bool isNew = !File.Exists( args[0] );
		LFile lfile = new LFile();
		lfile.LFPassword = (args.Length > 1) ? args[1] : "";
		lfile.LFOpenFlags = SKLFOPENFLAGS.CREATE;
		lfile.LFName = args[0];

		if (!lfile.IsLFOpen)
		{
			Console.WriteLine( "LastErrorNumber: {0}", lfile.LastErrorNumber );
			return 1;
		}

		if (isNew)
		{
			lfile.ExpireMode = "D";
			lfile.ExpireDateSoft = DateTime.Today.AddDays( 30 ).ToString( "MM/dd/yyyy" );
		}

		Console.WriteLine( "ExpireMode: {0}", lfile.ExpireMode );
		Console.WriteLine( "IsDemo: {0}", lfile.IsDemo );
		Console.WriteLine( "IsExpired: {0}", lfile.IsExpired );
		Console.WriteLine( "DaysLeft: {0}", lfile.DaysLeft );
		lfile.LFClose();
		return 0;
	}
}
