using System;
using System.Diagnostics.Contracts;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;

namespace Rallevex.EnterpriseServices.DomainObjects2 {
    /// <summary>
    /// 定义了将实体对象的属性的数据类型与数据库中的数据类型进行转换。
    /// 数据库中的数据最终都用 .net framework 的数据类型存储，如 int, long, byte[], string, decimal, datetime 这几种类型，参见 SimpleMetaType.ValidMetaTypes
    /// 假如域实体对象的一个属性的数据类型为 [DmoType(typeof(string))] 为 .Net Framework 的 string 类型时， DmoTypeConverter 中的 GetDBType 
    /// 应该返回 SimpleMetaType.String ，此时 DmoTypeConverter 实际上相当于一个同一的转换器。
    /// 
    /// GetDBType 返回的类型应该是通过 SimpleMetaType.XXX 定阿里的常量， GetDBType 必须确保返回的类型可以在数据库中表示， GetDBType 返回的类型将设置
    /// 为 SqlParameter 的类型
    /// 
    /// ToDB 传入的对象为用户初始化的，Check 过数据类型的属性对象
    /// FromDb 传入的对象都为通过 DmoTypeConveter.GetDBType 设置为参数输入的对象
    /// </summary>
    [ContractClass(typeof(DmoTypeConverterContract))]
    public interface IDmoTypeConverter {
        /// <summary>
        /// 对应的内存中的类型
        /// </summary>
        ITypeDesc Type { get; }

        /// <summary>
        /// 返回用于存储在数据库中的逻辑类型，将在创建字段映射的 SqlParamter Type 时用到。返回值必须为 SimpleMetaType 中的基本类型。
        /// </summary>        
        /// <returns></returns>
        MetaType GetDBType();

        /// <summary>
        /// 将从数据中取出的值转变为业务对象类型的值。
        /// 应该确保 FromDB 传入的对象类型已经是 DmoType 的类型，替换原来的 DBNull.Value
        /// </summary>
        /// <param name="dbVal"></param>
        /// <returns></returns>
        object FromDB(object dbVal);

        /// <summary>
        /// 检查业务对象是否可用于创建 SqlParamter 做为传入数据库的值. 返回传入数据库的对象 ， <br/>
        /// pre:SimpleMetaType.IsValidValue(value) <br/>
        /// post:                   
        ///     obj != DBNull.Value    	                    <br/>
        ///     SimpleMetaType.IsValidValue(return_val) 	<br/>
        /// </summary>        
        object ToDB(object value);
    }
}
