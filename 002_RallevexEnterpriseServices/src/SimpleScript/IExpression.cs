/*
 * A script expression that computes its value within a Runner.
 */
using System;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript {
    interface IExpression {
        Object Compute(Runner runner);
    }
}
