/*
 * Holds a read-only list of validators over an array; ReadOnlyCollection wraps the array without
 * copying it, and Empty is one shared instance with no validators.
 */
using System.Collections.ObjectModel;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DataForm
{
	internal sealed class ValidatorCollection: ReadOnlyCollection<IDFValidator>
	{
		public static readonly ValidatorCollection Empty = new ValidatorCollection(new IDFValidator[0]);

		public ValidatorCollection(IDFValidator[] validators): base(validators)
		{
			PCheck.IsNotNullA(validators, "validators");
		}
	}
}
