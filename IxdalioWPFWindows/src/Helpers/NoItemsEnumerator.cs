/*
 * An enumerator with no items: MoveNext always returns false, Reset does nothing, and reading
 * Current throws InvalidOperationException.
 */
namespace Ixdalio.WPF.Windows.Helpers
{
    using System;
    using System.Collections;
    using System.Windows;

    public class NoItemsEnumerator : IEnumerator
    {
        public object Current
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public bool MoveNext()
        {
            return false;
        }

        public void Reset()
        {
        }
    }
}
