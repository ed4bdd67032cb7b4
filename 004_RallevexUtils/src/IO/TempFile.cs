/*
 * Owns one file from Path.GetTempFileName, which creates an empty file and returns its name;
 * Dispose or the finalizer removes it through FileUtil.SafeDelete.
 */
namespace Rallevex.Utils.IO
{
    using System;
    using System.IO;

    public sealed class TempFile : IDisposable
    {
        private readonly string mPath;

        public TempFile()
        {
            try
            {
                this.mPath = System.IO.Path.GetTempFileName();
            }
            catch
            {
                // Keeps the finalizer from deleting a null path when GetTempFileName throws.
                GC.SuppressFinalize(this);
                throw;
            }
        }

        ~TempFile()
        {
            this.Dispose(false);
        }

        public string Path
        {
            get
            {
                return this.mPath;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Deletion below runs on both paths; this only cancels the finalizer.
                GC.SuppressFinalize(this);
            }
            FileUtil.SafeDelete(this.Path);
        }

    }
}
