/*
 * A non-generic dictionary that adds a string-keyed indexer, hiding IDictionary's object-keyed
 * indexer.
 */
using System.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices
{
	public interface IExtPropertyCollection : IDictionary
	{
		new object this[string name] {get;set;}
	}
}
