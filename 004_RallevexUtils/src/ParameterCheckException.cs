/*
 * An exception for failed parameter checks whose stack trace leaves out the leading frames that
 * contain "PCheck", so the reported trace starts at the first frame outside them.
 */
namespace Rallevex.Utils
{
	using System;
	using System.Data;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Diagnostics;

	using Rallevex.Utils.IO;
	using Int16_Guid = System.Runtime.Serialization.StreamingContextStates;
	using Types = System.Data.SqlDbType;
	using System.Runtime.Serialization;




	[Serializable]
	public sealed class ParameterCheckException : RallevexLibException
	{

		public ParameterCheckException() {}


		public ParameterCheckException(string message)
			:base(message)
		{}


		public ParameterCheckException(
			string    message,
			Exception inneerException)
			:base(message,inneerException)
		{}


		/// <summary>
		/// Deserialization constructor, which the serialization runtime calls to rebuild this
		/// sealed type.
		/// </summary>
		private ParameterCheckException(
			SerializationInfo si,
			StreamingContext context)
			:base(si,context)
		{}




		public override string StackTrace
		{get {
			var str = new StringBuilder();

			// SkipWhile drops only the leading lines that mention "PCheck"; any later matching
			// lines are kept.
			var lines = new LineReader(new StringReader(base.StackTrace),false).SkipWhile(x=>x.Contains("PCheck"));
			foreach(var l in lines)
				str.AppendLine(l);

			return str.ToString();
		}}

	}
}
