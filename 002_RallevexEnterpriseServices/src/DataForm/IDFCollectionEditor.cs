/*
 * An editor contract for a list of objects. It supplies the data through GetData along with its
 * DFClass. For each object it answers whether fields may be edited and whether the row may be
 * deleted or selected.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Rallevex.EnterpriseServices.DataForm {
    /// <summary>
    /// 编辑列表中的对象。和 FormatterDataGridView 对应
    /// </summary>
    public interface IDFCollectionEditor {
        Type DFClass { get; }
        bool AllowDeletion { get; }
        IList GetData();
        Boolean IsEditable(IDFField dfFieldInfo, object obj);
        Boolean CanDelete(Object obj);
        Boolean CanSelect(Object obj);
    }

}
