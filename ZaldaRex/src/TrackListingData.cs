using System.Collections;

namespace ZaldaRex
{
	/// <summary>
	/// What the track listing shows: the group it was opened on and the tracks in it.
	/// </summary>
	public class TrackListingData
	{
		private GroupData _Data;
		private IEnumerable _Items;

		public TrackListingData( GroupData data, IEnumerable items )
		{
			_Data = data;
			_Items = items;
		}

		public GroupData Data
		{
			get { return _Data; }
		}

		public IEnumerable Items
		{
			get { return _Items; }
		}
	}
}
