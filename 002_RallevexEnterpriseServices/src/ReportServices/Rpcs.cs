/*
 * Exposes report status, run and clean as rpc calls at the ERT path "/sbin/ReportService".
 */
using Rallevex.EnterpriseServices.JsonRpc;
using Rallevex.EnterpriseServices.Ert;

namespace Rallevex.EnterpriseServices.ReportServices
{
    [Rpc(RpcFlags.Default)]
    [ErtPath("/sbin/ReportService")]
    static class Rpcs
    {
        [Rpc(RpcFlags.Default)]
        public static bool Status(string reportPath)
        {
            StoredReport report = GetReport(reportPath);
            // True while another thread holds the report's RuntimeInfo lock, that is, during a Run
            // or Clean.
            return report.RuntimeInfo.Busy;
        }

        [Rpc(RpcFlags.Default)]
        public static void Run(string reportPath)
        {
            // Queues the run and returns before it finishes; callers can poll Status to see when
            // it is done.
            ReportService.StartRun(reportPath);
        }

        [Rpc(RpcFlags.Default)]
        public static void Clean(string reportPath)
        {
            ReportService.StartClean(reportPath);
        }

        static StoredReport GetReport(string reportPath)
        {
            // Casts the entry's data directly; a path whose data is not a StoredReport throws
            // InvalidCastException.
            return (StoredReport)Entry.CurrentRoot.GetPath(reportPath).Data;
        }
    }
}
