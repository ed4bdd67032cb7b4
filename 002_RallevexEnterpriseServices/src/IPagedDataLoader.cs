/*
 * Contract for loading one page of data from PagedDataLoaderArguments, plus a VirtualPaging flag
 * the loader reports.
 */
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices
{
    public interface IPagedDataLoader
    {
        /// <summary>
        /// 加载指定的数据
        /// </summary>
        /// <param name="arguments"></param>
        /// <returns></returns>
        PagedData Load(PagedDataLoaderArguments arguments);

        bool VirtualPaging { get; }
    }
}
