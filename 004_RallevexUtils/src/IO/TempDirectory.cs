/*
 * Owns one temporary directory for the life of this object: the constructor gets its path from
 * FileUtil.CreateTempDirectory, and Dispose or the finalizer passes that path to
 * FileUtil.SafeDeleteDirectory.
 */
namespace Rallevex.Utils.IO
{
    using System;
    using System.IO;

    public sealed class TempDirectory : IDisposable
    {
        private readonly string mPath;

        public TempDirectory()
        {
            try
            {
                this.mPath = FileUtil.CreateTempDirectory();
            }
            catch
            {
                // Without this, the finalizer would later run Dispose(false) on an object whose
                // path was never set.
                GC.SuppressFinalize(this);
                throw;
            }
        }

        ~TempDirectory()
        {
            this.Dispose(false);
        }

        public string Path
        {
            get
            {
                return mPath;
            }
        }

        public string CombinePath(string subPath)
        {
            return System.IO.Path.Combine(this.Path, subPath);
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The explicit call does the deletion below, so the finalizer is cancelled.
                GC.SuppressFinalize(this);
            }
            FileUtil.SafeDeleteDirectory(this.Path);
        }

    }
}
