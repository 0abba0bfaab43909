/*
 * Inspects each key-down message on the Windows Forms message loop before it is dispatched. F11
 * and F1 are swallowed, and F1 also opens help when the main window is a MainWindow. Every other
 * message passes on.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using ZaldaRex.Properties;

namespace ZaldaRex
{
    // used to intercept thread messages
    class WndMsgFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            bool bHandled = false;
            if (0x0100 == m.Msg)   // WM_KEYDOWN
            {
                // WParam carries the virtual-key code, which the Keys enum values match directly.
                Keys MachKey = (Keys)m.WParam.ToInt32();
                switch (MachKey)
                {
                    case Keys.F11:
                        bHandled = true;
                        break;
                    //Launch help file
                    case Keys.F1:
                        bHandled = true;

                        MainWindow mw = System.Windows.Application.Current.MainWindow as MainWindow;
                        if (mw != null)
                        {
                            mw.LaunchHelp();
                        }
                        break;
                }

            }
            // True stops the message here; false lets it be dispatched as usual.
            return bHandled;
        }
    }
}
