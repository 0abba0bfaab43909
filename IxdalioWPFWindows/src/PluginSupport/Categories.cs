/*
 * A change-notifying collection of Category that can also find an entry by key.
 */
namespace Ixdalio.WPF.Windows.PluginSupport
{
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Markup;
    using System.Collections.ObjectModel;

    public class Categories : ObservableCollection<Category>
    {
        /// <summary>
        /// Returns the first Category whose Key equals key, ignoring case under the current
        /// culture, or null if none matches.
        /// </summary>
        public Category FindByKey(string key)
        {
            Category next = null;
            foreach (Category curNext in Items)
            {
                if (curNext.Key.Equals(key, System.StringComparison.CurrentCultureIgnoreCase))
                {
                    next = curNext;
                    break;
                }
            }

            return next;
        }
    }
}
