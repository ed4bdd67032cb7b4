using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.ExtPropertyStore {
    /// <summary>
    /// 扩展属性服务，负责检索系统属性
    /// </summary>
    public interface IExtPropertyService {

        /// <summary>
        /// 检索指定类型的扩展属性
        /// </summary>
        /// <param name="asm">类型程序集，为平台类，来源于 Assembly.AssemblyQualifiedName</param>
        /// <param name="ns">类型程序集名称空间， 为平台类，来源于 AssemblyName.FullName </param>
        /// <param name="typeName">数据表单类型名称，非类型全名，来源于 Assembly.FullName</param>
        /// <returns></returns>
        ExtPropertyTypeStore Resolve(String asm, String ns, String typeName);


        /// <summary>
        /// 获得自身库存储的所有下拉框类型
        /// </summary>
        IList<String> GetDropListTypes();

        /// <summary>
        /// 获得指定的下拉框类型
        /// </summary>
        /// <param name="name">下拉框的名称</param>
        /// <returns></returns>
        DropListType ResolveDropList(String name);
    }
}
