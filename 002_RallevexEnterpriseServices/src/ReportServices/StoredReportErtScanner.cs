/*
 * Registers each StoredReport subclass found while visiting types. It creates an instance with the
 * parameterless constructor and checks its name. It then builds the ERT path
 * StoredReport/middle/name, stores that path on the instance and creates a "storedreport" entry
 * holding it, which ReportService later finds. ReportService.Init must run first, because the
 * middle name comes from its resolver.
 */
using System.Reflection;
using Rallevex.Utils;
using Rallevex.Utils.Reflection;
using Rallevex.EnterpriseServices.Ert;
using System;

namespace Rallevex.EnterpriseServices.ReportServices
{
    public class StoredReportErtScanner : TypeVisitor
    {
        /////////////////////////////////////////////////////////
        // TypeVisitor
        /////////////////////////////////////////////////////////
        public override bool StartVisitType(Type type, TypeType typeType)
        {
            base.StartVisitType(type, typeType);
            if (typeType == TypeType.NormalType && typeof(StoredReport).IsAssignableFrom(type))
            {
                var obj = (StoredReport)Activator.CreateInstance(type);
                var middle = ReportService.GetMiddleName(type);
                var path = new ErtPathBuilder(true);
                CheckReportName(obj.Name);
                path.Appends("StoredReport", middle, obj.Name);
                var sPath = path.ToString();
                // Set before the entry is created, so that RuntimeInfo can be read as soon as the
                // report is reachable.
                obj.ErtPath = sPath;
                Ert.Entry.CreateEntry(sPath, Ert.Entry.CurrentRoot, obj, "storedreport");
            }

            return false;
        }

        static void CheckReportName(string name)
        {
            StringUtil.ValidIdentifier(name);
        }
    }
}
