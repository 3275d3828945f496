/*
 * Wraps a native license-file library as a fixed 32-by-32 Windows Forms component. It keeps one
 * native file handle, copies managed strings and integers into unmanaged ANSI buffers and
 * out-pointers for each native call, and turns the returned codes into events. Most results pass
 * through CheckError, which records the last code and raises Error for any code outside a small
 * pass-through set. Opening the file, value setters, trigger dialogs and a periodic status timer
 * all lead into CheckStatus, which compares the new status with m_lastStatus and raises Expired,
 * ClockTurnedBack, CPCheckFailed and StatusChanged on transitions. The replacement Enabled flag
 * gates reopening and status events, and a separate one-minute timer counts run time against
 * ExecutionTimeAllowed.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

//----------------------------------------------------------------------------
// Thin Wrapper/Marshalling Layer for PPP
//----------------------------------------------------------------------------
namespace FENRALIX
{
	//-----------------------------------------------------------------------
	[
		ToolboxItem(true),
		ToolboxBitmap(typeof(SomeClass), "FENRALIX.LFile.bmp" ),
		Designer(typeof(LFileDesigner)),
		DesignerSerializer(typeof(LFileSerializer), typeof(CodeDomSerializer))
	]
	public unsafe partial class LFile : System.Windows.Forms.Control
	{
		//-----------------------------------------------------------------------
		// Delegate type declarations
		//-----------------------------------------------------------------------
		public delegate void __Delegate_Error();
		public delegate void __Delegate_StatusChanged( bool startup );
		public delegate void __Delegate_CPCheckFailed();
		public delegate void __Delegate_ClockTurnedBack();
		public delegate void __Delegate_Expired();
		public delegate void __Delegate_TimerExpired();
		/// <summary>
		/// Trigger carries a value and a data word; ShowTriggerDlg passes the dialog's values on
		/// success, while the EZ trigger paths pass zeros for both.
		/// </summary>
		public delegate void __Delegate_Trigger( int event_num, int event_data );

		public event __Delegate_Error Error;
		public event __Delegate_StatusChanged StatusChanged;
		public event __Delegate_CPCheckFailed CPCheckFailed;
		public event __Delegate_ClockTurnedBack ClockTurnedBack;
		public event __Delegate_Expired Expired;
		public event __Delegate_TimerExpired TimerExpired;
		public event __Delegate_Trigger Trigger;

		/// <summary>
		/// Each raise helper checks for subscribers first, so raising an event that has no handlers
		/// does nothing instead of throwing a NullReferenceException.
		/// </summary>
		protected void raise_Error()
		{
			if (Error != null)
				Error();
		}

		protected void raise_StatusChanged( bool startup )
		{
			if (StatusChanged != null)
				StatusChanged( startup );
		}

		protected void raise_CPCheckFailed()
		{
			if (CPCheckFailed != null)
				CPCheckFailed();
		}

		protected void raise_ClockTurnedBack()
		{
			if (ClockTurnedBack != null)
				ClockTurnedBack();
		}

		protected void raise_Expired()
		{
			if (Expired != null)
				Expired();
		}

		protected void raise_TimerExpired()
		{
			if (TimerExpired != null)
				TimerExpired();
		}

		protected void raise_Trigger( int i1, int i2 )
		{
			if (Trigger != null)
				Trigger( i1, i2 );
		}

		/// <summary>
		/// Native license-file handle; zero means no file is open. Open and EZTrial2 set it, Close
		/// zeroes it, and most other methods either test it or pass it straight to the native call.
		/// </summary>
		private int m_handle;
		private System.Timers.Timer pExecTimer, pStatusTimer;
		private uint m_timerID;
		/// <summary>
		/// True once InitStatusTimer has built pStatusTimer; SetStatusTimer reads it to decide
		/// whether to create, retime or stop the timer.
		/// </summary>
		private bool m_statusInit;
		/// <summary>
		/// Set after the first ExecutionTimeAllowed assignment starts the execution timer, so later
		/// assignments only change the minute limit that OnExecTimeEvent compares against.
		/// </summary>
		private bool m_ExecTimerInit;
		private uint m_execTimerID;
		/// <summary>
		/// Becomes 1 when the execution timer reaches its limit. IsExpired then reports true
		/// without a status check, and every setter that rewrites license values puts it back to 0.
		/// </summary>
		private int m_execTimerExpired;
		/// <summary>
		/// Status code of the last committed check. Open sets it to -1 so the first check after
		/// opening always counts as a change and raises StatusChanged.
		/// </summary>
		private int m_lastStatus;
		/// <summary>
		/// Passed as the argument of every StatusChanged raise; Open clears it only after its own
		/// forced check, so that first event still carries the earlier value.
		/// </summary>
		private bool m_startup;
		private bool m_lastPersisted;
		/// <summary>
		/// Set when a status change is detected while the control is disabled; the next check made
		/// while enabled reports it even if the status itself no longer differs.
		/// </summary>
		private bool m_statusChgPending;
		/// <summary>
		/// Last code handed to CheckError, exposed through LastErrorNumber.
		/// </summary>
		private int m_lastError;

		private static int m_crtLoaded = 0;
		/// <summary>
		/// Static, so all LFile instances share one minute counter for the execution timer.
		/// </summary>
		private static int s_execTimerCount;
		private string m_fileName;
		private string m_password;

		// Internal Properties
		private SKLFTYPES	m_type;
		/// <summary>
		/// Kept as an int and cast to and from SKLFOPENFLAGS by LFOpenFlags; passed unchanged to
		/// the native open call.
		/// </summary>
		private int			m_openFlags;
		/// <summary>
		/// Semaphore handle from SemOpen; zero means none is open, which SemOpen, SemClose and
		/// SemTest all test.
		/// </summary>
		private int			m_semHandle;
		private string		m_semPath;
		private string		m_semPrefix;
		private SKSEMTYPES	m_semType;

		// unmanaged ptr
		private sbyte*		m_dateFormat;
		/// <summary>
		/// The date format above and this time format are native ANSI strings; the date and time
		/// parsers read them, and DateFormat copies the date format into a new managed string on
		/// each read.
		/// </summary>
		private sbyte*		m_timeFormat;
		private bool		m_bUseLastUsedTime;
		/// <summary>
		/// Interval of the status timer in seconds; zero stops the timer.
		/// </summary>
		private int			m_statusChkInterval;
		/// <summary>
		/// Run-time limit in minutes, because the execution timer ticks once every 60000 ms; zero
		/// means no limit.
		/// </summary>
		private int			m_execTime;

		private int			m_cpAlgorithm;
		private string		m_cpDrive;
		private string		m_cpFile;
		private int			m_cpTolerance;
		private int			m_cpFlags;

		private bool		m_ezTrial;
		/// <summary>
		/// Raw return of the native trial-open call made in Open; CheckStatus substitutes it for an
		/// expired result from the trial test when it is not itself the expired code.
		/// </summary>
		private int			m_ezTrialReturn;
		private bool		m_bUseEZTrigger;
		private int			m_tcSeed;
		private int			m_tcRegKey2Seed;

		/// <summary>
		/// Shadow of the replacement Enabled property; gates reopening, trial-only writes and
		/// StatusChanged raising.
		/// </summary>
		private bool		m_bEnabled;

		private int			m_lastReturnedCPCompno;
		private int			m_lastUsedCPAlgorithms;

		private Bitmap		m_bitmap;

		/// <summary>
		/// Records every code in m_lastError, then returns it. Codes 0, 1, 22 and 30 return at once
		/// without an event. Every other code, including any value not listed in the switch, falls
		/// out of the switch and raises Error. For example, CheckError(11) sets m_lastError to 11,
		/// raises Error and returns 11.
		/// </summary>
		private int CheckError(int code)
		{
			m_lastError = code;

			switch (code)
			{
				case 0:		// Argument Error
				case 1:		// OK
				case 22:	// NONE (EZTrial)
				case 30:	// CRITICAL
					return code;
				case 2:		// File Read Error
					break;
				case 3:		// File Write Error
					break;
				case 4:		// Expired
					break;
				case 5:		// EZ Eval Limit
					break;
				case 6:		// File Not Authentic
					break;
				case 7:		// Time Error
					break;
				case 8:		// Wrong File Type
					break;
				case 9:		// File No Longer Locked
					break;
				case 10:	// File In Use
					break;
				case 11:	// File Not Found
					break;
				case 12:	// File Already Exists
					break;
				case 13:	// File Open Error
					break;
				case 14:	// Internal Program Error
					break;
				case 15:	// Network Configuration
					break;
				case 16:	// Serial Number Error
					break;
				case 17:	// Serial Number Already Set
					break;
				case 18:	// No Password Set
					break;
				case 19:	// File Already Locked
					break;
				case 20:	// File Opened With Diff Options
					break;
				case 21:	// File Is Unregistered
					break;
				case 23:	// No Semaphore Records
					break;
				case 24:	// Semaphore Record Error
					break;
				case 25:	// Copy Protect File Error
					break;
				case 26:	// Invalid User
					break;
				case 27:	// Not EZTrial File
					break;
				case 28:	// Cannot Reset EZTrial
					break;
				case 29:	// Software Upgrade Needed
					break;
			}

			// Reached by all the empty case arms and by unlisted codes alike.
			raise_Error();
			return code;
		}

		/// <summary>
		/// Status check used by property setters and IsExpired. Returns 1 when the license counts
		/// as expired and 0 otherwise. Unlike the three-argument overload, it has no force flag:
		/// bExpired stays false, so only a changed status or a pending change raises StatusChanged.
		/// </summary>
		private int CheckStatus()
		{
			int		retcode;
			bool	bExpired, bStatus;
			bool	isDesignMode;

			bExpired = false;
			bStatus = true;
			isDesignMode = this.DesignMode;

			// In design mode or with no open file there is nothing to check, and the method
			// reports 1.
			if (isDesignMode || m_handle == 0)
				return(1);

			retcode = m_lastStatus;

			// Trial mode asks the native trial test for a status; the detailed code comes back
			// through the 4-byte unmanaged int.
			if (m_ezTrial && !this.DesignMode)
			{
				int* pTemp = (int*)Marshal.AllocHGlobal(4).ToPointer();
				*pTemp = 0;
				retcode = pp_eztrial1test( m_handle, pTemp );

				// A trial test that reports expiry is replaced by the code Open remembered, unless
				// that code was itself the expired code.
				if (retcode == SK_EXPIRED && m_ezTrialReturn != SK_EXPIRED)
					retcode = m_ezTrialReturn;

				// A zero return means the real status is in *pTemp. It becomes retcode and goes
				// through CheckError, which raises Error unless the code is in the pass-through
				// set. bStatus keeps its initial true here.
				if (retcode == 0)
				{
					retcode = *pTemp;
					int tempret = CheckError( *pTemp );
				}
				else
				{
					// Any other nonzero return counts as expired only when it is the expired or
					// clock-turned-back code.
					bStatus = ( retcode == SK_EXPIRED || retcode == SK_CLOCKTURNEDBACK ) ? true : false;
				}
				Marshal.FreeHGlobal(new IntPtr(pTemp));

				// Specific events fire only on a transition away from m_lastStatus, so repeated
				// checks with the same status stay quiet.
				if (retcode != m_lastStatus)
				{
					switch (retcode)
					{
						case SK_COPYFAILED:
							raise_CPCheckFailed();
							break;
						case SK_EXPIRED:
							raise_Expired();
							bStatus = true;
							break;
						case SK_CLOCKTURNEDBACK:
							raise_ClockTurnedBack();
							break;
					}
				}
			}
			else
			{
				// Outside trial mode, the native expiry call decides: any nonzero result means
				// expired.
				if (pp_expired ( m_handle ) != 0)
					bStatus = true;
				else
					bStatus = false;

				// Expired is raised only on the first check that finds expiry. Once m_lastStatus
				// is the expired code, this branch is skipped and the clock test runs instead.
				if (bStatus && m_lastStatus != SK_EXPIRED)
				{
					retcode = SK_EXPIRED;
					raise_Expired();
				}
				else
				{
					if (IsClockTurnedBack && m_lastStatus != SK_CLOCKTURNEDBACK)
					{
						retcode = SK_CLOCKTURNEDBACK;
						raise_ClockTurnedBack();
					}
				}
			}
			// The new status is committed and reported only while enabled. When disabled, the
			// change is marked pending and m_lastStatus keeps its old value, so the next enabled
			// check still sees the difference.
			if (retcode != m_lastStatus || bExpired || m_statusChgPending)
			{
				//  To fix random crash if forms closed and a status change
				//  happens

				if ( true == m_bEnabled )
				{
					m_lastStatus = retcode;
					m_statusChgPending = false;

					//  raise the event only if the control has not been disabled

					if ( true == m_bEnabled )
						raise_StatusChanged( m_startup);
				}
				else
				{
					m_statusChgPending = true;
				}
			}

			// Every check made with an open file also stamps the last-used date, and the time too
			// unless UseLastUsedTime is false.
			UpdateLastUsedDate( 0 );

			// Maps bStatus to 1 or 0 for callers such as IsExpired.
			return(( bStatus ) ? 1 : 0);
		}

		/// <summary>
		/// Same status logic as the parameterless overload, used by Open, the status timer, the
		/// trigger dialogs, Transfer and ForceStatusChanged. Only forceChange changes the result:
		/// true raises StatusChanged while enabled even when the status is unchanged.
		/// </summary>
		private int CheckStatus(bool fromTimer, bool checkStatus, bool forceChange)
		{
			int		retcode;
			bool	bStatus;
			bool	isDesignMode;

			isDesignMode = this.DesignMode;
			bStatus = true;

			if ( !isDesignMode && m_handle != 0)
			{
			retcode = m_lastStatus;

			if (m_ezTrial && !this.DesignMode)
			{
				int* pTemp = (int*)Marshal.AllocHGlobal(4).ToPointer();
				*pTemp = 0;
				retcode = pp_eztrial1test( m_handle, pTemp );

				// If reset occured during call to test then
				// just act as though we are in the initial
				// trial period and return original error code

				if (retcode == SK_EXPIRED && m_ezTrialReturn != SK_EXPIRED)
					retcode = m_ezTrialReturn;

				if ( retcode == 0 )
				{
					retcode = *pTemp;
					int tempret = CheckError( *pTemp );
				}
				else
				{
					bStatus = ( retcode == SK_EXPIRED || retcode == SK_CLOCKTURNEDBACK ) ? true : false;
				}
				Marshal.FreeHGlobal(new IntPtr(pTemp));

				if (retcode != m_lastStatus)
				{
					switch (retcode)
					{
						case SK_COPYFAILED:
							raise_CPCheckFailed();
							break;
						case SK_EXPIRED:
							bStatus = true;
							raise_Expired();
							break;
						case SK_CLOCKTURNEDBACK:
							raise_ClockTurnedBack();
							break;
						default:
							break;
					}
				}
			}
			else
			{
				if (pp_expired ( m_handle ) != 0)
					bStatus = true;
				else
					bStatus = false;

				if (bStatus && m_lastStatus != SK_EXPIRED)
				{
					retcode = SK_EXPIRED;
					raise_Expired();
				}
				else
				{
					if (IsClockTurnedBack && m_lastStatus != SK_CLOCKTURNEDBACK)
					{
						retcode = SK_CLOCKTURNEDBACK;
						raise_ClockTurnedBack();
					}
				}
			}
			// forceChange lets callers such as Open and ForceStatusChanged raise StatusChanged
			// after a state change that left the status code the same.
			if (retcode != m_lastStatus || forceChange || m_statusChgPending)
			{
				//  To fix random crash if forms closed and a status change
				//  happens

				if ( true == m_bEnabled )
				{
					m_lastStatus = retcode;
					m_statusChgPending = false;

					//  raise the event only if the control has not been
					//  disabled
					if ( true == m_bEnabled )
						raise_StatusChanged( m_startup);
				}
				else
				{
					m_statusChgPending = true;
				}
			}

			UpdateLastUsedDate( 0 );
			}
			// In design mode or with no handle, the whole block is skipped and bStatus stays true,
			// so this also returns 1.
			return(( bStatus ) ? 1 : 0);
		}

		/// <summary>
		/// Opens m_fileName when no handle exists or when reopen is true; otherwise it reports
		/// success and leaves the existing handle alone. The name and password are copied into ANSI
		/// buffers, and the native handle comes back through a 4-byte out-pointer that is freed
		/// before returning.
		/// </summary>
		private int Open(bool reopen)
		{
			int result;

			int* pTemp   = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* pHandle = (int*)Marshal.AllocHGlobal(4).ToPointer();
			*pHandle = 0;

			// With no file name and no handle there is nothing to open, and success is returned.
			if ( m_fileName == "" && m_handle == 0 )
				return(SK_OK);

			IntPtr pszPassword = Marshal.StringToHGlobalAnsi(m_password);

			IntPtr pszFileName = Marshal.StringToHGlobalAnsi(m_fileName);

			if ( ( m_handle == 0 ) || reopen )
			{
				// Closing first makes a reopen drop the old handle before the new one replaces it.
				Close();
				// The trial open is used only at run time while enabled; otherwise the plain open
				// below runs with the stored flags and file type.
				if ( m_ezTrial && !this.DesignMode && m_bEnabled)
				{
					m_ezTrialReturn = pp_eztrial1( (sbyte*)pszFileName.ToPointer(), (sbyte*)pszPassword.ToPointer(), pTemp, pHandle);
					result = m_ezTrialReturn;
					// A zero return means the detailed code is in *pTemp. Any other return is
					// treated as success, and that return stays in m_ezTrialReturn for CheckStatus
					// to use.
					if ( result == 0 )
						result = *pTemp;
					else
						result = SK_OK;

					m_handle = *pHandle;
				}
				else
				{
					result = pp_lfopen( (sbyte*)pszFileName.ToPointer(), m_openFlags, (int)m_type, (sbyte*)pszPassword.ToPointer(), pHandle);
				}

				// -1 guarantees the forced check below, and any later check, sees a change from
				// the stored status.
				m_lastStatus = -1;

				if ( result == SK_OK )
				{
					m_handle = *pHandle;
					// When enabled, a forced status check raises StatusChanged right after
					// opening; m_startup is cleared only afterwards.
					if (m_bEnabled)
					{
						CheckStatus( false, true, true );
						m_startup = false;
					}
				}
			}
			else
			{
				result = SK_OK;
			}

			Marshal.FreeHGlobal(new IntPtr(pHandle));
			Marshal.FreeHGlobal(new IntPtr(pTemp));

			Marshal.FreeHGlobal( pszFileName );
			Marshal.FreeHGlobal( pszPassword );

			return result;
		}

		/// <summary>
		/// Closes the native handle and zeroes m_handle whatever the close returns; with no handle
		/// it just reports success.
		/// </summary>
		private int Close()
		{
			int result;

			if ( m_handle != 0 )
			{
				result = pp_lfclose( m_handle );
				m_handle = 0;
			}
			else
			{
				result = SK_OK;
			}

			return result;
		}

		private string GetFile()
		{
			return m_fileName;
		}

		/// <summary>
		/// Writes the last-used stamp through the native update call. Bits are combined from the
		/// arguments: reset adds SKUPDDATE_RESET and a false UseLastUsedTime adds SKUPDDATE_NOTIME,
		/// so reset 1 with the time off sends both bits. With no handle it reports success.
		/// </summary>
		private int UpdateLastUsedDate( int reset)
		{
			int result;

			if ( m_handle != 0 )
			{
				int buffer1 = 0;

				if ( reset != 0 )
					buffer1 |= SKUPDDATE_RESET;

				if ( !m_bUseLastUsedTime )
					buffer1 |= SKUPDDATE_NOTIME;

				result = CheckError( pp_upddate(m_handle, buffer1) );
			}
			else
			{
				result = SK_OK;
			}

			return result;
		}

		/// <summary>
		/// Reads a three-part date or time field into the caller's out-pointers.
		/// </summary>
		private int GetVar(int field, int* month_hours, int* day_minutes, int* year_secs)
		{
			// With no file name and no handle, it returns success without writing to the outputs.
			if ( m_fileName == "" && m_handle == 0 )
				return SK_OK;

			int t = pp_getvardate( m_handle, field, month_hours, day_minutes, year_secs );

			// On failure all three parts are zeroed, so callers read 0/0/0 rather than partial
			// values.
			if ( t != SK_OK )
			{
				(*day_minutes) = 0;
				(*month_hours) = 0;
				(*year_secs) = 0;
			}

			return t;
		}

		/// <summary>
		/// Reads a numeric field through a temporary 4-byte unmanaged int and copies it to *value;
		/// a failed read yields 0.
		/// </summary>
		private int GetVar(int field, int* value)
		{
			if ( m_fileName == "" && m_handle == 0 )
				return SK_OK;

			int* pNumber = (int*)Marshal.AllocHGlobal(4).ToPointer();

			int t = pp_getvarnum( m_handle, field, pNumber );

			if ( t != SK_OK )
			{
				*pNumber = 0;
			}

			*value = *pNumber;

			Marshal.FreeHGlobal(new IntPtr(pNumber));

			return t;
		}

		/// <summary>
		/// Reads a text field into the caller's buffer, which must be large enough for the field. A
		/// failed read stores a zero first byte, so the buffer reads as an empty string.
		/// </summary>
		private int GetVar(int field, sbyte* value)
		{
			if ( m_fileName == "" && m_handle == 0 )
				return SK_OK;

			int t = pp_getvarchar( m_handle, field, value );

			if ( t != SK_OK )
			{
				(*value) = 0;
			}

			return t;
		}

		/// <summary>
		/// Writes a numeric field, or reports success without writing when there is no file name
		/// and no handle. Errors are left to the caller's CheckError.
		/// </summary>
		private int SetVar( int field, int value )
		{
			int result;
			if ( m_fileName == "" && m_handle == 0 )
			{
				result = SK_OK;
			}
			else
			{
				result = pp_setvarnum(m_handle, field, value);
			}

			return result;
		}

		private int SetVar( int field, sbyte* value )
		{
			int result;

			if ( m_fileName == "" && m_handle == 0 )
			{
				result = SK_OK;
			}
			else
			{
				result = pp_setvarchar( m_handle, field, value );
			}

			return result;
		}

		/// <summary>
		/// Public date write that passes the three parts straight to the native call with m_handle,
		/// without the no-file test the other setters use.
		/// </summary>
		public int SetVarDate( SKGETVARDATE field, int month_hours, int day_minutes, int year_secs )
		{
			return CheckError( pp_setvardate( m_handle, (int)field, month_hours, day_minutes, year_secs ) );
		}

		/// <summary>
		/// Parses the ANSI text with the stored date format, then writes month, day and year in
		/// that order. The caller wraps the result in CheckError.
		/// </summary>
		private int SetVarDate( int field, sbyte* date )
		{
			int result;
			int mm = 0, dd = 0, yyyy = 0;

			StringToDate( date, m_dateFormat, ref yyyy, ref mm, ref dd );

			result = pp_setvardate( m_handle, field, mm, dd, yyyy );
			return result;
		}

		/// <summary>
		/// Parses a time string with the stored time format and writes hours, minutes and seconds
		/// through the same native date call, with hours in the month slot, minutes in the day slot
		/// and seconds in the year slot.
		/// </summary>
		private int SetVarTime( int field, sbyte* time )
		{
			int result;

			int hh = 0, mm = 0, ss = 0;

			StringToTime( time, m_timeFormat, ref ss, ref mm, ref hh );

			result = pp_setvardate( m_handle, field, hh, mm, ss );
			return result;
		}

		/// <summary>
		/// Splits a string into up to three alphanumeric runs copied into part1, part2 and part3,
		/// and returns how many are non-empty. For example, "7-8-9" gives "7", "8", "9" and returns
		/// 3. The part buffers must hold their run plus a terminator.
		/// </summary>
		private int ParseDateString( sbyte* dateString, sbyte* part1, sbyte* part2, sbyte* part3)
		{
			sbyte* pos;
			sbyte* num_start = dateString;
			*part3 = 0;
			*part2 = 0;
			*part1 = 0;

			bool done = false;
			pos = part1;
			int length = (int)strlen(num_start);
			int index = 0;
			// Non-alphanumeric characters end the current run and are skipped. The next
			// alphanumeric character then stops the loop, leaving num_start on the start of the
			// following run. A leading separator, as in "/1/2", ends part1 before it gets any
			// characters.
			while (index < length)
			{
				if (isalnum( *num_start ) != 0)
				{
					if (done)
						break;
					*pos = *num_start;
					pos += 1;
					num_start += 1;
				}
				else
				{
					done = true;
					num_start += 1; // skip the '/' character...
				}
				index += 1;
			}
			*pos = 0;

			done = false;
			pos = part2;
			length = (int)strlen(num_start);
			index = 0;
			while (index < length)
			{
				if (isalnum(*num_start) != 0)
				{
					if (done)
						break;
					*pos = *num_start;
					pos += 1;
					num_start += 1;
				}
				else
				{
					done = true;
					num_start += 1; // skip the '/' character...
				}
				index += 1;
			}
			*pos = 0;

			// The last run copies until the first separator or the end, so any trailing text after
			// it is ignored.
			done = false;
			pos = part3;
			length = (int)strlen(num_start);
			index = 0;
			while (index < length)
			{
				if (isalnum(*num_start) != 0)
				{
					*pos = *num_start;
					pos += 1;
					num_start += 1;
				}
				else
				{
					break;
				}
				index += 1;
			}
			*pos = 0;

			// Counts the parts that received characters. For example, "7/8" returns 2 with part3
			// empty.
			int ret = 0;

			if (*part1 != 0) ret++;
			if (*part2 != 0) ret++;
			if (*part3 != 0) ret++;

			return ret;
		}

		/// <summary>
		/// Finds the index of the first Y, M and D in the format, case-insensitively; a missing
		/// letter gets the string length. Each field's order position is then the number of fields
		/// whose index is lower. For "MM/DD/YYYY", y=6, m=0 and d=3, so monthPos=0, dayPos=1 and
		/// yearPos=2.
		/// </summary>
		private void DatePositions( sbyte* format, ref int yearPos, ref int monthPos, ref int dayPos )
		{
			int d = 0;
			int m = 0;
			int y = 0;

			int count = 0;
			while (format[count] != 0)
			{
				if (toupper(format[count]) == 'Y') break;
				count++;
			}
			y = count;

			count = 0;
			while (format[count] != 0)
			{
				if (toupper(format[count]) == 'M') break;
				count++;
			}
			m = count;

			count = 0;
			while (format[count] != 0)
			{
				if (toupper(format[count]) == 'D') break;
				count++;
			}
			d = count;

			dayPos = 0;
			monthPos = 0;
			yearPos = 0;

			// Two missing letters share the same index and therefore the same position.
			if (y > m) yearPos = yearPos + 1;
			if (y > d) yearPos = yearPos + 1;
			if (m > y) monthPos = monthPos + 1;
			if (m > d) monthPos = monthPos + 1;
			if (d > y) dayPos = dayPos + 1;
			if (d > m) dayPos = dayPos + 1;
		}

		/// <summary>
		/// Converts text to a year with a two-digit window: 0 to 69 become 2000 to 2069, 70 to 99
		/// become 1900 to 1999, and larger values stay as they are. For example, "5" gives 2005,
		/// "85" gives 1985 and "1999" stays 1999. Results outside 1 to 9999, such as "-5", become
		/// -1.
		/// </summary>
		private int StringToYear( sbyte* text )
		{
			int ret = atol( text );
			if (ret >= 0 && ret < 70)
				ret += 2000;
			else
				if (ret >= 70 && ret < 100)
					ret += 1900;
			if (ret == 0 && *text != 0)
			{
				if (*text != '0')
					ret = -1;
			}
			else
				if (!IsValidYear(ret))
					ret = -1;

			return ret;
		}

		/// <summary>
		/// Converts text to a day of 1 to 31, or -1. Text whose value is 0 stays 0 only when it
		/// begins with '0'. For example, "0" gives 0, "x" gives -1, "32" gives -1, and an empty
		/// string gives -1 because 0 fails the range test.
		/// </summary>
		private int StringToDay( sbyte* text )
		{
			int ret = atol( text );

			if (ret == 0 && *text != 0)
			{
				if (*text != '0')
					ret = -1;
			}
			else
				if (IsValidDay(ret) == false)
					ret = -1;

			return ret;
		}

		private bool IsValidYear(int year)
		{
			return year > 0 && year <= 9999;
		}

		private bool IsValidMonth(int month)
		{
			return ( month >= 1 ) && ( month <= 12 );
		}

		private bool IsValidDay(int day)
		{
			return ( day >= 1 ) && ( day <= 31 );
		}

		private bool IsValidHour(int hour)
		{
			return ( hour >= 0 ) && ( hour < 24 );
		}

		/// <summary>
		/// Accepts 0 through 60 inclusive; IsValidSecond below reuses this range.
		/// </summary>
		private bool IsValidMinute( int minute)
		{
			return ( minute >= 0 ) && ( minute <= 60 );
		}

		private bool IsValidSecond(int second)
		{
			return IsValidMinute(second);
		}

		/// <summary>
		/// Creates the status timer at run time only. The interval is in milliseconds, so 300
		/// seconds becomes 300000. With the control as SynchronizingObject, Elapsed is marshalled
		/// onto the control's thread, so status events reach handlers there.
		/// </summary>
		private void InitStatusTimer(int seconds)
		{
			if (!DesignMode)
			{
				pStatusTimer = new System.Timers.Timer();
				pStatusTimer.Interval = seconds * 1000;
				pStatusTimer.Elapsed += new System.Timers.ElapsedEventHandler ( OnStatusTimeEvent );
				pStatusTimer.SynchronizingObject = this;
				pStatusTimer.Enabled = true;
				pStatusTimer.Start();

				m_statusInit = true;
			}
		}

		[Description("Returns/sets the path and/or location of the license file.")]
		[Category("Protection PLUS")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LFName
		{
			get
			{
				return m_fileName;
			}
			// Setting the name reopens the file at run time while enabled, dropping any old
			// handle. In the designer, or while disabled, only the name is stored.
			set
			{
				m_fileName = value;

				if (!this.DesignMode)
				{
					//  Only reopen the file again if the control has NOT
					//  been disabled
					if ( m_bEnabled == true )
						CheckError(Open( true ));
				}
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int LFChecksum
		{
			// Reads the checksum field through a temporary unmanaged int; a failed read returns 0
			// and raises Error through CheckError.
			get
			{
				int* pChecksum = (int*)Marshal.AllocHGlobal(4).ToPointer();

				CheckError(GetVar( SK_GNUM_CHECKSUM, pChecksum ));
				int t = *pChecksum;
				Marshal.FreeHGlobal(new IntPtr(pChecksum));

				return t;
			}
		}

		[Category("Protection PLUS")]
		[DefaultValue(1)]
		[Description("Returns/sets type of license file")]
		public SKLFTYPES LFType
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		[DefaultValue(0)]
		[Category("Protection PLUS")]
		[Description("Returns/sets the flags used to open the license file.")]
		public SKLFOPENFLAGS LFOpenFlags
		{
			get
			{
				return (SKLFOPENFLAGS)m_openFlags;
			}
			set
			{
				m_openFlags = (int)value;
			}
		}

		[Description("Returns/sets the password used to open the license file.")]
		[Category("Protection PLUS")]
		[DefaultValue("")]
		public string LFPassword
		{
			get
			{
				return m_password;
			}
			set
			{
				m_password = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int LastErrorNumber
		{
			get
			{
				return m_lastError;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int LFHandle
		{
			get
			{
				return m_handle;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsLFOpen
		{
			get
			{
				return m_handle != 0;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int DaysLeft
		{
			get
			{
				int* pDaysLeft = (int*)Marshal.AllocHGlobal(4).ToPointer();

				// A failed native call reports 0 days rather than whatever was left in the buffer.
				int t = CheckError(pp_daysleft(m_handle, pDaysLeft));

				if (t != SK_OK)
				{
					*pDaysLeft = 0;
				}

				int ret = *pDaysLeft;
				Marshal.FreeHGlobal(new IntPtr(pDaysLeft));

				return ret;
			}
		}

		[DefaultValue(0)]
		[Description("Returns/sets the value stored in the Expiration Count field in the license file.  Checked when ExpireMode='E'.")]
		[Category("Protection PLUS")]
		[Browsable(false)]
		public int ExecutionCount
		{
			// Reads the expiration count field; values and errors follow GetVar.
			get
			{
				int* DataBuffer = (int*)Marshal.AllocHGlobal(4).ToPointer();
				CheckError(GetVar(SK_GVARNUM_EXPIRECOUNT, DataBuffer));
				int ret = *DataBuffer;
				Marshal.FreeHGlobal(new IntPtr(DataBuffer));

				return ret;
			}
			// After writing, the execution-timer expiry flag is cleared and a status check runs,
			// so Expired or StatusChanged can fire for the new count. The limit, install and user
			// setters below follow the same pattern.
			set
			{
				CheckError(SetVar(SK_GVARNUM_EXPIRECOUNT, value));
				m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		[Browsable(false)]
		[DefaultValue(0)]
		[Category("Protection PLUS")]
		[Description("Returns/sets the value stored in the Expiration Limit field in the license file.  Checked when ExpireMode='E'.")]
		public int ExecutionsAllowed
		{
			set
			{
				CheckError(SetVar( SK_GVARNUM_EXPIRELIMIT, value));
				m_execTimerExpired = 0;
				CheckStatus();
			}
		}

		[Browsable(false)]
		[Category("Protection PLUS")]
		[DefaultValue(0)]
		[Description("Returns/sets the number of minutes the application should run before indicating expiration.")]
		public int ExecutionTimeAllowed
		{
			get
			{
				return m_execTime;
			}
			// The first run-time assignment made while enabled starts the one-minute execution
			// timer. Later assignments only change m_execTime, which OnExecTimeEvent compares with
			// its tick count. For example, 30 expires after the thirtieth minute tick.
			set
			{
				m_execTime = value;
				m_execTimerExpired = 0;

				if (( !this.DesignMode && !m_ExecTimerInit ) && m_bEnabled == true)
				{
					SetExecTimer();
					m_ExecTimerInit = true;
				}
			}
		}

		[Category("Protection PLUS")]
		[Description("Returns/sets the value stored in the Hard Expiration Date field in the license file.  Date is formatted using the Date Format property.")]
		[Browsable(false)]
		[DefaultValue("0/0/0")]
		public string ExpireDateHard
		{
			// The text is parsed with the stored date format before the write, then the expiry
			// flag is cleared and status rechecked.
			set
			{
				IntPtr pbuffer = Marshal.StringToHGlobalAnsi( value );

				CheckError(SetVarDate( SK_GDATE_EXPIREHARD, (sbyte*)pbuffer.ToPointer() ));
				m_execTimerExpired = 0;

				Marshal.FreeHGlobal( pbuffer );
				this.CheckStatus();
			}
		}

		[DefaultValue("0/0/0")]
		[Category("Protection PLUS")]
		[Browsable(false)]
		[Description("Returns/sets the value stored in the Soft Expiration Date field in the license file.  Date is formatted using the Date Format property.")]
		public string ExpireDateSoft
		{
			set
			{
				IntPtr pbuffer = Marshal.StringToHGlobalAnsi( value );

				CheckError(SetVarDate( SK_GDATE_EXPIRESOFT, (sbyte*)pbuffer.ToPointer() ));
				m_execTimerExpired = 0;

				this.CheckStatus();

				Marshal.FreeHGlobal( pbuffer );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string ExpireMode
		{
			// The 256-byte buffer starts with a zero byte, so a skipped or failed read returns an
			// empty string.
			get
			{
				sbyte* buffer = (sbyte*)Marshal.AllocHGlobal(256).ToPointer();
				*buffer = 0;

				CheckError(GetVar(SK_GVARCHAR_EXPIREMODE, buffer));
				string t = new string( buffer );
				Marshal.FreeHGlobal(new IntPtr(buffer));

				return t;
			}
			set
			{
				// An empty value does nothing.
				if (value.Length > 0)
				{
					string Buffer1 = value.ToUpper();

					IntPtr pBuffer = Marshal.StringToHGlobalAnsi( Buffer1 );

					sbyte* szValue = (sbyte*) pBuffer.ToPointer();
					// Only the first character is kept after uppercasing. For example, "demo"
					// becomes "DEMO" and then "D".
					szValue[1] = 0;

					// Only D, E, N, P and S are written. Any other letter is reported as
					// SK_INTERNAL through CheckError, raising Error, and the file is not changed.
					switch ( (char)*szValue )
					{
					case 'D':
					case 'E':
					case 'N':
					case 'P':
					case 'S':
						CheckError(SetVar(SK_GVARCHAR_EXPIREMODE, szValue));
						m_execTimerExpired = 0;
						this.CheckStatus();
						break;
					default:
						CheckError(SK_INTERNAL);
						break;
					}

					Marshal.FreeHGlobal( pBuffer );
				}
			}
		}

		[Category("Protection PLUS")]
		[Description("Returns/sets whether to use the EZTrial algorithm.")]
		[DefaultValue(0)]
		public bool EZTrial
		{
			get
			{
				return m_ezTrial;
			}
			// Only stored; the trial path is chosen the next time Open runs.
			set
			{
				m_ezTrial = value;
			}
		}

		[DefaultValue(0)]
		[Description("Returns/sets the value stored in the Installation Limit field in the license file.")]
		[Category("Protection PLUS")]
		[Browsable(false)]
		public int InstallsAllowed
		{
			set
			{
				CheckError( SetVar(SK_GVARNUM_INSTALLIMIT, value) );
				m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		[Browsable(false)]
		[DefaultValue(0)]
		[Category("Protection PLUS")]
		[Description("Returns/sets the value stored in the Installation Count field in the license file.")]
		public int InstallCount
		{
			set
			{
				CheckError( SetVar(SK_GVARNUM_INSTALLCOUNT, value) );
				m_execTimerExpired = 0;
				this.CheckStatus();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsClockTurnedBack
		{
			// A native validation result of exactly 1 means the clock is fine; any other value
			// reports it as turned back.
			get
			{
				int result;

				if (pp_valdate(m_handle) == 1)
					result = 0;
				else
					result = 1;

				return result != 0;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsDemo
		{
			// Reads ExpireMode on each access. In ASCII the test accepts codes 68, 69 and 83, that
			// is 'D', 'E' and 'S', so modes N and P count as not demo.
			get
			{
				string str = null;
				str = this.ExpireMode;

				bool result;

				if (str.Length > 0)
				{
					int mode = str[0];

					if (( mode > 67 && ( mode <= 69 || mode == 83 )))
						result = true;
					else
						result = false;
				}
				else
				{
					// An empty mode reports code 27 through CheckError, raising Error, and is
					// treated as demo.
					CheckError(27);
					result = true;
				}

				return result;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsExpired
		{
			// An expired execution timer answers at once. Otherwise the answer comes from the
			// parameterless CheckStatus, with its events and last-used update; it is true whenever
			// that returns 1, including with no open file.
			get
			{
				int result;

				if (m_execTimerExpired != 0)
					result = 1;
				else
					if (CheckStatus() != 0)
						result = 1;
					else
						result = 0;

				return (result == 0) ? false : true;
			}
		}

		[Category("Protection PLUS")]
		[Description("Returns/sets the value stored in the Last Used Date field in the license file.  Date is formatted using the Date Format property.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue("0/0/0")]
		[Browsable(false)]
		public string LastUsedDate
		{
			// The trimmed text is parsed with the stored date format. The ANSI buffer is freed
			// before the status check, which does not need it.
			set
			{
				//  Clean up the date string so that it doesn't contain
				//  any trailing or leading spaces
				string trimmed = value.Trim();

				IntPtr pwBuffer = Marshal.StringToHGlobalAnsi( trimmed );

				sbyte* buffer = (sbyte*) pwBuffer.ToPointer();

				CheckError(SetVarDate( SK_GDATE_LASTUSEDDATE, buffer ));
				m_execTimerExpired = 0;
				Marshal.FreeHGlobal( pwBuffer );
				CheckStatus();
			}
		}

		[Browsable(false)]
		[Category("Protection PLUS")]
		[DefaultValue("00:00:00")]
		[Description("Returns/sets the value stored in the Last Used Time field in the license file.  If UseLastUsedTime property is FALSE then 00:00:00 is used.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string LastUsedTime
		{
			set
			{
				IntPtr pwBuffer = Marshal.StringToHGlobalAnsi( value );

				sbyte* buffer = (sbyte*) pwBuffer.ToPointer();

				CheckError(SetVarTime( SK_GTIME_LASTUSEDTIME, buffer ));
				m_execTimerExpired = 0;
				Marshal.FreeHGlobal( pwBuffer );

				CheckStatus();
			}
		}

		[Description("Returns/sets whether or not to use the time when determining if the system clock has been turned back.")]
		[DefaultValue(1)]
		[Category("Protection PLUS")]
		public bool UseLastUsedTime
		{
			get
			{
				return m_bUseLastUsedTime;
			}
			// Turning time tracking off also writes "12:00:00 AM" as the last-used time, so the
			// stored time is fixed from then on. Later last-used updates carry the no-time flag.
			set
			{
				m_bUseLastUsedTime = value;

				if ( !m_bUseLastUsedTime )
				{
					LastUsedTime = "12:00:00 AM";
				}

				m_execTimerExpired = 0;

				CheckStatus();
			}
		}

		[Description("Returns/sets the format of the date properties of this component")]
		[Category("Protection PLUS")]
		public string DateFormat
		{
			// Builds a new managed string from the native format buffer on every read; there is no
			// setter.
			get
			{
				return new string( m_dateFormat );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[Category("Protection PLUS")]
		[Description("Returns the number of workstations allowed to be licensed.  This is the same value as the UsersAllowed property.")]
		public int FloatingUsersAllowed
		{
			// Alias of UsersAllowed in both directions.
			get
			{
				return UsersAllowed;
			}
			set
			{
				UsersAllowed = value;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int FloatingUsersCount
		{
			// Users counted as in use are the allowed count minus the free semaphore slots,
			// floored at 0. For example, 10 allowed and 3 free gives 7; if 12 are reported free,
			// the result is 0.
			get
			{
				int myAvail;
				int myUsers;
				int myCount;

				myAvail = SemAvail;

				myUsers = UsersAllowed;

				myCount = myUsers - myAvail;

				if (myCount < 0) myCount = 0;
				return myCount;
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Returns/sets the value stored in the LAN Limit field in the license file.  This is the same value as the FloatingUsersAllowed property.")]
		public int UsersAllowed
		{
			get
			{
				int* pLicensedUsers = (int*)Marshal.AllocHGlobal(4).ToPointer();

				CheckError(GetVar( SK_GVARNUM_LANLIMIT, pLicensedUsers ));

				int ret = *pLicensedUsers;

				Marshal.FreeHGlobal(new IntPtr(pLicensedUsers));

				return ret;
			}
			set
			{
				CheckError(SetVar( SK_GVARNUM_LANLIMIT, value));
				m_execTimerExpired = 0;
				CheckStatus();
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int SemAvail
		{
			// Counts free semaphore slots from the stored type, path and prefix; a failed count
			// returns 0, after Error has been raised by CheckError.
			get
			{
				int* pnValue = (int*)Marshal.AllocHGlobal(4).ToPointer();

				IntPtr pSemPath = Marshal.StringToHGlobalAnsi( m_semPath );

				IntPtr pSemPrefix = Marshal.StringToHGlobalAnsi( m_semPrefix );

				int t = CheckError(pp_semcount( m_handle, (int)m_semType, (sbyte*) pSemPath.ToPointer(), (sbyte*) pSemPrefix.ToPointer(), pnValue) );

				int ret = *pnValue;
				Marshal.FreeHGlobal(new IntPtr(pnValue));

				Marshal.FreeHGlobal( pSemPath );
				Marshal.FreeHGlobal( pSemPrefix );

				if (t != SK_OK)
					ret = 0;

				return ret;
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int SemUsed
		{
			// Same pattern as SemAvail, but asks for the slots in use.
			get
			{
				int* pValue = (int*)Marshal.AllocHGlobal(4).ToPointer();

				IntPtr pSemPath = Marshal.StringToHGlobalAnsi( m_semPath );

				IntPtr pSemPrefix = Marshal.StringToHGlobalAnsi( m_semPrefix );

				int semResult = CheckError(pp_semused( m_handle, (int)m_semType, (sbyte*) pSemPath.ToPointer(), (sbyte*) pSemPrefix.ToPointer(), pValue ));

				int ret = *pValue;
				Marshal.FreeHGlobal(new IntPtr(pValue));

				Marshal.FreeHGlobal( pSemPath );
				Marshal.FreeHGlobal( pSemPrefix );

				if (semResult != SK_OK)
					ret = 0;

				return ret;
			}
		}

		[DefaultValue("")]
		[Description("Returns/sets the path of the physical location on the network for the semaphore files.")]
		[Category("Protection PLUS")]
		public string SemPath
		{
			get
			{
				return m_semPath;
			}
			// A non-empty path always ends in a backslash. For example, "C:\sem" becomes
			// "C:\sem\". An empty string stays empty, and null throws at the Length read.
			set
			{
				m_semPath = value;
				int len = m_semPath.Length;

				if (len > 0 && m_semPath[len - 1] != '\\')
				{
					m_semPath = String.Concat( m_semPath, "\\" );
				}
			}
		}

		[DefaultValue("SEMA")]
		[Category("Protection PLUS")]
		[Description("Returns/sets the first part of the filename used in the semaphore files.  The prefix must be 4 characters or less.")]
		public string SemPrefix
		{
			get
			{
				return m_semPrefix;
			}
			set
			{
				m_semPrefix = value;
			}
		}

		[DefaultValue(0)]
		[Description("Returns/sets the semaphore file locking type. Currently only type FILE is valid.")]
		[Category("Protection PLUS")]
		public SKSEMTYPES SemType
		{
			get
			{
				return m_semType;
			}
			// Only SEMFILE is stored. SEMTCPIP and any other value leave the current type
			// unchanged and raise Error through SK_INTERNAL.
			set
			{
				switch ( value )
				{
					case SKSEMTYPES.SEMFILE:
					{
						m_semType = value;
						break;
					}
					case SKSEMTYPES.SEMTCPIP:
					{
						CheckError(SK_INTERNAL);
						break;
					}
					default:
					{
						CheckError(SK_INTERNAL);
						break;
					}
				}
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public int UsersCount
		{
			get
			{
				int* DataBuffer = (int*)Marshal.AllocHGlobal(4).ToPointer();
				int ret;
				// Reads the LAN count field; a failed read yields 0 and raises Error.
				CheckError(GetVar( SK_GVARNUM_LANCOUNT, DataBuffer ));
				ret = *DataBuffer;
				Marshal.FreeHGlobal(new IntPtr(DataBuffer));

				return ret;
			}
			set
			{
				CheckError( SetVar(SK_GVARNUM_LANCOUNT, value ));

				m_execTimerExpired = 0;
				CheckStatus();
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RegAddress1
		{
			// The ANSI copy is written to the SK_GVARCHAR_LIC_ADDRESS3 field. RegAddress2 and
			// RegAddress3 below write ADDRESS4 and ADDRESS5 in the same way.
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_ADDRESS3, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string RegAddress2
		{
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_ADDRESS4, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RegAddress3
		{
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_ADDRESS5, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public string RegCompany
		{
			// The registration text setters copy the value to ANSI, write one text field each and
			// free the buffer; none of them clears the timer flag or rechecks status.
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_CO, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string RegPhone1
		{
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_PHONE1, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string RegPhone2
		{
			set
			{
				sbyte* buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_PHONE2, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string RegUser
		{
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar(SK_GVARCHAR_LIC_REGNAME, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public int SerialNum
		{
			// Writes the serial number field without a status check or timer reset.
			set
			{
				CheckError(SetVar( SK_GVARNUM_SERIALNUMBER, value));
			}
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public string SerialText
		{
			set
			{
				sbyte*	buffer;

				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVar( SK_GVARCHAR_SERIALTEXT, buffer));

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[Category("Protection PLUS")]
		[DefaultValue(123)]
		[Description("Returns/sets the seed used to randomize the RegKey2 value (if used) during the Trigger Code sessions.")]
		public int TCRegKey2Seed
		{
			// The seed is always stored for ShowTriggerDlg. It is also written to the file only in
			// trial mode at run time while enabled.
			set
			{
				m_tcRegKey2Seed = value;

				if (m_ezTrial && !this.DesignMode && m_bEnabled == true)
					CheckError(SetVar(SK_GVARNUM_TCREGKEY2SEED2, value));
			}
		}

		[DefaultValue(400)]
		[Description("Returns/sets the seed used to randomize the Trigger Code during the Trigger Code sessions.")]
		[Category("Protection PLUS")]
		public int TCSeed
		{
			set
			{
				m_tcSeed = value;

				if (m_ezTrial && !this.DesignMode && m_bEnabled == true)
					CheckError(SetVar( SK_GVARNUM_TCSEED2, value ));
			}
		}

		[Browsable(false)]
		public int TCSessionCode
		{
			// Asks the native library on every read, so two reads are separate calls;
			// ShowTriggerDlg reads it once per dialog.
			get
			{
				return pp_cenum();
			}
		}

		[Category("Protection PLUS")]
		[DefaultValue(0)]
		[Description("Returns/sets whether to enable or disable the EZ Trigger features of PPP.  Set this property to True if you want to use the default Trigger Code processing engine. Set this property to False if you want to process your Trigger Codes manually.")]
		public bool UseEZTrigger
		{
			get
			{
				return m_bUseEZTrigger;
			}
			// Only stored; ShowEZTriggerDlg refuses to run while it is false, and ShowTriggerDlg
			// adds the EZ trigger flag while it is true.
			set
			{
				m_bUseEZTrigger = value;
			}
		}

		[Category("Protection PLUS")]
		[Description("Returns/sets which Computer ID algorithms are used during the optional Copy Protection tests.")]
		[DefaultValue(1)]
		public int CPAlgorithm
		{
			// Always stored. The SKCOPY_LIGHT bit changes how the copy-protection methods build
			// their flags and IDs. The file copy is written only in trial mode at run time while
			// enabled.
			set
			{
				m_cpAlgorithm = value;

				if (m_ezTrial && !this.DesignMode && m_bEnabled == true)
					CheckError(SetVar( SK_GVARNUM_CPALGO2, value ));
			}
		}

		[Category("Protection PLUS")]
		[Description("Returns/sets the drive letter used in the algorithm that generates the Computer ID Number.")]
		[DefaultValue("C")]
		public string CPAlgorithmDrive
		{
			set
			{
				// In trial mode at run time while enabled, only the uppercased first character is
				// written. For example, "d:" becomes "D". m_cpDrive still keeps the full value
				// given.
				if (m_ezTrial && !this.DesignMode && m_bEnabled == true)
				{
					sbyte* DataBuffer;
					IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

					DataBuffer = (sbyte*) pBuffer.ToPointer();

					*DataBuffer = (sbyte) toupper(*DataBuffer);
					DataBuffer[1] = 0;

					CheckError(SetVar( SK_GVARCHAR_CPDRIVE, DataBuffer ));

					Marshal.FreeHGlobal( pBuffer );
				}

				m_cpDrive = value;
			}
		}

		[DefaultValue("")]
		[Description("Returns/sets the file name used in the algorithm that generates the Computer ID Number.")]
		[Category("Protection PLUS")]
		public string CPAlgorithmFile
		{
			// The ANSI copy is written only under the same trial, run-time and enabled conditions;
			// m_cpFile is always updated.
			set
			{
				sbyte* buffer;
				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				buffer = (sbyte*) pBuffer.ToPointer();

				if (m_ezTrial && !this.DesignMode && m_bEnabled == true)
					CheckError(SetVar( SK_GVARCHAR_CPFILE, buffer ));

				m_cpFile = value;

				Marshal.FreeHGlobal( pBuffer );
			}
		}

		[DefaultValue(0)]
		[Category("Protection PLUS")]
		[Description("Returns/sets varias flags that tell the copy protection check method how it should operate.")]
		public int CPFlags
		{
			get
			{
				return m_cpFlags;
			}
			// OR-ed into the action bits by CPCheck on every call.
			set
			{
				m_cpFlags = value;
			}
		}

		[Description("Returns/sets a value that defines how strict the Copy Protection algorithm tests are performed.")]
		[Category("Protection PLUS")]
		[DefaultValue(100)]
		public int CPTolerance
		{
			get
			{
				return m_cpTolerance;
			}
			set
			{
				m_cpTolerance = value;
			}
		}

		[Description("Returns/set if the control is enabled.")]
		[Category("Protection PLUS")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[DefaultValue(1)]
		public new bool Enabled
		{
			get
			{
				return m_bEnabled;
			}
			// Hides Control.Enabled and only changes m_bEnabled. Enabling reopens the file, which
			// also forces a status event. Disabling leaves the file open but stops StatusChanged,
			// which is kept pending instead.
			set
			{
				m_bEnabled = value;

				if (m_bEnabled == true)
				{
					CheckError( Open( true ) );
				}
			}
		}

		[Category("Protection PLUS")]
		[DefaultValue(300)]
		[Description("Returns/sets the time interval in Seconds that the control performs its internal checks.")]
		public int StatusChkInterval
		{
			get
			{
				return m_statusChkInterval;
			}
			set
			{
				// Values from 1 to 9 are raised to 10. For example, 5 becomes 10, giving a 10000
				// ms timer. Zero and larger values are kept, and zero stops the timer.
				if ( value < 10 && value > 0)
				{
					// set to 10 seconds in seconds only if input is less than 10 seconds...

					m_statusChkInterval = 10;
				}
				else
				{
					m_statusChkInterval = value;
				}

				// The timer is only touched at run time; in the designer the value is just stored.
				if (!this.DesignMode)
				{
					SetStatusTimer( m_statusChkInterval );
				}
			}
		}

		/// <summary>
		/// Opens through the second trial entry point and adopts the result. On success the name,
		/// password and handle replace the stored ones. On failure the detailed error goes through
		/// CheckError and m_handle is set to 0 without a close.
		/// </summary>
		public int EZTrial2(int hwnd, string FileName, string Password, int Flags)
		{
			int* phErr = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* phFile = (int*)Marshal.AllocHGlobal(4).ToPointer();

			IntPtr pFileName = Marshal.StringToHGlobalAnsi( FileName );

			IntPtr pPassword = Marshal.StringToHGlobalAnsi( Password );

			*phFile = 0;
			*phErr = 0;

			// The window handle is narrowed to 16 bits for this native call.
			int result = pp_eztrial2( (ushort)hwnd, (sbyte*)pFileName.ToPointer(), (sbyte*)pPassword.ToPointer(), Flags, phErr, phFile);

			if (result != SK_OK)
			{
				CheckError(*phErr);
				m_handle = 0;
			}
			else
			{
				m_fileName = FileName;
				m_password = Password;
				m_handle = *phFile;
			}

			Marshal.FreeHGlobal(new IntPtr(phFile));
			Marshal.FreeHGlobal(new IntPtr(phErr));

			Marshal.FreeHGlobal( pFileName );
			Marshal.FreeHGlobal( pPassword );

			return result;
		}

		/// <summary>
		/// Copies the open file to a new name and type through the current handle; the ANSI name
		/// buffer is freed after the call.
		/// </summary>
		public int LFCopy( string filename, SKLFTYPES type)
		{
			int localError;

			IntPtr pBuffer = Marshal.StringToHGlobalAnsi( filename );

			sbyte* szFilename = (sbyte*)pBuffer.ToPointer();

			localError = CheckError(pp_lfcopy(m_handle, szFilename, (int)type));

			Marshal.FreeHGlobal( pBuffer );

			return localError;
		}

		/// <summary>
		/// Works by file name, flags, type and password, not through the current handle, so it can
		/// target files this control has not opened.
		/// </summary>
		public int LFDelete( string filename, int flags, SKLFTYPES type, string password)
		{
			int localError;

			IntPtr pFilename = Marshal.StringToHGlobalAnsi( filename );

			IntPtr pPassword = Marshal.StringToHGlobalAnsi( password );

			sbyte* szFilename = (sbyte*) pFilename.ToPointer();
			sbyte* szPassword = (sbyte*) pPassword.ToPointer();

			localError = CheckError(pp_lfdelete(szFilename, flags, (int)type, szPassword));

			Marshal.FreeHGlobal( pFilename );
			Marshal.FreeHGlobal( pPassword );

			return localError;
		}

		/// <summary>
		/// Lock and unlock act on the current handle and report through CheckError.
		/// </summary>
		public int LFLock()
		{
			return CheckError(pp_lflock( m_handle ));
		}

		public int LFUnlock()
		{
			return CheckError(pp_lfunlock( m_handle ));
		}

		public int LibTest( int number)
		{
			return pp_libtest( number );
		}

		/// <summary>
		/// Parses the date with the stored format, lets the native call move it forward according
		/// to dop, then formats the result back into the same ANSI buffer and returns it as a new
		/// string.
		/// </summary>
		public string NextPaymentDate( string date, int dop)
		{
			int* DataBuffer = (int*)Marshal.AllocHGlobal(4).ToPointer();

			int* pMonth = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* pDay = (int*)Marshal.AllocHGlobal(4).ToPointer();

			IntPtr pBuffer = Marshal.StringToHGlobalAnsi( date );

			sbyte* szBuffer = (sbyte*)pBuffer.ToPointer();

			string retVal = null;

			int mm = 0;
			int dd = 0;
			int yyyy = 0;

			StringToDate( szBuffer, m_dateFormat, ref yyyy, ref mm, ref dd );

			*DataBuffer = yyyy;
			*pMonth = mm;
			*pDay = dd;

			// Month, day and year are updated in place through the three unmanaged ints.
			pp_npdate(pMonth, pDay, DataBuffer, dop);

			CheckError(GetFormattedDate(*DataBuffer, *pMonth, *pDay, szBuffer));

			retVal = new string( szBuffer );

			Marshal.FreeHGlobal( pBuffer );
			Marshal.FreeHGlobal(new IntPtr(DataBuffer));
			Marshal.FreeHGlobal(new IntPtr(pDay));
			Marshal.FreeHGlobal(new IntPtr(pMonth));

			return retVal;
		}

		/// <summary>
		/// Updates last-used info with the reset flag; UpdateLastUsedInfo below sends no reset
		/// flag.
		/// </summary>
		public int ResetLastUsedInfo()
		{
			return UpdateLastUsedDate( 1 );
		}

		public int UpdateLastUsedInfo()
		{
			return UpdateLastUsedDate( 0 );
		}

		/// <summary>
		/// Runs the EZ trigger dialog for the current name and password, passing the native error
		/// code back through errorcode. It returns the mapped dialog result, or 0 when EZ trigger
		/// is off.
		/// </summary>
		public int ShowEZTriggerDlg( int hwnd, ref int errorcode)
		{
			int result;

			if ( m_bUseEZTrigger )
			{
				int* pErrorCode = (int*)Marshal.AllocHGlobal(4).ToPointer();

				string currFilename   = LFName;
				string currPassword   = LFPassword;

				IntPtr pFilename = Marshal.StringToHGlobalAnsi( currFilename );

				IntPtr pPassword = Marshal.StringToHGlobalAnsi( currPassword );

				sbyte* szFilename = (sbyte*) pFilename.ToPointer();
				sbyte* szPassword = (sbyte*) pPassword.ToPointer();

				result = pp_eztrig1( hwnd, szFilename, szPassword, pErrorCode );

				errorcode = *pErrorCode;

				Marshal.FreeHGlobal(new IntPtr(pErrorCode));

				Marshal.FreeHGlobal( pFilename );
				Marshal.FreeHGlobal( pPassword );

				// SK_INTERR1 is treated the same as 1.
				if (result == SK_INTERR1)
					result = 1;

				// On 1, StatusChanged is raised while enabled and then a forced status check runs,
				// which can raise it a second time.
				if ( result == 1 )
				{
					if (m_bEnabled == true)
						raise_StatusChanged( m_startup);
					CheckStatus(false, true, true);
				}
				else
					if (result == SK_TRIGGER1 || result == SK_TRIGGER2)
					{
						// Either trigger code raises Trigger with zero value and data; other
						// results report the dialog's error code through CheckError.
						raise_Trigger( 0, 0 );
					}
					else
					{
						CheckError( errorcode );
					}
			}
			else
			{
				// With EZ trigger off, the dialog is not shown and Error is raised through
				// SK_INTERNAL.
				CheckError(SK_INTERNAL);
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Zero stops an existing timer and otherwise does nothing. A nonzero value builds the
		/// timer on first use, or stops it, sets the new interval in milliseconds and restarts it.
		/// </summary>
		private void SetStatusTimer(int seconds)
		{
			//  basically if we are setting the timer

			if (seconds == 0)
			{
				if (false == m_statusInit)
				{ // So, nothing to do if we are setting the time to 0
					// and the timer was not initialized...
				}
				else
				{ // turn the timer off....
					pStatusTimer.Stop();
				}
			}
			else
			if (!m_statusInit)
			{ // the status timer has not been initialized yet...
				InitStatusTimer(seconds);
			}
			else
			{ // otherwise we have end up resetting the timer...
				pStatusTimer.Enabled = false;
				pStatusTimer.Stop();

				pStatusTimer.Interval = seconds * 1000;

				pStatusTimer.Enabled = true;
				pStatusTimer.Start();
			}
		}

		/// <summary>
		/// Shows the trigger-code dialog and returns its value and data through the ref parameters
		/// whatever the result.
		/// </summary>
		public int ShowTriggerDlg(int hwnd, int flags, string labels, ref int tcvalue, ref int tcdata)
		{
			int result;

			int* pValue = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* pData = (int*)Marshal.AllocHGlobal(4).ToPointer();

			IntPtr pBuffer = Marshal.StringToHGlobalAnsi( labels );

			// The session code and CPCompNo are read once, before the dialog opens, and passed to
			// it with both stored seeds.
			int num4 = TCSessionCode;
			int num3 = CPCompNo;

			sbyte* szBuffer = (sbyte*) pBuffer.ToPointer();

			if ( m_bUseEZTrigger )
			{
				flags |= SKSHOWTRIGGERDLG_USEEZTRIGGER;   // 1;
			}

			result = pp_eztrig1dlg( hwnd, m_handle, flags, szBuffer, num4, num3, m_tcSeed, m_tcRegKey2Seed, pValue, pData);

			// SK_INTERR1 counts as success.
			if (result == SK_INTERR1)
				result = SK_OK;

			// return trigger data to caller instead of using properties on the control...
			tcvalue = *pValue;
			tcdata  = *pData;

			// Success raises Trigger with the entered value and data, then forces a status check
			// so StatusChanged reflects what the code changed.
			if (result == SK_OK)
			{
				raise_Trigger( *pValue, *pData);
				CheckStatus(false, true, true);
			}
			else
				if (result == SK_TRIGGER1)
				{
					raise_Trigger( 0, 0 );
				}
				else if (result != 0)
				{
					// Any other nonzero result goes through CheckError; a zero result raises
					// nothing.
					CheckError(result);
				}

			Marshal.FreeHGlobal(new IntPtr(pValue));
			Marshal.FreeHGlobal(new IntPtr(pData));

			Marshal.FreeHGlobal( pBuffer );

			return result;
		}

		/// <summary>
		/// Adds a licensed computer. With the SKCOPY_LIGHT bit set, the add is simulated and id is
		/// passed as given. Otherwise an id of 0 means the current machine, taken from CPCompNo.
		/// </summary>
		public int CPAdd(int flags, int id)
		{
			int num;

			num = id;

			if ( (m_cpAlgorithm & SKCOPY_LIGHT) != 0 )
				flags = flags | SKCPFLAG_SIMULATE;
			else if (id == 0)
				num = CPCompNo;

			return CheckError(pp_copyadd( m_handle, flags, num));
		}

		/// <summary>
		/// Combines action with m_cpFlags and checks the current machine ID. Any result other than
		/// SK_OK also raises CPCheckFailed, on top of any Error raised by CheckError.
		/// </summary>
		public int CPCheck(int action)
		{
			// modified to autorun the CPCheckFailed event

			int val2;
			int num;

			val2 = action | m_cpFlags;
			num = CPCompNo;

			int tolerance;

			// The tolerance depends on the mode. SKCOPY_LIGHT adds the simulate flag and uses
			// m_cpTolerance. Otherwise bit 2 in the combined flags forces 0, so action 2 with no
			// light bit checks with tolerance 0.
			if ( ( m_cpAlgorithm & SKCOPY_LIGHT ) != 0 )
			{
				val2 = val2 | SKCPFLAG_SIMULATE;
				tolerance = m_cpTolerance;
			}
			else if ( ( val2 & 2 ) != 0 )
			{
				tolerance = 0;
			}
			else
			{
				tolerance = m_cpTolerance;
			}
			int val_ref2 = CheckError(pp_copycheckth( m_handle, val2, num, tolerance));

			if (val_ref2 != SK_OK)
				raise_CPCheckFailed();

			return val_ref2;
		}

		/// <summary>
		/// Deletes a licensed computer. SKCOPY_LIGHT uses -2 as the ID; otherwise an id of 0 means
		/// the current machine.
		/// </summary>
		public int CPDelete(int id)
		{
			int result;
			int num;

			num = id;

			if ( (m_cpAlgorithm & SKCOPY_LIGHT) != 0 )
				num = -2;
			else if (id == 0)
				num = CPCompNo;

			result = CheckError(pp_copydelete( m_handle, num ));
			return result;
		}

		/// <summary>
		/// Runs one step of a license transfer through the file name and stored password. Step 1
		/// passes handle 0, step 2 passes the open handle, and any other step also passes 0.
		/// </summary>
		public int Transfer(int step, string filename)
		{
			int handle = 0;

			int result;
			int num;

			IntPtr pBuffer = Marshal.StringToHGlobalAnsi( filename );

			sbyte* szBuffer = (sbyte*) pBuffer.ToPointer();

			IntPtr pPassword = Marshal.StringToHGlobalAnsi( m_password );

			sbyte* szPassword = (sbyte*) pPassword.ToPointer();

			// Only an algorithm equal to SKCOPY_LIGHT, not just having that bit set, sends -1
			// instead of CPCompNo.
			if ( m_cpAlgorithm == SKCOPY_LIGHT )
			{
				num = -1;
			}
			else
			{
				num = CPCompNo;
			}

			switch ( step )
			{
				case 1:
					handle = 0;
					break;
				case 2:
				{
					handle = m_handle;
					break;
				}
			}

			result = CheckError(pp_transfer( handle, szBuffer, szPassword, num));

			// A successful step 2 forces a status check, so the transferred license state is
			// reported.
			if ( ( result == SK_OK ) && ( step == 2 ) )
				CheckStatus( false, true, true);

			// cleanup...
			Marshal.FreeHGlobal( pBuffer );
			Marshal.FreeHGlobal( pPassword );

			return result;
		}

		/// <summary>
		/// Opens a semaphore slot once; while m_semHandle is nonzero it just reports success.
		/// </summary>
		public int SemOpen()
		{
			int result;

			int* pSemHandle = (int*)Marshal.AllocHGlobal(4).ToPointer();
			*pSemHandle = m_semHandle;

			IntPtr pPath = Marshal.StringToHGlobalAnsi( m_semPath );

			sbyte* szPath = (sbyte*)pPath.ToPointer();

			IntPtr pPrefix = Marshal.StringToHGlobalAnsi( this.m_semPrefix );

			sbyte* szPref = (sbyte*)pPrefix.ToPointer();

			if ( m_semHandle == 0 )
			{
				result = pp_semopen( m_handle, (int)m_semType, szPath, szPref, pSemHandle );

				// Code 23 leaves m_semHandle unchanged and is returned without going through
				// CheckError, so it raises no Error. Any other result stores the out handle and is
				// checked.
				if ( 23 != result )
				{
					m_semHandle = *pSemHandle;
					CheckError(result);
				}
			}
			else
			{
				result = SK_OK;
			}

			Marshal.FreeHGlobal( pPath );
			Marshal.FreeHGlobal( pPrefix );

			Marshal.FreeHGlobal(new IntPtr(pSemHandle));

			return result;
		}

		public int SemClose()
		{
			int result;

			if (m_semHandle != 0)
			{
				result = CheckError(pp_semclose( m_semHandle ));

				// The handle is cleared only after a successful close, so a failed close can be
				// retried.
				if (result == SK_OK)
				{
					m_semHandle = 0;
				}
			}
			else
			{
				result = SK_OK;
			}

			return result;
		}

		/// <summary>
		/// Tests the open semaphore; with none open it returns 0 without calling the library.
		/// </summary>
		public int SemTest()
		{
			int result;

			if (m_semHandle != 0)
			{
				result = CheckError(pp_semtest( m_semHandle ));
			}
			else
			{
				result = 0;
			}

			return result;
		}

		/// <summary>
		/// Drops a queued status change, so enabling again does not report it.
		/// </summary>
		public void ClearPendingStatusChange()
		{
			m_statusChgPending = false;
		}

		/// <summary>
		/// Raises StatusChanged while enabled even when the status has not changed, because
		/// forceChange is true.
		/// </summary>
		public void ForceStatusChanged()
		{
			CheckStatus( false, true, true );
		}

		public int NDecrypt(int number, int seed)
		{
			// pass-thru command

			return pp_ndecrypt(number, seed);
		}

		/// <summary>
		/// Only 0 through 16383 are encoded. Anything outside that range raises Error through
		/// SK_INTERNAL and returns 0.
		/// </summary>
		public int NEncrypt(int number, int seed)
		{
			int result;

			if ( number < 0 || number > 16383 )
			{
				CheckError(SK_INTERNAL);
				result = 0;
			}
			else
			{
				result = pp_nencrypt( number, seed );
			}

			return result;
		}

		/// <summary>
		/// Passes an ANSI copy to the native password call and returns its raw code without
		/// CheckError.
		/// </summary>
		public int Password(string buffer)
		{
			int result;

			IntPtr pTemp = Marshal.StringToHGlobalAnsi( buffer );

			sbyte* szBuffer = (sbyte*)pTemp.ToPointer();

			result = pp_password( szBuffer );

			Marshal.FreeHGlobal( pTemp );

			return result;
		}

		/// <summary>
		/// True only when the native call returns SK_OK.
		/// </summary>
		public bool Redir(string drive )
		{
			IntPtr pTemp = Marshal.StringToHGlobalAnsi( drive );

			sbyte* szDrive = (sbyte*)pTemp.ToPointer();

			int t = pp_redir( szDrive );

			Marshal.FreeHGlobal( pTemp );

			return t == SK_OK;
		}

		/// <summary>
		/// Passes the window, open handle, flags and an ANSI copy of the text, and reports through
		/// CheckError.
		/// </summary>
		public int GotoURL(int hwnd, int flags, string URL )
		{
			int result;

			IntPtr pTemp = Marshal.StringToHGlobalAnsi( URL );

			sbyte* szURL = (sbyte*)pTemp.ToPointer();

			result = CheckError(pp_gotourl( hwnd, m_handle, flags, szURL ));

			Marshal.FreeHGlobal( pTemp );

			return result;
		}

		/// <summary>
		/// Copies the three parts out through temporary unmanaged ints; a failed read zeroes them.
		/// </summary>
		public int GetVarDate(SKGETVARDATE field, ref int month_hours, ref int day_minutes, ref int year_secs)
		{
			int* pMonthHours = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* pDayMinutes = (int*)Marshal.AllocHGlobal(4).ToPointer();
			int* pYearSecs = (int*)Marshal.AllocHGlobal(4).ToPointer();

			int varResult = CheckError( GetVar( (int) field, pMonthHours, pDayMinutes, pYearSecs ) );
			month_hours = *pMonthHours;
			day_minutes = *pDayMinutes;
			year_secs   = *pYearSecs;

			Marshal.FreeHGlobal(new IntPtr(pMonthHours));
			Marshal.FreeHGlobal(new IntPtr(pDayMinutes));
			Marshal.FreeHGlobal(new IntPtr(pYearSecs));

			return varResult;
		}

		/// <summary>
		/// Writes a text field by enum value and reports through CheckError; SetVarNum below
		/// returns the raw code without it.
		/// </summary>
		public int SetVarChar( SKGETVARCHAR field, string value )
		{
			int result;

			IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

			sbyte* szBuffer = (sbyte*)pBuffer.ToPointer();

			result = CheckError(SetVar((int)field, szBuffer));

			Marshal.FreeHGlobal( pBuffer );

			return result;
		}

		public int SetVarNum( SKGETVARNUM field, int value)
		{
			return SetVar( (int) field, value );
		}

		public int SysInfo( SKSYSTEMTYPES flags )
		{
			return pp_sysinfo( (int)flags );
		}

		/// <summary>
		/// With the SKCOPY_LIGHT bit set, slot -1 is always used. The ID is returned even when the
		/// call fails and CheckError has raised Error.
		/// </summary>
		public int GetLicensedComputer( int slot )
		{
			int* pComputer = (int*)Marshal.AllocHGlobal(4).ToPointer();

			if ( ( m_cpAlgorithm & SKCOPY_LIGHT ) != 0 )
				slot = -1;

			CheckError(pp_copyget( m_handle, slot, pComputer ));
			int computer = *pComputer;

			Marshal.FreeHGlobal(new IntPtr(pComputer));

			return computer;
		}

		/// <summary>
		/// Replaces a licensed computer. If slot is within LicensedComputers, the ID now in that
		/// slot is deleted before ID is added. For example, with 3 licensed and slot 2, slot 2's ID
		/// is read and deleted, then ID is added with flags 1, plus simulate under SKCOPY_LIGHT.
		/// </summary>
		public void SetLicensedComputer( int slot, int ID )
		{
			int val2 = 0;
			int tcid = 0;
			int val1 = 1;

			if ( ( m_cpAlgorithm & SKCOPY_LIGHT ) != 0 )
				val1 = val1 | SKCPFLAG_SIMULATE;  //4;

			val2 = LicensedComputers;

			if (slot <= val2)
			{
				tcid = GetLicensedComputer( slot );
				CheckError(pp_copydelete( m_handle, tcid ));
			}

			CheckError(pp_copyadd( m_handle, val1, ID ));
		}

		/// <summary>
		/// User date fields 1 to 5 map to field codes 5 to 9. For example, field 3 writes code 7.
		/// Other field numbers raise Error through SK_INTERNAL.
		/// </summary>
		public void SetUserDate(int field, string date)
		{
			if (field >= 1 && field <= 5)
			{
				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( date );

				sbyte* szBuffer = (sbyte*) pBuffer.ToPointer();

				CheckError(SetVarDate( field + 5 - 1, szBuffer));

				Marshal.FreeHGlobal( pBuffer );
			}
			else
			{
				CheckError(SK_INTERNAL);
			}
		}

		/// <summary>
		/// User number fields 1 to 5 map to field codes 9 to 13. For example, field 1 writes code
		/// 9.
		/// </summary>
		public void SetUserNumber(int field, int number)
		{
			if (field >= 1 && field <= 5)
			{
				CheckError(SetVar( field + 9 - 1, number));
			}
			else
			{
				CheckError(SK_INTERNAL);
			}
		}

		/// <summary>
		/// User string fields 1 to 10 map to field codes 10 to 19. For example, field 4 writes code
		/// 13.
		/// </summary>
		public void SetUserString(int field, string value)
		{
			if (field >= 1 && field <= 10)
			{
				IntPtr pBuffer = Marshal.StringToHGlobalAnsi( value );

				sbyte* szBuffer = (sbyte*)pBuffer.ToPointer();

				CheckError(SetVar( field + 10 - 1, szBuffer));

				Marshal.FreeHGlobal( pBuffer );
			}
			else
			{
				CheckError(SK_INTERNAL);
			}
		}

		/// <summary>
		/// Forces a reopen of the current name, replacing the handle and raising a forced status
		/// event while enabled.
		/// </summary>
		public void ReOpen()
		{
			CheckError(Open( true ));
		}

		public void LFClose()
		{
			// The last-used stamp is written while the handle is still valid, before Close zeroes
			// it.
			UpdateLastUsedInfo();
			CheckError(Close());
		}

		/// <summary>
		/// Runs once per minute on the control's thread. The shared static counter is compared with
		/// m_execTime. On a match the timer is disabled, the counter is reset, expiry is flagged,
		/// and TimerExpired is raised.
		/// </summary>
		private void OnExecTimeEvent(object pSender, System.Timers.ElapsedEventArgs pArgs)
		{
			s_execTimerCount++;

			if ( s_execTimerCount == m_execTime )
			{

				pExecTimer.Enabled = false;

				s_execTimerCount = 0;
				m_execTimerExpired = 1;

				raise_TimerExpired();

				// StatusChanged is raised here while enabled and again right after without the
				// enabled test, so an enabled control gets it twice.
				if (m_bEnabled)
					raise_StatusChanged( m_startup );

				raise_StatusChanged( m_startup );

			}
		}

		/// <summary>
		/// Periodic status check without force, so StatusChanged fires only on a change or a
		/// pending one.
		/// </summary>
		private void OnStatusTimeEvent(object pSender, System.Timers.ElapsedEventArgs pArgs)
		{
			this.CheckStatus(true, true, false);
		}

		/// <summary>
		/// Acts at run time when a limit is set or a timer already exists. A zero limit stops the
		/// existing timer first. Then a new 60000 ms timer is created and started, with the control
		/// as SynchronizingObject.
		/// </summary>
		private void SetExecTimer()
		{
			if( !this.DesignMode )
			{
				if ( ( m_execTime != 0 ) || (pExecTimer != null) )
				{
					if ( m_execTime == 0 )
					{
						pExecTimer.Stop();
						pExecTimer.Enabled = false;
					}

					pExecTimer = new System.Timers.Timer();
					pExecTimer.Interval = 60000;
					pExecTimer.Elapsed += new System.Timers.ElapsedEventHandler ( OnExecTimeEvent );
					pExecTimer.SynchronizingObject = this;
					pExecTimer.Enabled = true;
					pExecTimer.Start();
				}
			}
		}

		/// <summary>
		/// Draws only in the designer. It loads an image resource from the assembly's first module
		/// and makes the colour of its top-left pixel transparent before drawing it at the origin.
		/// </summary>
		protected override void OnPaint(PaintEventArgs pe)
		{
			Bitmap bitmap;
			Graphics GraphicsObject = null;
			System.Reflection.Assembly this_assembly = null;
			if (DesignMode)
			{
				this_assembly = System.Reflection.Assembly.GetExecutingAssembly();
				GraphicsObject = pe.Graphics;
				IntPtr hInstance = Marshal.GetHINSTANCE(this_assembly.GetModules(false)[0]);
				void* hBitmap = LoadImageA(hInstance.ToPointer(), (sbyte*)101, 0, 0, 0, 0);
				bitmap = Image.FromHbitmap(new IntPtr(hBitmap));
				Color TransColor = bitmap.GetPixel(0, 0);
				bitmap.MakeTransparent(TransColor);
				GraphicsObject.DrawImage(bitmap, 0, 0);
				Marshal.Release(hInstance);
			}
		}

		/// <summary>
		/// Forces the control back to 32 by 32 on every resize, then repaints.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			if (Width != 32)
				Width = 32;
			if (Height != 32)
				Height = 32;
			base.Invalidate();
			base.OnSizeChanged(e);
		}

		/// <summary>
		/// At run time, a limit already set before layout without a timer is assigned again through
		/// ExecutionTimeAllowed, so the timer starts if the control is enabled.
		/// </summary>
		protected override void InitLayout()
		{
			if ( !this.DesignMode && m_execTime != 0 && ( pExecTimer == null ) )
				this.ExecutionTimeAllowed = m_execTime;
			base.InitLayout();
		}

	}

}
