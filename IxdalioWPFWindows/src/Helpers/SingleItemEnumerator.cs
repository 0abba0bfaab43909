/*
 * Enumerates one item, or nothing when the item is null, through the non-generic IEnumerator
 * pattern.
 */
using System.Collections.Generic;
using System.Collections;

namespace Ixdalio.WPF.Windows.Helpers
{
    public class SingleItemEnumerator : IEnumerator
    {
        private object _Item;
        private int _Count;
        private int _Index;

        public SingleItemEnumerator(object item)
        {
            _Item = item;
            _Index = -1;
            if (item != null)
            {
                _Count = 1;
            }
            else
            {
                _Count = 0;
            }
        }

        #region IEnumerator Members

        public object Current
        {
            get
            {
                // Before the first MoveNext, and after the one item is passed, Current gives null
                // rather than throwing.
                if (_Index != 0)
                {
                    return null;
                }
                else
                {
                    return _Item;
                }
            }
        }

        public bool MoveNext()
        {
            // _Index keeps rising on each call, so with _Count 1 only the first call returns true;
            // with a null item no call does.
            _Index ++;
            return (_Index < _Count);
        }

        public void Reset()
        {
            _Index = -1;                        
        }

        #endregion
    }

}
