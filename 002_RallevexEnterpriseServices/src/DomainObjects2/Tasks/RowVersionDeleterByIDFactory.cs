/*
 * Deleter-by-id factory for row-versioned classes that always refuses: CreateDeleter throws a
 * DmoException naming the class instead of returning a task.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{
    // 按理带RowVersion的Dmo是不应该支持基于ID的删除，但是为了不让DmoInfo中的代码中到处写判断
    // 所以在这里写
    internal sealed class RowVersionDeleterByIDFactory : IDmoDeleterByIDFactory
    {
        /// <summary>
        /// A single shared instance, as the factory holds no state.
        /// </summary>
        public static readonly IDmoDeleterByIDFactory Default = new RowVersionDeleterByIDFactory();

        // 声明为private是为了不让其它的地方new出一个新的对象，只用使用Default成员即可
        private RowVersionDeleterByIDFactory()
        {
        }

        public IDmoTask CreateDeleter(IDmoIdentity id)
        {
            throw new DmoException("不支持对启用了RowVersion的Dmo对象'" + id.DmoClass.FullName + "'进行IDmoIdentity删除");
        }
    }
}
