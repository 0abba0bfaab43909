/*
 * Observable collection of Task items that notifies bindings when items are added or removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;


namespace Ixdalio.WPF.Windows.PluginSupport
{
    public class Tasks : ObservableCollection<Task>
    {
        public Tasks()
        {
        }
    }
}
