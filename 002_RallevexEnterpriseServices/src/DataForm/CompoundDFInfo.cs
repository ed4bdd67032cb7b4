using System;
using Rallevex.Utils.Collections;
using System.Collections.Generic;

namespace Rallevex.EnterpriseServices.DataForm {
	/// <summary>
	/// Provide information for a DataForm based on compound query model.
	/// </summary>
	[Serializable]
	public class CompoundDFInfo : IDFInfo {
		/// <summary>
		/// Gets information for the specified DataForm object.
		/// </summary>
		/// <param name="dfObject">The DataForm object.</param>
		/// <returns>The live DataForm information.</returns>
		public IDFLiveInfo GetLiveInfo(Object dfObject) {
			// Live information is not supported for the compound query model; every call throws,
			// whatever dfObject is.
			throw new NotSupportedException();
		}

		/// <summary>
		/// Adds a field.
		/// </summary>
		/// <param name="field">The field to add.</param>
		public void AddField(IDFField field) {
			// No null or duplicate check here; the field goes straight into the collection exposed
			// by Fields.
			mFields.Add(field);
		}

		#region IDFInfo

		/// <summary>
		/// Gets or sets the name of this information.
		/// </summary>
		/// <value>The name.</value>
		public string Name {
			get { return mName; }
			set { mName = value; }
		}

		/// <summary>
		/// Gets a collection of fields.
		/// </summary>
		/// <value>A collection contains recorded fields.</value>
		/// <remarks>May need not to be thread safe as its user is the DataForm class
		/// which ensures there no concurrently access to it.</remarks>
		public IStringKeyedCollection<IDFField> Fields {
			// Returns the stored collection itself, not a copy.
			get { return mFields; }
		}

		/// <summary>
		/// Gets or sets a logic name of this information. Logic name
		/// is used to describe related information.
		/// </summary>
		public string LogicName {
			get { return mLogicName; }
			set { mLogicName = value; }
		}

		private readonly IStringKeyedCollection<IDFField> mFields = new StringKeyedCollection<IDFField>(new List<IDFField>());
		/// <summary>
		/// Both names default to the type name until set.
		/// </summary>
		private String mName = "CompoundDFInfo";
		private String mLogicName = "CompoundDFInfo";

		#endregion
	}
}
