using System;
using System.IO;
using System.Threading;

namespace Rallevex.Utils.IO
{
    public static class FileUtil
    {
        /// <summary>
        /// Runs action, retrying after sleep milliseconds when it throws an IOException; the
        /// exception of the last of the given number of tries goes to the caller.
        /// </summary>
        public static void TryIO(int times, int sleep, Action action)
        {
            for (int i = 1; ; i++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException)
                {
                    if (i >= times)
                    {
                        throw;
                    }
                    Thread.Sleep(sleep);
                }
            }
        }

        /// <summary>
        /// Copies the rest of input to output, then flushes output.
        /// </summary>
        public static void CopyStream(Stream input, Stream output)
        {
            CopyStreamOnly(input, output);
            output.Flush();
        }

        /// <summary>
        /// Copies the rest of input to output and nothing else.
        /// </summary>
        public static void CopyStreamOnly(Stream input, Stream output)
        {
            byte[] buffer = new byte[81920];
            int read;
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Deletes the file if it is there; a file that cannot be deleted is left.
        /// </summary>
        public static void SafeDelete(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Deletes the directory and everything in it if it is there; failures are ignored.
        /// </summary>
        public static void SafeDeleteDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }

        /// <summary>
        /// Creates a new empty directory with a unique name under the system temp folder.
        /// </summary>
        public static string CreateTempDirectory()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Returns the path of a file named prefix + a unique part + ext in dir; the file is not
        /// created.
        /// </summary>
        public static string GetTempFile(string dir, string prefix, string ext)
        {
            return Path.Combine(dir, prefix + Guid.NewGuid().ToString("N") + ext);
        }
    }
}
