using System.IO;
using System.Text;

namespace Rallevex.Utils.IO
{
    /// <summary>
    /// The library's file access: text is read and written as UTF-8.
    /// </summary>
    public static class FS
    {
        public static TextReader OpenReader(string path)
        {
            return new StreamReader(path, Encoding.UTF8, true);
        }

        public static TextWriter OpenWriter(string path)
        {
            return OpenWriter(path, null, false);
        }

        /// <summary>
        /// Replaces the file. A null encoding means UTF-8; autoFlush writes through on every
        /// write.
        /// </summary>
        public static TextWriter OpenWriter(string path, Encoding encoding, bool autoFlush)
        {
            StreamWriter writer = new StreamWriter(path, false, encoding ?? new UTF8Encoding(false));
            writer.AutoFlush = autoFlush;
            return writer;
        }

        public static Stream OpenAppend(string path)
        {
            return new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read);
        }

        public static Stream OpenRead(string path)
        {
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
        }

        public static Stream OpenWrite(string path)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        }

        /// <summary>
        /// Creates or truncates the file; the arguments are those of FileStream.
        /// </summary>
        public static Stream OpenWrite(string path, int bufferSize, bool useAsync)
        {
            return new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, useAsync);
        }

        public static void MoveFile(string src, string dst)
        {
            File.Move(src, dst);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }

        public static string[] GetFiles(string dir, string searchPattern)
        {
            return Directory.GetFiles(dir, searchPattern);
        }
    }
}
