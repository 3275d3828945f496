/*
 * Tests LFile through its own public members against licence files created in a per-test temporary
 * directory. xUnit builds a new instance for each test, so the constructor makes a fresh directory
 * and Dispose deletes it recursively, along with every licence and semaphore file written there.
 * Most tests go through Open, which sets the password and CREATE before assigning LFName, because
 * assigning LFName is what opens the file. Timer tests wait on events for many seconds. The
 * trigger-dialog tests swap the process's standard input through libc calls, so they depend on a
 * Unix-like system.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms.Design;
using FENRALIX;
using Xunit;

// Each feature of LFile, through LFile itself, on licence files it makes with the PPP stand-in.
public class LFileTests : IDisposable
{
	/// <summary>
	/// A GUID in "N" form (32 hex digits, no hyphens) gives each test its own directory, so files
	/// from other tests never collide.
	/// </summary>
	readonly string dir = Path.Combine( Path.GetTempPath(), Guid.NewGuid().ToString( "N" ) );

	public LFileTests() { Directory.CreateDirectory( dir ); }

	public void Dispose() { Directory.Delete( dir, true ); }

	string PathOf( string name ) { return Path.Combine( dir, name ); }

	/// <summary>
	/// Formats today plus an offset in the month/day/year text the date properties take; for
	/// example, Date(-1) is yesterday and Date(10) is ten days ahead.
	/// </summary>
	static string Date( int days ) { return DateTime.Today.AddDays( days ).ToString( "MM/dd/yyyy" ); }

	LFile Open( string name )
	{
		// Properties in the initializer are set before LFName, so the open that LFName triggers
		// sees the password and CREATE, and a missing file is created.
		LFile lfile = new LFile { LFPassword = "pw", LFOpenFlags = SKLFOPENFLAGS.CREATE };
		lfile.LFName = PathOf( name );
		return lfile;
	}

	[Fact]
	public void OpensAndClosesLicenceFile()
	{
		LFile lfile = Open( "a.lic" );
		Assert.True( lfile.IsLFOpen );
		Assert.NotEqual( 0, lfile.LFHandle );
		lfile.LFClose();
		Assert.False( lfile.IsLFOpen );
		// The test expects setting Enabled to true to reopen a file that LFClose closed.
		lfile.Enabled = true;
		Assert.True( lfile.IsLFOpen );

		int errors = 0;
		// This instance has no CREATE flag. The test expects a wrong password to give 6 and a
		// missing file to give 11 without being created, and each failure to raise Error once.
		LFile other = new LFile { LFPassword = "wrong" };
		other.Error += () => errors++;
		other.LFName = PathOf( "a.lic" );
		Assert.Equal( 6, other.LastErrorNumber );
		other.LFName = PathOf( "missing.lic" );
		Assert.Equal( 11, other.LastErrorNumber );
		Assert.Equal( 2, errors );
		Assert.False( other.IsLFOpen || File.Exists( PathOf( "missing.lic" ) ) );
	}

	[Fact]
	public void ReportsExpiryStatus()
	{
		LFile lfile = Open( "a.lic" );
		int expired = 0, changed = 0;
		lfile.Expired += () => expired++;
		lfile.StatusChanged += startup => changed++;
		// Lowercase "d" is expected to read back as "D".
		lfile.ExpireMode = "d";
		lfile.ExpireDateSoft = Date( 10 );
		Assert.Equal( "D", lfile.ExpireMode );
		Assert.True( lfile.IsDemo );
		Assert.False( lfile.IsExpired );
		Assert.Equal( 10, lfile.DaysLeft );

		// Once the soft date is yesterday, DaysLeft is expected to stop at 0 rather than go
		// negative, and Expired is expected to fire exactly once.
		lfile.ExpireDateSoft = Date( -1 );
		Assert.True( lfile.IsExpired );
		Assert.Equal( 0, lfile.DaysLeft );
		Assert.Equal( 1, expired );
		// Counting from the current total keeps this check independent of how often earlier
		// property changes raised StatusChanged.
		int before = changed;
		lfile.ForceStatusChanged();
		Assert.Equal( before + 1, changed );
	}

	[Fact]
	public void EachExpireModeHasItsRule()
	{
		LFile lfile = Open( "a.lic" );
		lfile.ExpireDateSoft = Date( -1 );
		// With yesterday's soft date, modes D, P and S all count as expired; only P is expected
		// not to be a demo.
		foreach (string mode in new[] { "D", "P", "S" })
		{
			lfile.ExpireMode = mode;
			Assert.True( lfile.IsExpired, mode );
			Assert.Equal( mode != "P", lfile.IsDemo );
		}
		// Mode E ignores the past soft date and expires when ExecutionCount reaches
		// ExecutionsAllowed, here 2 of 2.
		lfile.ExpireMode = "E";
		Assert.False( lfile.IsExpired );
		lfile.ExecutionsAllowed = 2;
		lfile.ExecutionCount = 2;
		Assert.True( lfile.IsExpired );

		lfile.ExpireMode = "N";
		lfile.ExpireDateHard = Date( -1 );
		Assert.False( lfile.IsExpired );
		Assert.False( lfile.IsDemo );
		// The hard date set under N is now past, so E is expected to be expired even with
		// ExecutionCount at 0.
		lfile.ExpireMode = "E";
		lfile.ExecutionCount = 0;
		Assert.True( lfile.IsExpired );
		lfile.ExpireMode = "X";
		Assert.Equal( 14, lfile.LastErrorNumber );
	}

	[Fact]
	public void StatusTimerNoticesExpiryWhileRunning()
	{
		LFile lfile = Open( "a.lic" );
		ManualResetEventSlim expired = new ManualResetEventSlim();
		lfile.Expired += () => expired.Set();
		// A 1-second interval is expected to read back as 10, the lowest value kept.
		lfile.StatusChkInterval = 1;
		Assert.Equal( 10, lfile.StatusChkInterval );

		// A second instance writes a past hard date to the same file. The first instance only
		// learns of it through its status timer, so the event is not set at once but is awaited
		// for up to 20 seconds.
		Open( "a.lic" ).ExpireDateHard = Date( -1 );
		Assert.False( expired.IsSet );
		Assert.True( expired.Wait( 20000 ) );
	}

	[Fact]
	public void RunTimeLimitExpires()
	{
		LFile lfile = Open( "a.lic" );
		ManualResetEventSlim over = new ManualResetEventSlim();
		lfile.TimerExpired += () => over.Set();
		// A one-unit run-time limit is expected to raise TimerExpired within 90 seconds and only
		// then make IsExpired true.
		lfile.ExecutionTimeAllowed = 1;
		Assert.False( lfile.IsExpired );
		Assert.True( over.Wait( 90000 ) );
		Assert.True( lfile.IsExpired );
	}

	[Fact]
	public void NoticesClockTurnedBack()
	{
		LFile lfile = Open( "a.lic" );
		int turned = 0;
		lfile.ClockTurnedBack += () => turned++;
		Assert.False( lfile.IsClockTurnedBack );
		// A last-used date of tomorrow makes the clock look turned back, which raises
		// ClockTurnedBack once. UpdateLastUsedInfo keeps that state; ResetLastUsedInfo clears it.
		lfile.LastUsedDate = Date( 1 );
		Assert.True( lfile.IsClockTurnedBack );
		Assert.Equal( 1, turned );
		lfile.UpdateLastUsedInfo();
		Assert.True( lfile.IsClockTurnedBack );
		lfile.ResetLastUsedInfo();
		Assert.False( lfile.IsClockTurnedBack );
	}

	[Fact]
	public void LastUsedTimeReadsTwelveHourText()
	{
		LFile lfile = Open( "a.lic" );
		int h = 0, m = 0, s = 0;
		lfile.LastUsedDate = Date( 0 );
		// "11:59:59 PM" is expected to read back in 24-hour form as 23, 59, 59. With today's date,
		// that time still lies ahead of now.
		lfile.LastUsedTime = "11:59:59 PM";
		lfile.GetVarDate( SKGETVARDATE.LASTUSEDTIME, ref h, ref m, ref s );
		Assert.Equal( new[] { 23, 59, 59 }, new[] { h, m, s } );
		Assert.True( lfile.IsClockTurnedBack );

		// With UseLastUsedTime off, the time reads as zeros and only today's date is compared, so
		// the clock no longer counts as turned back.
		lfile.UseLastUsedTime = false;
		lfile.GetVarDate( SKGETVARDATE.LASTUSEDTIME, ref h, ref m, ref s );
		Assert.Equal( new[] { 0, 0, 0 }, new[] { h, m, s } );
		Assert.False( lfile.IsClockTurnedBack );
	}

	[Fact]
	public void StoresLicenceDataFields()
	{
		LFile lfile = Open( "a.lic" );
		// Every setter is expected to change LFChecksum, which shows that each field is part of
		// the checksummed data.
		Action[] sets =
		{
			() => lfile.RegUser = "Ada", () => lfile.RegCompany = "Co", () => lfile.RegAddress1 = "1",
			() => lfile.RegAddress2 = "2", () => lfile.RegAddress3 = "3", () => lfile.RegPhone1 = "4",
			() => lfile.RegPhone2 = "5", () => lfile.SerialNum = 6, () => lfile.SerialText = "7",
			() => lfile.InstallsAllowed = 8, () => lfile.InstallCount = 9, () => lfile.SetUserNumber( 5, 10 ),
			() => lfile.SetUserString( 10, "11" ), () => lfile.SetVarChar( SKGETVARCHAR.CPFILE, "12" ),
		};
		foreach (Action set in sets)
		{
			int before = lfile.LFChecksum;
			set();
			Assert.NotEqual( before, lfile.LFChecksum );
		}
		lfile.SetVarNum( SKGETVARNUM.EXPIRECOUNT, 13 );
		Assert.Equal( 13, lfile.ExecutionCount );
		// User string slot 10 is accepted above, but slot 11 is expected to fail with 14.
		lfile.SetUserString( 11, "out of range" );
		Assert.Equal( 14, lfile.LastErrorNumber );
	}

	[Fact]
	public void DateTextInAndOut()
	{
		LFile lfile = Open( "a.lic" );
		int m = 0, d = 0, y = 0;
		// "2/29/28" is expected to be stored as 2/29/2028, a leap day. The invalid "2/30" and
		// month 13 are refused, so the stored value remains.
		lfile.SetUserDate( 5, "2/29/28" );
		lfile.SetUserDate( 5, "2/30/2028" );
		lfile.SetUserDate( 5, "13/1/2028" );
		lfile.GetVarDate( SKGETVARDATE.USERDATE5, ref m, ref d, ref y );
		Assert.Equal( new[] { 2, 29, 2028 }, new[] { m, d, y } );
		// "0/0/0" clears the date, so it reads back as all zeros.
		lfile.SetUserDate( 5, "0/0/0" );
		lfile.GetVarDate( SKGETVARDATE.USERDATE5, ref m, ref d, ref y );
		Assert.Equal( new[] { 0, 0, 0 }, new[] { m, d, y } );
		lfile.SetVarDate( SKGETVARDATE.USERDATE1, 4, 31, 2030 );
		Assert.Equal( 0, lfile.LastErrorNumber );

		// The next date with the given day of the month: 02/20 with day 15 gives 03/15, day 31 in
		// February 2027 falls back to the 28th, and December rolls into January of the next year.
		Assert.Equal( "03/15/2026", lfile.NextPaymentDate( "02/20/2026", 15 ) );
		Assert.Equal( "02/28/2027", lfile.NextPaymentDate( "01/31/2027", 31 ) );
		Assert.Equal( "01/05/2027", lfile.NextPaymentDate( "12/05/2026", 5 ) );
	}

	[Fact]
	public void CountsNetworkUsers()
	{
		// Both instances share one file and one semaphore directory, and only one floating user is
		// allowed.
		LFile first = Open( "a.lic" ), second = Open( "a.lic" );
		first.FloatingUsersAllowed = 1;
		first.SemPath = second.SemPath = dir;
		// The first instance takes the only seat. The second sees 1 used and 0 free, is refused
		// with 23, and succeeds once the first closes.
		Assert.Equal( 1, first.SemOpen() );
		Assert.Equal( 1, first.SemTest() );
		Assert.Equal( 1, second.SemUsed );
		Assert.Equal( 0, second.SemAvail );
		Assert.Equal( 1, second.FloatingUsersCount );
		Assert.Equal( 23, second.SemOpen() );
		Assert.Equal( 1, first.SemClose() );
		Assert.Equal( 1, second.SemOpen() );

		// UsersCount written through one instance is read back through the other, because both use
		// the same file.
		first.UsersCount = 2;
		Assert.Equal( 2, second.UsersCount );
		first.SemType = SKSEMTYPES.SEMTCPIP;
		Assert.Equal( 14, first.LastErrorNumber );
	}

	[Fact]
	public void ChecksCopyProtection()
	{
		LFile lfile = Open( "a.lic" );
		int failed = 0;
		lfile.CPCheckFailed += () => failed++;
		// A new file lists no computer, so CPCheck fails with 25 and raises CPCheckFailed.
		// CPAdd(0, 0) then puts this computer's CPCompNo in slot 1.
		int computer = lfile.CPCompNo;
		Assert.Equal( 25, lfile.CPCheck( 0 ) );
		Assert.Equal( 1, failed );
		Assert.Equal( 1, lfile.CPAdd( 0, 0 ) );
		Assert.Equal( computer, lfile.GetLicensedComputer( 1 ) );
		Assert.Equal( 1, lfile.CPCheck( 0 ) );

		// Slot 1 now holds a number that differs from this computer's in its lowest bit. The check
		// fails at the default tolerance but passes at 75. Deleting 0 fails, while deleting the
		// stored number empties the list.
		lfile.SetLicensedComputer( 1, computer ^ 1 );
		Assert.Equal( 1, lfile.LicensedComputers );
		Assert.Equal( 25, lfile.CPCheck( 0 ) );
		lfile.CPTolerance = 75;
		Assert.Equal( 1, lfile.CPCheck( 0 ) );
		Assert.Equal( 25, lfile.CPDelete( 0 ) );
		Assert.Equal( 1, lfile.CPDelete( computer ^ 1 ) );
		Assert.Equal( 0, lfile.LicensedComputers );
	}

	[Fact]
	public void LightCopyProtectionListsThisMachine()
	{
		LFile lfile = Open( "a.lic" );
		// Under algorithm 8, the 12345 passed in is not stored; this machine's own number is
		// listed instead, so CPCheck and CPDelete(0) succeed.
		lfile.CPAlgorithm = 8;
		Assert.Equal( 1, lfile.CPAdd( 0, 12345 ) );
		Assert.NotEqual( 12345, lfile.GetLicensedComputer( 1 ) );
		Assert.Equal( 1, lfile.CPCheck( 0 ) );
		Assert.Equal( 1, lfile.CPDelete( 0 ) );
		Assert.Equal( 0, lfile.LicensedComputers );
	}

	[DllImport("libc")] static extern int pipe( int[] fds );
	[DllImport("libc")] static extern int dup2( int fd, int to );
	[DllImport("libc")] static extern int close( int fd );
	[DllImport("libc")] static extern IntPtr write( int fd, byte[] buffer, IntPtr count );

	// What the trigger-code dialog reads next on standard input
	static void Type( string text )
	{
		// pipe fills fds with the read end at index 0 and the write end at index 1.
		int[] fds = new int[2];
		byte[] bytes = Encoding.ASCII.GetBytes( text );
		pipe( fds );
		// The text is written before anything reads it, so it must fit in the pipe buffer. Closing
		// the write end lets the reader see end-of-input after the text.
		write( fds[1], bytes, (IntPtr)bytes.Length );
		close( fds[1] );
		// dup2 makes descriptor 0 (standard input) the pipe's read end. The original read
		// descriptor is then closed, since fd 0 now holds it.
		dup2( fds[0], 0 );
		close( fds[0] );
	}

	[Fact]
	public void RefusesWrongAndCancelledTriggerCodes()
	{
		LFile lfile = Open( "a.lic" );
		List<int> triggers = new List<int>();
		lfile.Trigger += ( number, eventData ) => triggers.Add( number );
		int value = -1, data = -1, error = 0;
		// Across a wrong code and a blank entry, the test expects returns of 0 and 32, and Trigger
		// raised once in total, with number 0.
		Type( "123456 7\n" );
		Assert.Equal( 0, lfile.ShowTriggerDlg( 0, 0, "Code", ref value, ref data ) );
		Type( "\n" );
		Assert.Equal( 32, lfile.ShowTriggerDlg( 0, 0, "Code", ref value, ref data ) );
		Assert.Equal( new[] { 0 }, triggers );

		// Before UseEZTrigger is set, the EZ dialog is expected to return 0 with LastErrorNumber
		// 14.
		Assert.Equal( 0, lfile.ShowEZTriggerDlg( 0, ref error ) );
		Assert.Equal( 14, lfile.LastErrorNumber );
		lfile.UseEZTrigger = true;
		Type( "99\n" );
		Assert.Equal( 0, lfile.ShowEZTriggerDlg( 0, ref error ) );
		Assert.Equal( 6, error );
		// With empty input the EZ dialog returns 32, and ExpireMode is expected to stay empty.
		Type( "" );
		Assert.Equal( 32, lfile.ShowEZTriggerDlg( 0, ref error ) );
		Assert.Equal( "", lfile.ExpireMode );
	}

	[Fact]
	public void RunsEzTrial()
	{
		// The file is set to mode E with 2 executions. Each EZTrial open is expected to use one,
		// so only the third run sees it as expired.
		LFile setup = Open( "t.lic" );
		setup.ExpireMode = "E";
		setup.ExecutionsAllowed = 2;
		setup.LFClose();
		bool[] expired = new bool[3];
		for (int run = 0; run < 3; run++)
		{
			LFile trial = new LFile { LFPassword = "pw", EZTrial = true };
			trial.LFName = PathOf( "t.lic" );
			expired[run] = trial.IsExpired;
			trial.LFClose();
		}
		Assert.Equal( new[] { false, false, true }, expired );

		LFile lfile = new LFile();
		// EZTrial2 on the used-up t.lic is expected to return 0 with error 4. On the fresh u.lic
		// it returns 1 and leaves the file open.
		Assert.Equal( 0, lfile.EZTrial2( 0, PathOf( "t.lic" ), "pw", 0 ) );
		Assert.Equal( 4, lfile.LastErrorNumber );
		Open( "u.lic" ).LFClose();
		Assert.Equal( 1, lfile.EZTrial2( 0, PathOf( "u.lic" ), "pw", 0 ) );
		Assert.True( lfile.IsLFOpen );
	}

	[Fact]
	public void EzTrialChecksCopyProtection()
	{
		Open( "t.lic" ).LFClose();
		int failed = 0;
		LFile trial = new LFile { LFPassword = "pw", EZTrial = true };
		trial.CPCheckFailed += () => failed++;
		trial.LFName = PathOf( "t.lic" );
		// After algorithm 2 is set on drive "/", ReOpen repeats the EZTrial copy check: it fails
		// once while no computer is listed and passes after CPAdd.
		trial.CPAlgorithm = 2;
		trial.CPAlgorithmDrive = "/";
		trial.ReOpen();
		Assert.Equal( 1, failed );
		trial.CPAdd( 0, 0 );
		trial.ReOpen();
		Assert.Equal( 1, failed );
		Assert.False( trial.IsExpired );
	}

	[Fact]
	public void TransfersLicenceBetweenComputers()
	{
		// The receiver's machine number comes from this file's contents under algorithm 5.
		File.WriteAllText( PathOf( "id" ), "receiver" );
		LFile receiver = new LFile { LFPassword = "pw", CPAlgorithm = 5, CPAlgorithmFile = PathOf( "id" ) };
		// Mode 1 writes move.lic for the receiver. Mode 2 moves the sender's licence into it and
		// removes the sender's listed computer, so a second move is expected to fail with 25.
		Assert.Equal( 1, receiver.Transfer( 1, PathOf( "move.lic" ) ) );
		LFile sender = Open( "a.lic" );
		sender.CPAdd( 0, 0 );
		Assert.Equal( 1, sender.Transfer( 2, PathOf( "move.lic" ) ) );
		Assert.Equal( 0, sender.LicensedComputers );

		receiver.LFName = PathOf( "move.lic" );
		Assert.Equal( 1, receiver.CPCheck( 0 ) );
		Assert.Equal( 25, sender.Transfer( 2, PathOf( "move.lic" ) ) );
	}

	[Fact]
	public void CopiesDeletesAndLocksLicenceFile()
	{
		LFile first = Open( "a.lic" ), second = Open( "a.lic" );
		// Copying onto an existing b.lic gives 12, and deleting it with the wrong password gives
		// 6.
		Assert.Equal( 1, first.LFCopy( PathOf( "b.lic" ), SKLFTYPES.LICENSEFILE ) );
		Assert.Equal( 12, first.LFCopy( PathOf( "b.lic" ), SKLFTYPES.LICENSEFILE ) );
		Assert.Equal( 6, first.LFDelete( PathOf( "b.lic" ), 0, SKLFTYPES.LICENSEFILE, "wrong" ) );
		Assert.Equal( 1, first.LFDelete( PathOf( "b.lic" ), 0, SKLFTYPES.LICENSEFILE, "pw" ) );
		Assert.False( File.Exists( PathOf( "b.lic" ) ) );

		// While the first instance holds the lock, the second is refused with 19. A second unlock
		// is expected to give 9.
		Assert.Equal( 1, first.LFLock() );
		Assert.Equal( 19, second.LFLock() );
		Assert.Equal( 1, first.LFUnlock() );
		Assert.Equal( 9, first.LFUnlock() );
		Assert.Equal( 1, second.LFLock() );
	}

	[Fact]
	public void Utilities()
	{
		LFile lfile = new LFile();
		// Encrypting and then decrypting with the same key, 99, returns 1234. An input of 16384 is
		// refused with 0 and error 14.
		int scrambled = lfile.NEncrypt( 1234, 99 );
		Assert.NotEqual( 1234, scrambled );
		Assert.Equal( 1234, lfile.NDecrypt( scrambled, 99 ) );
		Assert.Equal( 0, lfile.NEncrypt( 16384, 99 ) );
		Assert.Equal( 14, lfile.LastErrorNumber );
		// Password is expected to give the same result for equal input and a different one when a
		// single letter changes.
		Assert.Equal( lfile.Password( "abc" ), lfile.Password( "abc" ) );
		Assert.NotEqual( lfile.Password( "abc" ), lfile.Password( "abd" ) );
		Assert.NotEqual( lfile.LibTest( 1 ), lfile.LibTest( 2 ) );
		Assert.False( lfile.Redir( dir ) );
		Assert.InRange( lfile.SysInfo( SKSYSTEMTYPES.PROCESSORS ), 1, 4096 );

		// The test expects GotoURL to return 1 when BROWSER names the true command and 14 when it
		// names false.
		Environment.SetEnvironmentVariable( "BROWSER", "true" );
		Assert.Equal( 1, lfile.GotoURL( 0, 0, "http://localhost/" ) );
		Environment.SetEnvironmentVariable( "BROWSER", "false" );
		Assert.Equal( 14, lfile.GotoURL( 0, 0, "http://localhost/" ) );
	}

	[Fact]
	public void DesignTimeSupport()
	{
		ToolboxBitmapAttribute bitmap = (ToolboxBitmapAttribute)TypeDescriptor.GetAttributes( typeof(LFile) )[typeof(ToolboxBitmapAttribute)];
		Assert.Equal( new Size( 16, 16 ), bitmap.GetImage( typeof(LFile) ).Size );

		DesignSurface surface = new DesignSurface();
		surface.BeginLoad( typeof(System.Windows.Forms.Form) );
		IDesignerHost host = (IDesignerHost)surface.GetService( typeof(IDesignerHost) );
		// Inside a design surface, assigning LFName is expected not to open the file, and the
		// designer is expected to allow only showing and moving the control.
		LFile lfile = (LFile)host.CreateComponent( typeof(LFile), "licence" );
		lfile.LFPassword = "pw";
		lfile.LFName = "app.lic";
		Assert.False( lfile.IsLFOpen );
		ControlDesigner designer = (ControlDesigner)host.GetDesigner( lfile );
		Assert.Equal( SelectionRules.Visible | SelectionRules.Moveable, designer.SelectionRules );

		DesignerSerializationManager manager = new DesignerSerializationManager( host );
		using (manager.CreateSession())
		{
			// The generated code must end with the LFName assignment, so that the file is opened
			// after every other property is set.
			CodeDomSerializer serializer = (CodeDomSerializer)manager.GetSerializer( typeof(LFile), typeof(CodeDomSerializer) );
			StringWriter code = new StringWriter();
			foreach (CodeStatement statement in (CodeStatementCollection)serializer.Serialize( manager, lfile ))
				CodeDomProvider.CreateProvider( "C#" ).GenerateCodeFromStatement( statement, code, null );
			string text = code.ToString().TrimEnd();
			Assert.Contains( "this.licence = new FENRALIX.LFile();", text );
			Assert.EndsWith( "this.licence.LFName = \"app.lic\";", text );
		}
	}
}
