/*
 * Decorator for delete tasks that passes the inner task's affected-row count straight through.
 */
namespace Rallevex.EnterpriseServices.DomainObjects2.Tasks
{


	internal abstract class DeleterTaskDecorate : ObjectTaskDecorate<IDeleteTask>
	{
		protected DeleterTaskDecorate(IDeleteTask inner) : base(inner)
		{
		}

		public int RowAffetcted
		{
			get { return Inner.RowAffetcted; }
		}
	}
}
