/*
 * Wraps reflected event metadata so that an EventHandler can be attached to a given object.
 */
using System;
using System.Reflection;

namespace Rallevex.EnterpriseServices.DFXaml2
{
	sealed class DFXamlEventInfo
	{
		readonly EventInfo mInfo;

		public DFXamlEventInfo(EventInfo info)
		{
			mInfo = info;
		}
		
		public void AddEventHandler(object result, EventHandler handler)
		{
			mInfo.AddEventHandler(result, handler);
		}
	}
}
