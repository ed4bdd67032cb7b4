/*
 * Base for BIFF records. It holds an opcode and a payload length and writes them as two shorts.
 * Subclasses call base.Write first and must then write exactly Length bytes of payload.
 */
namespace Rallevex.EnterpriseServices.DBMaintains.ExcelWriters
{
    /// <summary>
    /// http://msdn.microsoft.com/en-us/library/office/gg551538(v=office.14).aspx
    /// </summary>
    abstract class BiffRecord
    {
        private readonly short mOpCode;
        private readonly short mLength;

        protected BiffRecord(short opCode, short len)
        {
            mLength = len;
            mOpCode = opCode;
        }

        public short OpCode
        {
            get { return mOpCode; }
        }

        public short Length
        {
            get { return mLength; }
        }

        public virtual void Write(BiffWriter writer)
        {
            // Write returns the writer, which allows the two calls to be chained.
            writer.Write(OpCode).Write(Length);
        }
    }
}
