/*
 * Base for loaders of a single type, holding an instance factory that is built on first use and
 * then reused.
 */
using System;
using Rallevex.Utils.ObjectManipulators;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	abstract class LoaderBase
	{
		private readonly Type mType;
		private Func<object> mCreator;

		protected LoaderBase(Type type)
		{
			mType = type;
		}
		
		protected Func<object> Creator
		{
			get {
				if (mCreator == null)
				{
					mCreator = InstanceCreaterFactory.Create(mType);
				}
				return mCreator;
			}
		}
	}
}
