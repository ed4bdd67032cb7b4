namespace Rallevex.Utils.Collections
{
    using System;
    using System.Collections;

    /// <summary>
    /// An enumerator over nothing: MoveNext is always false and Current always throws.
    /// </summary>
    [Serializable]
    public class NullEnumerable : IEnumerator
    {
        public bool MoveNext()
        {
            return false;
        }

        public object Current
        {
            get
            {
                throw new InvalidOperationException();
            }
        }

        public void Reset()
        {
        }
    }
}
