using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript {
    /// <summary>
    /// A script statement executed against a Runner.
    /// </summary>
    interface IStatement {
        void Execute(Runner runner);
    }
}
