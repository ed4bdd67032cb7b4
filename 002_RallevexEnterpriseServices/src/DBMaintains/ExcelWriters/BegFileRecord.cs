/*
 * Writes the BIFF beginning-of-file record for a worksheet: the base header followed by the
 * version and the file type, each a short.
 */
using System;
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/office/gg551593(v=office.14).aspx
    /// </summary>
    sealed class BegFileRecord: BiffRecord 
    {
        public const short Version = 0x400;

        private readonly short mFtype;

        /// <summary>
        /// Returns a new instance on every access.
        /// </summary>
        public static BegFileRecord WorkSheet {
            get {
                return new BegFileRecord(0x10);
            }
        }

        /// <summary>
        /// A length of 4 matches the two shorts that Write adds after the header.
        /// </summary>
        private BegFileRecord(short type) : base(9, 4) {
            mFtype = type;
        }

        public short Ftype { get { return mFtype; } }

        public override void Write(BiffWriter writer) {
            base.Write(writer);
            writer.Write(Version);
            writer.Write(Ftype);
        }
    }
}
