using System;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataDictionary {
    /// <summary>
    ///	解析一个实体域对象类的属性特性，并更新传入的 Dictionary ，用于实体层配置动态生成数据库结构
    /// </summary>
    public interface IDomainObjectParserDriver {
        /// <summary>
        /// 是否解析此 Class 的特性并放入 dictionary
        /// </summary>
        Boolean Suitable(Type dmoClass);

        /// <summary>
        /// Call this only for classes where Suitable returned true. It adds to the dictionary
        /// passed in rather than returning a new one.
        /// </summary>
        void Parse(Dictionary dictionary, Type dmoClass);
    }

}
