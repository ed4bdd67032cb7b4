using Rallevex.Utils;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices;
using Rallevex.Utils.IO;
namespace Rallevex.EnterpriseServices.DBMaintains
{
}
