using System;
using System.Data.SqlClient;
using System.Linq;
using System.Net.Mail;

namespace Rallevex.Utils
{
	#region EventArgs (class)
	/// <summary>
	/// This extension of the <see cref="System.EventArgs">EventArgs class</see>
	/// is used to transfer events from layer to layer (i.e. UI-Controller-Model etc).
	/// Such events are used in the publisher/subscriber pattern.
	/// </summary>
	public sealed class EventArgs<T> : EventArgs
	{
		/// <summary>
		/// Readonly and set only in the constructor, so every subscriber to one notification reads
		/// the same value.
		/// </summary>
		private readonly T mValue;

		/// <summary>
		/// Creates a new event object with a Value object.
		/// </summary>
		/// <param name="val">Value to send with the event instance.</param>
		public EventArgs( T val )
		{
			// Null or default values are stored and returned as given.
			this.mValue = val;
		}

		/// <summary>
		/// Returns the value object associated to the event.
		/// </summary>
		public T Value
		{
			get { return this.mValue; }
		}
	}
	#endregion // EventArgs

}
