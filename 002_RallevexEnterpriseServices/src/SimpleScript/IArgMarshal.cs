/*
 * Prepares one function-call argument for a Runner; Position can be read and set.
 */
using System;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils.Collections;
using Rallevex.Utils.Data;

namespace Rallevex.EnterpriseServices.SimpleScript {
    interface IArgMarshal {
        Object PrepareArg(Runner runner, FunctionCallExpr function);
        Int32 Position { get; set; }
    }
}
