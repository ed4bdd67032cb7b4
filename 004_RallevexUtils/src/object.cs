/*
 * Caches one shared T per type: value types keep default(T), and reference types get a newly
 * constructed instance.
 */
namespace Rallevex.Utils
{
	using System;

	using Types = System.Data.SqlDbType;




	public static class Object<T>
		where T : new()
	{

		public static readonly T Instance;


		static Object()
		{
			T tmp;


			tmp = default(T);
			if(tmp!=null)
				Instance = tmp;
			else
				Instance = Activator.CreateInstance<T>();
		}

	}

}
