/*
 * An assignable target that takes an expression's value through a Runner.
 */
namespace Rallevex.EnterpriseServices.SimpleScript {
    interface ILeftValue {
        void Assign(Runner runner, IExpression value);
    }
}
