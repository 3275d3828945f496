/*
 * Declares the numbering shared with the native "ppp" library and the part of LFile that calls
 * into it. Enums and private constants give field ids and return codes, the extern declarations
 * bind each pp_ function, and small helpers convert between .NET strings, NUL-terminated ANSI text
 * and numeric date or time parts. Properties such as CPCompNo and LicensedComputers copy their
 * arguments into unmanaged memory, call the library, and free that memory before returning. The
 * date and time parsers return SK_OK, or 0 when the text is not a valid date or time. The
 * constructor sets the defaults that these calls read.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace FENRALIX
{
	//-----------------------------------------------------------------------
	// Licence file types, open flags and field ids, as the library numbers them
	//-----------------------------------------------------------------------
	public enum SKLFTYPES { LICENSEFILE = 1 }

	/// <summary>
	/// Values combine bitwise; NONE is zero, so an empty combination means no flags at all.
	/// </summary>
	[Flags]
	public enum SKLFOPENFLAGS { NONE = 0, CREATE = 1 }

	public enum SKSEMTYPES { SEMFILE = 0, SEMTCPIP = 1 }

	public enum SKGETVARDATE
	{
		/// <summary>
		/// Only EXPIREHARD is numbered; the rest count up from it, so EXPIRESOFT is 2, LASTUSEDDATE
		/// 3, LASTUSEDTIME 4 and USERDATE5 9.
		/// </summary>
		EXPIREHARD = 1, EXPIRESOFT, LASTUSEDDATE, LASTUSEDTIME,
		USERDATE1, USERDATE2, USERDATE3, USERDATE4, USERDATE5
	}

	public enum SKGETVARCHAR
	{
		/// <summary>
		/// Counting up from EXPIREMODE = 1 gives SERIALTEXT 9, USERSTRING1 10, USERSTRING10 19,
		/// CPFILE 20 and CPDRIVE 21.
		/// </summary>
		EXPIREMODE = 1, LIC_REGNAME, LIC_CO, LIC_ADDRESS3, LIC_ADDRESS4, LIC_ADDRESS5, LIC_PHONE1, LIC_PHONE2, SERIALTEXT,
		USERSTRING1, USERSTRING2, USERSTRING3, USERSTRING4, USERSTRING5,
		USERSTRING6, USERSTRING7, USERSTRING8, USERSTRING9, USERSTRING10,
		CPFILE, CPDRIVE
	}

	public enum SKGETVARNUM
	{
		/// <summary>
		/// Counting up from 1 gives SERIALNUMBER 7, CPALGO2 8, USERNUMBER1 9, TCSEED2 14 and
		/// TCREGKEY2SEED2 15; the private ids 16 and 17 below continue after this last member.
		/// </summary>
		EXPIRECOUNT = 1, EXPIRELIMIT, INSTALLCOUNT, INSTALLIMIT, LANCOUNT, LANLIMIT, SERIALNUMBER, CPALGO2,
		USERNUMBER1, USERNUMBER2, USERNUMBER3, USERNUMBER4, USERNUMBER5,
		TCSEED2, TCREGKEY2SEED2
	}

	public enum SKSYSTEMTYPES { PROCESSORS = 1, MEMORYMB = 2 }

	public unsafe partial class LFile
	{
		//-----------------------------------------------------------------------
		// Return codes (the error numbers are those CheckError lists) and flags
		//-----------------------------------------------------------------------
		private const int SK_OK = 1;
		private const int SK_EXPIRED = 4;
		private const int SK_CLOCKTURNEDBACK = 7;
		private const int SK_INTERNAL = 14;
		private const int SK_COPYFAILED = 25;
		private const int SK_INTERR1 = 31;
		private const int SK_TRIGGER1 = 32;
		private const int SK_TRIGGER2 = 33;

		/// <summary>
		/// Taken from the enums by cast, so the private names always carry the same numbers as the
		/// public members. LASTUSEDTIME sits among the date ids because pp_getvardate returns
		/// hours, minutes and seconds in the same three slots it uses for month, day and year.
		/// </summary>
		private const int SK_GDATE_EXPIREHARD = (int)SKGETVARDATE.EXPIREHARD;
		private const int SK_GDATE_EXPIRESOFT = (int)SKGETVARDATE.EXPIRESOFT;
		private const int SK_GDATE_LASTUSEDDATE = (int)SKGETVARDATE.LASTUSEDDATE;
		private const int SK_GTIME_LASTUSEDTIME = (int)SKGETVARDATE.LASTUSEDTIME;

		private const int SK_GVARCHAR_EXPIREMODE = (int)SKGETVARCHAR.EXPIREMODE;
		private const int SK_GVARCHAR_LIC_REGNAME = (int)SKGETVARCHAR.LIC_REGNAME;
		private const int SK_GVARCHAR_LIC_CO = (int)SKGETVARCHAR.LIC_CO;
		private const int SK_GVARCHAR_LIC_ADDRESS3 = (int)SKGETVARCHAR.LIC_ADDRESS3;
		private const int SK_GVARCHAR_LIC_ADDRESS4 = (int)SKGETVARCHAR.LIC_ADDRESS4;
		private const int SK_GVARCHAR_LIC_ADDRESS5 = (int)SKGETVARCHAR.LIC_ADDRESS5;
		private const int SK_GVARCHAR_LIC_PHONE1 = (int)SKGETVARCHAR.LIC_PHONE1;
		private const int SK_GVARCHAR_LIC_PHONE2 = (int)SKGETVARCHAR.LIC_PHONE2;
		private const int SK_GVARCHAR_SERIALTEXT = (int)SKGETVARCHAR.SERIALTEXT;
		private const int SK_GVARCHAR_CPFILE = (int)SKGETVARCHAR.CPFILE;
		private const int SK_GVARCHAR_CPDRIVE = (int)SKGETVARCHAR.CPDRIVE;

		private const int SK_GVARNUM_EXPIRECOUNT = (int)SKGETVARNUM.EXPIRECOUNT;
		private const int SK_GVARNUM_EXPIRELIMIT = (int)SKGETVARNUM.EXPIRELIMIT;
		private const int SK_GVARNUM_INSTALLCOUNT = (int)SKGETVARNUM.INSTALLCOUNT;
		private const int SK_GVARNUM_INSTALLIMIT = (int)SKGETVARNUM.INSTALLIMIT;
		private const int SK_GVARNUM_LANCOUNT = (int)SKGETVARNUM.LANCOUNT;
		private const int SK_GVARNUM_LANLIMIT = (int)SKGETVARNUM.LANLIMIT;
		private const int SK_GVARNUM_SERIALNUMBER = (int)SKGETVARNUM.SERIALNUMBER;
		private const int SK_GVARNUM_CPALGO2 = (int)SKGETVARNUM.CPALGO2;
		private const int SK_GVARNUM_TCSEED2 = (int)SKGETVARNUM.TCSEED2;
		private const int SK_GVARNUM_TCREGKEY2SEED2 = (int)SKGETVARNUM.TCREGKEY2SEED2;
		private const int SK_GNUM_CHECKSUM = 16;			// read-only, computed from the file
		private const int SK_GNUM_LICENSEDCOMPUTERS = 17;	// read-only, computed from the file

		private const int SKCOPY_LIGHT = 8;
		private const int SKCPFLAG_SIMULATE = 4;
		private const int SKSHOWTRIGGERDLG_USEEZTRIGGER = 1;
		private const int SKUPDDATE_RESET = 1;
		private const int SKUPDDATE_NOTIME = 2;

		//-----------------------------------------------------------------------
		// The PPP library (on Linux: libppp.so, the stand-in built from stubs/)
		//-----------------------------------------------------------------------
		private const string PPP = "ppp";

		/// <summary>
		/// Each sbyte* argument is NUL-terminated ANSI text the caller allocates and frees; each
		/// int* argument is a slot the library writes a result into; the int returned is a library
		/// code such as SK_OK.
		/// </summary>
		[DllImport(PPP)] private static extern int pp_lfopen(sbyte* file, int flags, int type, sbyte* password, int* handle);
		[DllImport(PPP)] private static extern int pp_lfclose(int handle);
		[DllImport(PPP)] private static extern int pp_lfcopy(int handle, sbyte* file, int type);
		[DllImport(PPP)] private static extern int pp_lfdelete(sbyte* file, int flags, int type, sbyte* password);
		[DllImport(PPP)] private static extern int pp_lflock(int handle);
		[DllImport(PPP)] private static extern int pp_lfunlock(int handle);
		[DllImport(PPP)] private static extern int pp_getvarnum(int handle, int field, int* value);
		[DllImport(PPP)] private static extern int pp_setvarnum(int handle, int field, int value);
		[DllImport(PPP)] private static extern int pp_getvarchar(int handle, int field, sbyte* value);
		[DllImport(PPP)] private static extern int pp_setvarchar(int handle, int field, sbyte* value);
		[DllImport(PPP)] private static extern int pp_getvardate(int handle, int field, int* month_hours, int* day_minutes, int* year_secs);
		[DllImport(PPP)] private static extern int pp_setvardate(int handle, int field, int month_hours, int day_minutes, int year_secs);
		[DllImport(PPP)] private static extern int pp_upddate(int handle, int flags);
		[DllImport(PPP)] private static extern int pp_valdate(int handle);
		[DllImport(PPP)] private static extern int pp_expired(int handle);
		[DllImport(PPP)] private static extern int pp_daysleft(int handle, int* days);
		[DllImport(PPP)] private static extern int pp_npdate(int* month, int* day, int* year, int dop);
		[DllImport(PPP)] private static extern int pp_eztrial1(sbyte* file, sbyte* password, int* error, int* handle);
		[DllImport(PPP)] private static extern int pp_eztrial1test(int handle, int* error);
		[DllImport(PPP)] private static extern int pp_eztrial2(ushort hwnd, sbyte* file, sbyte* password, int flags, int* error, int* handle);
		[DllImport(PPP)] private static extern int pp_compno(int algorithm, sbyte* drive, sbyte* file);
		[DllImport(PPP)] private static extern int pp_copyadd(int handle, int flags, int number);
		[DllImport(PPP)] private static extern int pp_copydelete(int handle, int number);
		[DllImport(PPP)] private static extern int pp_copyget(int handle, int slot, int* number);
		[DllImport(PPP)] private static extern int pp_copycheckth(int handle, int flags, int number, int tolerance);
		[DllImport(PPP)] private static extern int pp_transfer(int handle, sbyte* file, sbyte* password, int number);
		[DllImport(PPP)] private static extern int pp_semopen(int handle, int type, sbyte* path, sbyte* prefix, int* semaphore);
		[DllImport(PPP)] private static extern int pp_semtest(int semaphore);
		[DllImport(PPP)] private static extern int pp_semclose(int semaphore);
		[DllImport(PPP)] private static extern int pp_semused(int handle, int type, sbyte* path, sbyte* prefix, int* value);
		[DllImport(PPP)] private static extern int pp_semcount(int handle, int type, sbyte* path, sbyte* prefix, int* value);
		[DllImport(PPP)] private static extern int pp_cenum();
		[DllImport(PPP)] private static extern int pp_eztrig1dlg(int hwnd, int handle, int flags, sbyte* labels, int session, int computer, int seed, int regkey2seed, int* value, int* data);
		[DllImport(PPP)] private static extern int pp_eztrig1(int hwnd, sbyte* file, sbyte* password, int* error);
		[DllImport(PPP)] private static extern int pp_nencrypt(int number, int seed);
		[DllImport(PPP)] private static extern int pp_ndecrypt(int number, int seed);
		[DllImport(PPP)] private static extern int pp_password(sbyte* text);
		[DllImport(PPP)] private static extern int pp_redir(sbyte* path);
		[DllImport(PPP)] private static extern int pp_gotourl(int hwnd, int handle, int flags, sbyte* url);
		[DllImport(PPP)] private static extern int pp_sysinfo(int question);
		[DllImport(PPP)] private static extern int pp_libtest(int number);

		// design-mode painting only
		[DllImport("user32")] private static extern void* LoadImageA(void* instance, sbyte* name, uint type, int cx, int cy, uint flags);

		/// <summary>
		/// The two format strings are copied once into unmanaged ANSI memory and kept as raw
		/// pointers, because GetFormattedDate walks m_dateFormat byte by byte.
		/// </summary>
		public LFile()
		{
			m_fileName = "";
			m_password = "";
			m_type = SKLFTYPES.LICENSEFILE;
			m_semPath = "";
			m_semPrefix = "SEMA";
			m_semType = SKSEMTYPES.SEMFILE;
			m_dateFormat = (sbyte*)Marshal.StringToHGlobalAnsi( "MM/DD/YYYY" ).ToPointer();
			m_timeFormat = (sbyte*)Marshal.StringToHGlobalAnsi( "HH:MM:SS" ).ToPointer();
			m_bUseLastUsedTime = true;
			m_cpAlgorithm = 1;
			m_cpDrive = "C";
			m_cpFile = "";
			m_cpTolerance = 100;
			m_tcSeed = 400;
			m_tcRegKey2Seed = 123;
			m_bEnabled = true;
			m_startup = true;
			StatusChkInterval = 300;
		}

		/// <summary>
		/// Hidden from the property grid and from designer serialization, so generated form code
		/// never writes this computed value.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int CPCompNo
		{
			get
			{
				IntPtr pDrive = Marshal.StringToHGlobalAnsi( m_cpDrive );
				IntPtr pFile = Marshal.StringToHGlobalAnsi( m_cpFile );

				// Every read recomputes the number from the current algorithm, drive and file, and
				// records both the result and the algorithm that produced it.
				m_lastReturnedCPCompno = pp_compno( m_cpAlgorithm, (sbyte*)pDrive.ToPointer(), (sbyte*)pFile.ToPointer() );
				m_lastUsedCPAlgorithms = m_cpAlgorithm;

				// Both ANSI copies are freed only after pp_compno has returned, since the library
				// reads them during the call.
				Marshal.FreeHGlobal( pDrive );
				Marshal.FreeHGlobal( pFile );

				return m_lastReturnedCPCompno;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int LicensedComputers
		{
			get
			{
				// A 4-byte unmanaged slot the library can write the count into; zeroing it first
				// means a call that writes nothing yields 0 rather than leftover memory.
				int* pCount = (int*)Marshal.AllocHGlobal(4).ToPointer();
				*pCount = 0;

				CheckError(GetVar( SK_GNUM_LICENSEDCOMPUTERS, pCount ));
				int t = *pCount;
				Marshal.FreeHGlobal(new IntPtr(pCount));

				return t;
			}
		}

		//-----------------------------------------------------------------------
		// Date and time text, in m_dateFormat and m_timeFormat
		//-----------------------------------------------------------------------
		private int StringToDate( sbyte* text, sbyte* format, ref int yyyy, ref int mm, ref int dd )
		{
			// Each of the three slots is as long as the whole text plus its terminator, so no
			// field can overflow its slot: a 10-character text gives size 11, a 33-byte buffer and
			// slots at offsets 0, 11 and 22.
			int size = (int)strlen( text ) + 1;
			int yearPos = 0, monthPos = 0, dayPos = 0;
			sbyte* parts = (sbyte*)Marshal.AllocHGlobal( 3 * size ).ToPointer();

			int count = ParseDateString( text, parts, parts + size, parts + 2 * size );
			DatePositions( format, ref yearPos, ref monthPos, ref dayPos );

			// DatePositions gives the slot index (0 to 2) of each field in the format, so parts +
			// monthPos * size addresses the month's slot whatever order the format uses.
			mm = atol( parts + monthPos * size );
			dd = StringToDay( parts + dayPos * size );
			yyyy = StringToYear( parts + yearPos * size );

			Marshal.FreeHGlobal(new IntPtr(parts));

			// Three fields with month and day both zero are the empty date: year is forced to 0
			// and SK_OK is returned. Otherwise a missing field, a bad month, or a negative day or
			// year sets mm to -1 and the method returns 0.
			if (count == 3 && mm == 0 && dd == 0)
				yyyy = 0;	// "0/0/0": no date
			else if (count != 3 || !IsValidMonth( mm ) || dd < 0 || yyyy < 0)
				mm = -1;	// not a date: the library refuses it

			return (mm < 0) ? 0 : SK_OK;
		}

		private int StringToTime( sbyte* text, sbyte* format, ref int ss, ref int mm, ref int hh )
		{
			int size = (int)strlen( text ) + 1;
			sbyte* parts = (sbyte*)Marshal.AllocHGlobal( 3 * size ).ToPointer();

			// Unlike StringToDate, the format argument is not consulted: fields are always taken
			// as hour, minute, second in that order.
			int count = ParseDateString( text, parts, parts + size, parts + 2 * size );
			hh = atol( parts );
			mm = atol( parts + size );
			ss = atol( parts + 2 * size );

			Marshal.FreeHGlobal(new IntPtr(parts));

			// "12:00:00 AM" is midnight, "1:00:00 PM" is 13:00:00
			for (sbyte* c = text; *c != 0; c++)
			{
				// Every character is checked, so the suffix may appear anywhere: "1:00:00 PM"
				// turns hh 1 into 13, "12:00:00 AM" turns 12 into 0, and "12:30:00 PM" stays 12
				// because hh is not below 12.
				if (toupper( *c ) == 'P' && hh < 12)
					hh += 12;
				else if (toupper( *c ) == 'A' && hh == 12)
					hh = 0;
			}

			if (count != 3 || !IsValidHour( hh ) || !IsValidMinute( mm ) || !IsValidSecond( ss ))
				hh = -1;	// not a time: the library refuses it

			return (hh < 0) ? 0 : SK_OK;
		}

		private int GetFormattedDate( int yyyy, int mm, int dd, sbyte* buffer )
		{
			// Out-of-range parts return SK_INTERNAL before anything is written, leaving the
			// caller's buffer untouched.
			if (!IsValidYear( yyyy ) || !IsValidMonth( mm ) || !IsValidDay( dd ))
				return SK_INTERNAL;

			for (sbyte* format = m_dateFormat; *format != 0; )
			{
				int c = toupper( *format );
				// Y, M and D match in either case; any other character gets -1 and is copied
				// through as a literal separator.
				int value = (c == 'Y') ? yyyy : (c == 'M') ? mm : (c == 'D') ? dd : -1;

				if (value < 0)
				{
					*buffer++ = *format++;
					continue;
				}

				// A run of the same letter sets the field width, so "YYYY" is 4 and "MM" is 2.
				int width = 0;
				while (toupper( format[width] ) == c)
					width++;

				// Digits are written from the right, so short values are zero-padded and long ones
				// keep only their low digits: month 7 under "MM" gives "07", and a year under "YY"
				// keeps its last two digits.
				for (int i = width - 1; i >= 0; i--, value /= 10)
					buffer[i] = (sbyte)('0' + value % 10);

				// The output is exactly as long as the format, so the buffer must hold
				// strlen(m_dateFormat) + 1 bytes.
				buffer += width;
				format += width;
			}
			*buffer = 0;

			return SK_OK;
		}

		//-----------------------------------------------------------------------
		// C runtime helpers on ANSI text
		//-----------------------------------------------------------------------
		private static uint strlen( sbyte* text )
		{
			// Counts bytes up to the terminating NUL, which the text must have.
			uint n = 0;
			while (text[n] != 0)
				n++;
			return n;
		}

		private static int toupper( sbyte c )
		{
			// ASCII only: lowercase a to z shift to uppercase, every other byte comes back
			// unchanged.
			return (c >= 'a' && c <= 'z') ? c - 'a' + 'A' : c;
		}

		private static int isalnum( sbyte c )
		{
			// Returns 1 for ASCII digits and letters in either case, 0 for anything else.
			return ((c >= '0' && c <= '9') || (toupper( c ) >= 'A' && toupper( c ) <= 'Z')) ? 1 : 0;
		}

		private static int atol( sbyte* text )
		{
			// Reads leading digits only and stops at the first non-digit, with no sign or
			// whitespace handling: "12:30" gives 12, and empty or non-numeric text gives 0.
			int n = 0;
			while (*text >= '0' && *text <= '9')
				n = n * 10 + (*text++ - '0');
			return n;
		}
	}
}
