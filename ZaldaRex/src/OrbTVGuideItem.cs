using System.ComponentModel;

namespace ZaldaRex
{
	/// <summary>
	/// One channel of the Orb TV guide. Its stream lookup is handed on to an OrbItem for the
	/// channel's medium; Url follows that item's stream and is what the player binds to.
	/// </summary>
	public class OrbTVGuideItem : TVGuideItem
	{
		public delegate void GetStreamErroredHandler( string url, GetStreamResult result );
		public GetStreamErroredHandler StreamErrored;

		private OrbItem _OrbItem;

		public OrbTVGuideItem( string channelName, string title, string description, string sessionId, string mediumId, int speed )
			: base( channelName, 0, title, description, VideoSource.None )
		{
			_OrbItem = new OrbItem( sessionId, mediumId, speed );
			_OrbItem.PropertyChanged += new PropertyChangedEventHandler( _OrbItem_PropertyChanged );
			_OrbItem.StreamErrored = new OrbItem.GetStreamErroredHandler( _OrbItem_StreamErrored );
		}

		public OrbItem OrbItem
		{
			get { return _OrbItem; }
		}

		public string Url
		{
			get { return _OrbItem.UrlStream; }
		}

		public void GetStreamAsync()
		{
			_OrbItem.GetStreamAsync();
		}

		void _OrbItem_PropertyChanged( object sender, PropertyChangedEventArgs e )
		{
			if (e.PropertyName == "UrlStream")
			{
				NotifyPropertyChanged( "Url" );
			}
		}

		void _OrbItem_StreamErrored( string url, GetStreamResult result )
		{
			if (StreamErrored != null)
			{
				StreamErrored( url, result );
			}
		}
	}
}
