/*
 * A guide item list whose NotifyUpdate raises one Reset event; List edits raise nothing, so
 * callers invoke it afterwards.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace ZaldaRex
{
	public class OrbTVGuideItems : List<OrbTVGuideItem>, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public void NotifyUpdate()
		{
			if (CollectionChanged != null)
			{
				CollectionChanged( this, new NotifyCollectionChangedEventArgs( NotifyCollectionChangedAction.Reset ) );
			}
		}
	}
}
