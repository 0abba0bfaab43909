/*
 * Routed event arguments that carry the exception from a media failure, read back through
 * Exception alongside the routed-event source.
 */
using System;
using System.Windows;

namespace Ixdalio.WPF.Windows.Controls
{
    public class MediaFailedRoutedEventArgs : RoutedEventArgs
    {
        private Exception _Exception;
        public MediaFailedRoutedEventArgs(RoutedEvent routedEvent, Exception e, object sender) : base(routedEvent, sender)
        {
            _Exception = e;
        }

        public Exception Exception { get { return (_Exception); } }
    }
}
