using System;
using ZaldaRex.Properties;

namespace ZaldaRex
{
	/// <summary>
	/// Settings fitted to this machine: how much the 3D lists show and how many live video
	/// previews may run at once, from the machine's performance scores (CPU for decoding, 3D for
	/// the lists), and the start page of the web view.
	/// </summary>
	internal class Tweaks
	{
		private int[] _PlayCount = new int[4];

		/// <summary>
		/// The connection speed handed to the Orb login; 0 lets the login measure it.
		/// </summary>
		public int OrbConnectSpeed
		{
			get { return 0; }
		}

		/// <summary>
		/// The machine-wide HomeUrl, or the redirect page for the home page when none is set.
		/// </summary>
		public string HomePageUrl
		{
			get
			{
				if (!String.IsNullOrEmpty( Settings.Default.HomeUrl ))
				{
					return Settings.Default.HomeUrl;
				}
				return Settings.Default.GetRedirectURL( RedirectUrlType.Home );
			}
		}

		public void ClearVideoPlayUsage()
		{
			Array.Clear( _PlayCount, 0, _PlayCount.Length );
		}

		/// <summary>
		/// True while fewer previews of this type play than the CPU allows. Recorded TV is never
		/// previewed when the machine-wide DisableDVRMSPreview is set.
		/// </summary>
		public bool CanPlayVideo( VideoType type, bool isRecordedTV )
		{
			if (isRecordedTV && IsRecordedTVPreviewDisabled)
			{
				return false;
			}
			return _PlayCount[(int)type] < MaxPreviews( type );
		}

		public void AddVideo( VideoType type )
		{
			_PlayCount[(int)type]++;
		}

		private bool IsRecordedTVPreviewDisabled
		{
			get { return Settings.Default.DisableDVRMSPreview; }
		}

		/// <summary>
		/// Scores run from 1 to 7.9; 0 means unknown and allows the least.
		/// </summary>
		private static int MaxPreviews( VideoType type )
		{
			float cpu = VistaPerfScores.CPU;
			switch (type)
			{
				case VideoType.HD:
					return cpu >= 5.0f ? 1 : 0;
				case VideoType.DVD:
					return cpu >= 5.0f ? 2 : (cpu >= 4.0f ? 1 : 0);
				default:
					return cpu >= 5.0f ? 4 : (cpu >= 4.0f ? 2 : 1);
			}
		}

		private static bool Good3D
		{
			get { return VistaPerfScores.Graphics3D >= 4.0f; }
		}

		public int Video3DItemCount
		{
			get { return Good3D ? 25 : 15; }
		}

		public bool Video3DReflection
		{
			get { return Good3D; }
		}

		public bool Video3DAnimateItemClick
		{
			get { return Good3D; }
		}

		/// <summary>
		/// Remote items come over the network, so the Orb list keeps fewer of them.
		/// </summary>
		public int OrbVideo3DItemCount
		{
			get { return Good3D ? 15 : 9; }
		}

		public bool OrbVideo3DReflection
		{
			get { return Good3D; }
		}

		public bool OrbVideo3DAnimateItemClick
		{
			get { return Good3D; }
		}

		public bool Photo3DReflection
		{
			get { return VistaPerfScores.Graphics3D >= 3.0f; }
		}
	}
}
