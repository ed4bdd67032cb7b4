using System;
using System.Collections.Generic;
using System.IO;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// Reads "key=value" lines. The key is everything before the first '=', spaces included;
    /// blank lines and lines starting with '#' or ';' are skipped. Dispose closes the reader.
    /// </summary>
    public sealed class IniFileReader : IDisposable
    {
        private readonly TextReader mReader;

        public IniFileReader(TextReader reader)
        {
            PCheck.IsNotNullA(reader, "reader");
            mReader = reader;
        }

        public IEnumerable<KeyValuePair<string, string>> ReadPairs()
        {
            int lineNo = 0;
            string line;
            while ((line = mReader.ReadLine()) != null)
            {
                lineNo++;
                if (line.Trim().Length == 0 || line[0] == '#' || line[0] == ';')
                {
                    continue;
                }

                int idx = line.IndexOf('=');
                if (idx < 0)
                {
                    throw new FormatException(string.Format("[IniFileReader] line {0} has no '=': {1}", lineNo, line));
                }

                yield return new KeyValuePair<string, string>(line.Substring(0, idx), line.Substring(idx + 1));
            }
        }

        public void Dispose()
        {
            mReader.Dispose();
        }
    }
}
