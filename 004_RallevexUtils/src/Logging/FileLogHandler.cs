/*
 * Appends each formatted record as a UTF-8 line to one log file and rolls the file over once the
 * running byte count passes the size limit. On rollover the stream is closed, the file is renamed
 * with a time suffix and reopened at its original path, and a delayed job gzips the renamed file,
 * deletes it, then trims the compressed archives to the newest maxArchivedFiles. A delayed job at
 * startup compresses any uncompressed archives left in the folder. mCompressLock keeps compression
 * and trimming one at a time; writes take no lock.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Rallevex.Utils.IO;
using Rallevex.Utils.Timers;

namespace Rallevex.Utils.Logging
{
    public class FileLogHandler :
        ILogHandler,
        IDisposable
    {
        /// <summary>
        /// Passing this as maxLogFileSize skips the startup compress job, and because mFileSize
        /// cannot exceed long.MaxValue, rollover never happens either.
        /// </summary>
        public const long DISABLE_AUTO_MANAGE_LOG_FILE = long.MaxValue;

        private readonly object mCompressLock = new object();

        private readonly string mFile;

        private readonly long mMaxLogFileSize;

        private readonly int mMaxArchivedFiles;
        
        private long mFileSize;

        private Stream mStream;

        /// <summary>
        /// Defaults are 500 * 1024 * 1024 = 524,288,000 bytes per file and 10 compressed archives
        /// kept.
        /// </summary>
        public FileLogHandler(string file, long maxLogFileSize = 500 * 1024 * 1024, int maxArchivedFiles = 10)
        {
            mFile = file;
            mMaxLogFileSize = maxLogFileSize;
            mMaxArchivedFiles = maxArchivedFiles;

            OpenLogFile();

            if (maxLogFileSize != DISABLE_AUTO_MANAGE_LOG_FILE)
            {
                // 延迟启动，避免影响初始化
                TimerUtil.Delay("CheckAbortedCompress", CheckAbortedCompress, 60 * 1000, false);
            }
        }

        private void CheckAbortedCompress()
        {
            lock (mCompressLock)
            {
                var files = GetArchievedFiles(compressedFile: false);
                foreach (var fi in files)
                    Compress(fi);
            }
        }

        private void OpenLogFile()
        {
            FileUtil.TryIO(times: 5, sleep: 100, action: () =>
            {
                mStream = FS.OpenAppend(mFile);
            });
            // mFileSize starts at the existing file length, so appending to a file already near
            // the limit can trigger rollover on the first write.
            mFileSize = mStream.Length;
        }

        #region ILogHandler Members

        public void OnLog(LogRecord rec)
        {
            // A 20-character ASCII message adds 21 bytes with its newline; non-ASCII characters
            // take more than one byte each.
            var buff = Encoding.UTF8.GetBytes(rec.Message + "\n");
            mStream.Write(buff, 0, buff.Length);
            mFileSize += buff.Length;

            if (mFileSize > mMaxLogFileSize)
            {
                Archieve();
            }
        }

        public void Flush()
        {
            mStream.Flush();
        }

        private void Archieve()
        {
            FileUtil.TryIO(times: 5, sleep: 100, action: () =>
            {
                var path = GetArchieveFilename(mFile);

                if (mStream != null)
                {
                    mStream.Close();
                    mStream = null;
                }

                FS.MoveFile(mFile, path);

                // Compression is handed to TimerUtil.Delay instead of being run inline here.
                TimerUtil.Delay("FileLogCompress", () => Compress(path), 0);
            });

            OpenLogFile();
        }

        private void Compress(string file)
        {
            lock (mCompressLock)
            {
                FileUtil.TryIO(5, 100, action: () =>
                {
                    var targetFile = file + ".gz";
                    using (var inputStream = FS.OpenRead(file))
                    {
                        using (var compressedStream = new GZipStream(FS.OpenWrite(targetFile), CompressionMode.Compress))
                        {
                            FileUtil.CopyStreamOnly(inputStream, compressedStream);
                        }
                    }

                    FileUtil.SafeDelete(file);
                });

                // The yyyy-MM-dd-HHmmss suffix sorts by name in time order, so entries before the
                // last mMaxArchivedFiles are the oldest; 13 archives with a limit of 10 delete the
                // first 3.
                var files = GetArchievedFiles(compressedFile: true);
                Array.Sort(files);
                for (var i = 0; i < files.Length - mMaxArchivedFiles; ++i)
                {
                    FileUtil.SafeDelete(files[i]);
                }
            }
        }

        private string[] GetArchievedFiles(bool compressedFile)
        {
            var path = Path.GetDirectoryName(Path.GetFullPath(mFile));
            // For logs/app.log this searches the logs folder for app-*.log, or for app-*.log.gz
            // when compressedFile is true.
            var search = Path.GetFileNameWithoutExtension(mFile) + "-*" + Path.GetExtension(mFile);
            if (compressedFile)
            {
                search += ".gz";
            }

            return FS.GetFiles(path, search);
        }

        private static string GetArchieveFilename(string path)
        {
            // The dash and the second-level timestamp are what the -* search pattern and the name
            // sort in Compress depend on.
            var suffix = "-" + DateTimeService.Now.ToString("yyyy-MM-dd-HHmmss");
            return path.AddSurfixWithoutChangeExt(suffix);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            mStream.Dispose();
        }

        #endregion
    }
}
