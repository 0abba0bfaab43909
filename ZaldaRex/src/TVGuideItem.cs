/*
 * Holds one TV guide entry: channel numbers, display channel, title, description and video source,
 * and raises PropertyChanged when the title and description are replaced. One constructor takes an
 * explicit video source; the other stores major and minor ATSC channel numbers and forces the
 * source to ATSC. Both Update overloads set both fields before raising the events, so handlers
 * read the new values.
 */
using System;
using ehiProxy;
using System.ComponentModel;

namespace ZaldaRex
{
	public class TVGuideItem : INotifyPropertyChanged
	{
		protected double _Channel;
		protected string _Title;
		protected string _Description;
		protected string _Callsign;
		protected int _ATSCChannel;
		protected int _ATSCMinorChannel;
		protected string _DisplayChannel;
		protected VideoSource _VideoSource;

		/// <summary>
		/// The ATSC channel fields stay 0 when this constructor is used.
		/// </summary>
		public TVGuideItem( string displayChannel, double channel, string title, string desc, VideoSource vs )
		{
			_Channel = channel;
			_Title = title;
			_Description = desc;
			_DisplayChannel = displayChannel;
			_VideoSource = vs;
		}

		public TVGuideItem( string displayChannel, double channel, string title, string desc, bool atsc, int ATSCChannel, int ATSCMinorChannel, double ATSCDisplayChannel )
		{
			_Channel = channel;
			_Title = title;
			_Description = desc;
			_DisplayChannel = displayChannel;
			_ATSCChannel = ATSCChannel;
			_ATSCMinorChannel = ATSCMinorChannel;
			_VideoSource = VideoSource.ATSC;
		}

		public double Channel
		{
			get { return _Channel; }
		}

		public string DisplayChannel
		{
			get { return _DisplayChannel; }
		}

		public string Callsign
		{
			get { return _Callsign; }
		}

		/// <summary>
		/// Copies Title and Description from the program, then raises one change event for each,
		/// the title first.
		/// </summary>
		public void Update( ehiProxy.Program program )
		{
			_Description = program.Description;
			_Title = program.Title;
			NotifyPropertyChanged( "Title" );
			NotifyPropertyChanged( "Description" );
		}

		public void Update( string title, string description )
		{
			_Title = title;
			_Description = description;
			NotifyPropertyChanged( "Title" );
			NotifyPropertyChanged( "Description" );
		}

		public string Title
		{
			get { return _Title; }
		}

		public string Description
		{
			get { return _Description; }
		}

		/// <summary>
		/// Returns the same value as Channel; MajorATSCChannel and MinorATSCChannel carry the ATSC
		/// number pair.
		/// </summary>
		public double PrimaryATSCChannel
		{
			get { return _Channel; }
		}

		public Int32 MajorATSCChannel
		{
			get { return _ATSCChannel; }
		}

		public Int32 MinorATSCChannel
		{
			get { return _ATSCMinorChannel; }
		}

		public VideoSource VideoSource
		{
			get { return _VideoSource; }
		}

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(String info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		#endregion
	}
}
