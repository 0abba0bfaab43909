// Stand-in for the TV tuner video control (MSVidCtlLib.MSVidCtl). There is no tuner: the control
// keeps the tuned channel and whether it runs, and shows the channel number on black instead of
// the picture.
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace MSVidCtlLib
{
    public class MSVidCtl : Label
    {
        public MSVidCtl()
        {
            BackColor = Color.Black;
            ForeColor = Color.White;
            TextAlign = ContentAlignment.MiddleCenter;
        }

        public double Channel { get; private set; }
        public bool IsRunning { get; private set; }

        public void Tune(double channel)
        {
            Channel = channel;
            ShowChannel();
        }

        public void Run()
        {
            IsRunning = true;
            ShowChannel();
        }

        public void Stop()
        {
            IsRunning = false;
            ShowChannel();
        }

        void ShowChannel()
        {
            Text = IsRunning ? Channel.ToString(CultureInfo.CurrentCulture) : string.Empty;
        }
    }
}
