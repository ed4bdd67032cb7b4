namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	using Rallevex.EnterpriseServices.DomainObjects2.DQuery;

	/// <summary>
	/// 参数参照
	/// </summary>
	/// <remarks>
	/// 构建时从查询参数中取值，生成 DQExpression.Value 类型的表达式
	/// </remarks>
	internal sealed class ParamRef : IExpression
	{
		/// <summary>
		/// Set once in the constructor; Build looks this name up.
		/// </summary>
		private readonly string mName;

		/// <summary>
		/// 构造参数参照
		/// </summary>
		/// <param name="name">参数名</param>
		public ParamRef(string name)
		{
			mName = name;
		}

		/// <summary>
		/// 参数名
		/// </summary>
		public string Name
		{
			get { return mName; }
		}

		#region IExpression 成员

		/// <summary>
		/// 如果查询参数中存在 Name 对应的参数，则构建一个 DQExpression.Value 类型的表达式，
		/// 否则返回 null
		/// </summary>
		/// <param name="context">构建上下文</param>
		/// <returns>DQExpression</returns>
		public IDQExpression Build(DqlContext context)
		{
			object p;
			// A missing name yields null rather than an error, so callers must treat null as "no
			// expression"; a parameter present with a null value still produces a Value
			// expression.
			if (context.Parameters.TryGetValue(Name, out p))
				return DQExpression.Value(p);
			else return null;
		}

		#endregion
	}
}
