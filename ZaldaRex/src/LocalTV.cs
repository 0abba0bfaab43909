using System.Collections.ObjectModel;
using System.Windows;

namespace ZaldaRex
{
	/// <summary>
	/// The guide of the local TV tuner, read from the Media Center guide. LocalGuide[0] is the
	/// message item (channel 0): its Description tells the user what to do.
	/// </summary>
	public class LocalTV
	{
		private ObservableCollection<TVGuideItem> _LocalGuide = new ObservableCollection<TVGuideItem>();

		public LocalTV()
		{
			_LocalGuide.Add( new TVGuideItem( null, 0, null, null, VideoSource.None ) );
		}

		public ObservableCollection<TVGuideItem> LocalGuide
		{
			get { return _LocalGuide; }
		}

		/// <summary>
		/// Reads the channels the first time, and what is on now each time.
		/// </summary>
		public void Start()
		{
			int i = 1;
			foreach (ehiProxy.Channel channel in ehiProxy.Guide.GetChannels())
			{
				if (i >= _LocalGuide.Count)
				{
					_LocalGuide.Add( new TVGuideItem( channel.DisplayNumber, channel.Number, null, null, VideoSource.Antenna ) );
				}
				_LocalGuide[i++].Update( channel.CurrentProgram );
			}
			string message = _LocalGuide.Count > 1 ? "StrSelectChannelBelow" : "StrErrorCantGetGuide";
			_LocalGuide[0].Update( null, (string)Application.Current.TryFindResource( message ) );
		}

		/// <summary>
		/// The guide is read only in Start, so nothing runs between reads.
		/// </summary>
		public void Stop()
		{
		}
	}
}
