/*
 * Wraps a TextReader as a lazily read sequence of its lines. The reader is held across
 * enumerations, so a second foreach continues where the first stopped instead of starting over.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// Enumerates the lines of a reader once. With closeReader set, the reader is disposed when
    /// the enumeration ends.
    /// </summary>
    public sealed class LineReader : IEnumerable<string>
    {
        private readonly TextReader mReader;

        private readonly bool mCloseReader;

        public LineReader(TextReader reader, bool closeReader)
        {
            PCheck.IsNotNullA(reader, "reader");
            mReader = reader;
            mCloseReader = closeReader;
        }

        public IEnumerator<string> GetEnumerator()
        {
            try
            {
                string line;
                while ((line = mReader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
            finally
            {
                // The finally block runs when the lines run out, and also when a foreach breaks
                // early and disposes the enumerator. So with closeReader set, the reader is closed
                // in both cases.
                if (mCloseReader)
                {
                    mReader.Dispose();
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
