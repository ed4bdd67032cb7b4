using System;
using System.Runtime.Serialization;

using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.DomainObjects2
{
	/// <summary>
	/// The formatting constructors are internal, so only this assembly raises these errors.
	/// Messages use the invariant culture, so numbers and dates read the same on every machine, and
	/// a null format throws during construction. Keep the protected (info, context) constructor, or
	/// deserialization fails.
	/// </summary>
	[Serializable]
	public class DmoException : RallevexLibException
	{
		#region Constructors

		// internal

		/// <summary>Constructor for <see cref="DmoException"/>.</summary>
		internal DmoException()
		{
		}

		/// <summary>Constructor for <see cref="DmoException"/>.</summary>
		/// <param name="msgFormat">Format of the exception Message.</param>
		/// <param name="msgArgs">Format method arguments.</param>
		internal DmoException( string msgFormat, params object[] msgArgs ) : this(null, msgFormat, msgArgs)
		{
		}

		/// <summary>Constructor for <see cref="DmoException"/>.</summary>
		/// <param name="innerException">The encapsulated exception.</param>
		/// <param name="msgFormat">Format of the exception Message.</param>
		/// <param name="msgArgs">Format method arguments.</param>
		internal DmoException( Exception innerException, string msgFormat, params object[] msgArgs ) : 
			base(
				String.Format(System.Globalization.CultureInfo.InvariantCulture, msgFormat, msgArgs ),
				innerException
			)
		{
		}

		#endregion Constructors

		#region Constructors for Serialization

		// protected

		/// <summary>
		/// This constructor is required for the class be serializable.
		/// </summary>
		protected DmoException(
			SerializationInfo info, 
			StreamingContext context
			) : base(info, context)
		{
		}

		#endregion Constructors for Serialization
	}
}
