/*
 * Reads the Windows Experience Index CPU and Direct3D scores through WMI once, when the class is
 * first used. On Windows major version 6 and later, the static constructor starts a background MTA
 * thread for the query, and the CPU and Graphics3D getters block on a manual-reset event until
 * that thread finishes. On earlier versions the event is never created, so the getters return 0 at
 * once.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;
using System.Threading;
using Ixdalio.WPF.Windows;

namespace ZaldaRex
{
	internal static class VistaPerfScores
	{
		[DllImport( "BrowserHelper.dll", CallingConvention = CallingConvention.StdCall )]
		static extern int WaitWithMessageLoop( [In] IntPtr handle );


		static float _CPU;
		static float _Graphics3D;
		static EventWaitHandle _ProcessScoresWait;

		public delegate void ProcessGetScoresHandler();

		static VistaPerfScores()
		{
			_Graphics3D = 0.0f;
			_CPU = 0.0f;

			// A failure while starting the thread leaves both scores at 0.
			if (Environment.OSVersion.Version.Major >= 6)
			{
				try
				{
					GetScores();
				}
				catch
				{
					_Graphics3D = 0.0f;
					_CPU = 0.0f;
				}
			}
		}

		/// <summary>
		/// Runs on its own thread and keeps the highest score found across all Win32_WinSAT
		/// instances. A failed query or score is logged and leaves the scores read so far. Setting
		/// the event, whatever happened, releases readers blocked in the getters.
		/// </summary>
		static void ProcessGetSources()
		{
			ManagementObjectSearcher s = null;
			ManagementObjectCollection col = null;
			try
			{
				s = new ManagementObjectSearcher( "select * from Win32_WinSAT" );
				col = s.Get();
				foreach (ManagementBaseObject mb in col)
				{
					float score;

					// Scores start at 0, so only positive values replace them; a null property
					// makes the unboxing cast throw, which ends the loop.
					score = (float)mb["CPUScore"];
					if (score > _CPU)
					{
						_CPU = score;
					}

					score = (float)mb["D3DScore"];
					if (score > _Graphics3D)
					{
						_Graphics3D = score;
					}
				}
			}
			catch (Exception ee)
			{
				LogFile.LogLine( "VistaPerfScores::ProcessGetSources", "threw an exception", ee );
			}
			finally
			{
				if (col != null)
				{
					col.Dispose();
				}
				if (s != null)
				{
					s.Dispose();
				}
				_ProcessScoresWait.Set();
			}
		}

		static void GetScores()
		{
			_Graphics3D = 0.0f;
			_CPU = 0.0f;

			// The event exists before the thread starts, so any later getter either waits or finds
			// it already set; manual reset keeps it set for every reader after that.
			_ProcessScoresWait = new EventWaitHandle( false, EventResetMode.ManualReset );
			Thread t = new Thread( ProcessGetSources );
			// The apartment must be chosen before Start; the query then runs off the calling
			// thread.
			t.SetApartmentState( ApartmentState.MTA );
			t.Start();
		}

		static public float CPU
		{
			get
			{
				if (_ProcessScoresWait != null)
				{
					_ProcessScoresWait.WaitOne();
				}

				return _CPU;
			}
		}

		static public float Graphics3D
		{
			get
			{
				if (_ProcessScoresWait != null)
				{
					_ProcessScoresWait.WaitOne();
				}

				return _Graphics3D;
			}
		}
	}
}
