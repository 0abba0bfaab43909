/*
 * Holds the fixed parameters of an Orb query: the media type, a result limit and the default icon
 * for groups, set once in the constructor and exposed through read-only properties.
 */
using System.Windows.Media.Imaging;
namespace ZaldaRex
{
    public class OrbQueryOptions
    {
        OrbQueryType _QueryType;
        int _LimitCount;
        BitmapSource _GroupDefaultIcon;
        public OrbQueryOptions(OrbQueryType queryType, int limitCount, BitmapSource groupDefaultIcon)
        {
            _QueryType = queryType;
            // The limit is stored as given, with no range check.
            _LimitCount = limitCount;
            _GroupDefaultIcon = groupDefaultIcon;
        }

        public OrbQueryType QueryType
        {
            get
            {
                return _QueryType;
            }
        }

        public int LimitCount
        {
            get
            {
                return _LimitCount;
            }
        }

        public BitmapSource GroupDefaultIcon
        {
            get
            {
                return _GroupDefaultIcon;
            }
        }
    }
}
