/*
 * Defines the object graph the DFXaml tests write and load. XOrder carries one property for each
 * kind of value the tests cover, and XCustomer links back to an order to form a cycle.
 * XLineCollection is the DmoCollection whose tracking state is checked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DFXaml2;
using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.Tests.Xaml
{
    // Types written and read by the DFXaml tests. DFXaml names a type by namespace and name, so they
    // are top-level types.
    public enum XState
    {
        Draft,
        Sent,
    }

    public class XOrder
    {
        /// <summary>
        /// Lines, Notes and Tracked have no setters, and the tests expect loaded contents in the
        /// instances these initializers create.
        /// </summary>
        private readonly List<XLine> mLines = new List<XLine>();
        private readonly Dictionary<int, string> mNotes = new Dictionary<int, string>();
        private readonly XLineCollection mTracked = new XLineCollection();

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime Date { get; set; }
        public decimal Amount { get; set; }
        public XState State { get; set; }
        /// <summary>
        /// Nullable, so a set 0 can be told apart from no value.
        /// </summary>
        public int? Priority { get; set; }
        public byte[] Data { get; set; }
        public int[] Codes { get; set; }
        public XLine[] Extras { get; set; }
        public ArrayList Items { get; set; }
        public DomainSpace Space { get; set; }
        public XCustomer Customer { get; set; }
        public XCustomer Payer { get; set; }
        public object Tag { get; set; }
        public Type Kind { get; set; }
        /// <summary>
        /// The tests expect this property to be neither written nor loaded.
        /// </summary>
        [NonDFXamlProperty]
        public string Secret { get; set; }

        public List<XLine> Lines
        {
            get { return mLines; }
        }

        public Dictionary<int, string> Notes
        {
            get { return mNotes; }
        }

        public XLineCollection Tracked
        {
            get { return mTracked; }
        }
    }

    public class XCustomer
    {
        public string Name { get; set; }
        public XOrder LastOrder { get; set; }
    }

    public class XLine
    {
        public int No { get; set; }
        public string Product { get; set; }
    }

    public class XLineCollection : DmoCollection<XLine>
    {
    }
}
