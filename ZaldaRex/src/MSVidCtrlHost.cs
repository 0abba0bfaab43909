/*
 * Shows the tuner's video control in WPF inside a black Windows Forms panel. Assigning Channel
 * stores it, then either stops the picture on null or tunes and runs. Start replays the stored
 * channel, and Stop halts playback but keeps it.
 */
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace ZaldaRex
{
	/// <summary>
	/// Hosts the TV tuner's video control in WPF. Setting Channel tunes to it; null stops the
	/// picture.
	/// </summary>
	public class MSVidCtrlHost : WindowsFormsHost
	{
		private MSVidCtlLib.MSVidCtl _VidCtl = new MSVidCtlLib.MSVidCtl();
		private TVGuideItem _Channel;

		public MSVidCtrlHost()
		{
			// In design mode no panel is built, so the host has no child.
			if (!DesignerProperties.GetIsInDesignMode( this ))
			{
				Panel panel = new Panel();
				panel.Dock = DockStyle.Fill;
				panel.BackColor = System.Drawing.Color.Black;
				_VidCtl.Dock = DockStyle.Fill;
				panel.Controls.Add( _VidCtl );
				Child = panel;
			}
		}

		public TVGuideItem Channel
		{
			get { return _Channel; }
			set
			{
				_Channel = value;
				if (value == null)
				{
					_VidCtl.Stop();
				}
				else
				{
					Start();
				}
			}
		}

		public void Start()
		{
			if (_Channel != null)
			{
				_VidCtl.Tune( _Channel.Channel );
				_VidCtl.Run();
			}
		}

		public void Stop()
		{
			_VidCtl.Stop();
		}
	}
}
