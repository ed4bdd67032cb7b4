/*
 * Checks extension properties: fields that an IExtPropertyService describes show up on a DMO type
 * as property descriptors and as table columns, and they are stored and loaded with it.
 * ExtPropertyStoreUtil.Init installs the service, and TypeDesc.Get and DomainObjectParser then
 * build on the records it resolves for MxProduct. The values live in the class's
 * ExtPropertyCollection, exposed through the property marked ExtProperty. The service is a single
 * static instance, so Asked keeps growing across the tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DataDictionary;
using Rallevex.EnterpriseServices.DataForm;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.ExtPropertyStore;
using Rallevex.Utils.Data;
using Rallevex.Utils.TypeDescs;
using Xunit;

namespace Rallevex.Tests.Maintenance
{
    [MapToTable("MxProduct")]
    public class MxProduct
    {
        /// <summary>
        /// Holds the extension values. The descriptor SetValue calls below put values here, and
        /// back.Ext reads them out.
        /// </summary>
        private readonly ExtPropertyCollection mExt = new ExtPropertyCollection();

        public int ID { get; set; }
        public string Name { get; set; }

        [ExtProperty]
        public ExtPropertyCollection Ext
        {
            get { return mExt; }
        }
    }

    /// <summary>An extension property service holding the fields of MxProduct.</summary>
    internal sealed class ProductExtensions : IExtPropertyService
    {
        /// <summary>
        /// The namespace-qualified name of each type asked for, in order, repeats included.
        /// </summary>
        public readonly List<string> Asked = new List<string>();

        /// <summary>
        /// Returns an empty store for any type but MxProduct. For MxProduct, Color is a required
        /// droplist of length 20 with a prompt and one extra entry. Weight is a decimal of length
        /// 10 with 2 decimals and no prompt.
        /// </summary>
        public ExtPropertyTypeStore Resolve(string asm, string ns, string typeName)
        {
            Asked.Add(ns + "." + typeName);
            ExtPropertyTypeStore store = new ExtPropertyTypeStore();
            if (typeName != "MxProduct")
                return store;
            ExtPropertyRec color = new ExtPropertyRec { Name = "Color", Prompt = "颜色", Type = ExtPropertyType.DropList, Length = 20, AllowNull = false };
            color.Exts["DropListType"] = "Colors";
            store.Properties.Add(color);
            store.Properties.Add(new ExtPropertyRec { Name = "Weight", Type = ExtPropertyType.Decimal, Length = 10, Decimals = 2 });
            return store;
        }

        public IList<string> GetDropListTypes()
        {
            return new[] { "Colors" };
        }

        public DropListType ResolveDropList(string name)
        {
            return new DropListType();
        }
    }

    [Collection("Database")]
    public class ExtPropertyStoreTests
    {
        private static readonly ProductExtensions Service = new ProductExtensions();

        /// <summary>
        /// Installs the shared service before getting MxProduct's descriptor, so each test sees the
        /// extension properties whichever test runs first.
        /// </summary>
        private static ITypeDesc Product()
        {
            ExtPropertyStoreUtil.Init(Service);
            return TypeDesc.Get(typeof(MxProduct));
        }

        [Fact]
        public void ExtensionPropertiesAreStoredAndReadBack()
        {
            ITypeDesc product = Product();
            Database.InitDmo();
            using (SqlUtil sqlUtil = new SqlUtil(Database.ConnectionString("Tests")))
            {
                // Updating the table before the insert gives it the Color and Weight columns.
                Dmo.UpdateTables(sqlUtil, new[] { typeof(MxProduct) });
            }
            MxProduct tea = new MxProduct { ID = 1, Name = "Tea" };
            // The values are set through the descriptors because MxProduct has no Color or Weight
            // members.
            product.Properties["Color"].SetValue(tea, "green");
            product.Properties["Weight"].SetValue(tea, 2.5m);

            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(tea);
                session.Commit();
            }

            using (IDmoSessionWithTransaction session = Dmo.NewSession(SessionBehaviors.NoTransaction))
            {
                MxProduct back = (MxProduct)session.Load(new DmoIdentity(typeof(MxProduct), 1));
                Assert.Equal("green", back.Ext["Color"]);
                Assert.Equal(2.5m, back.Ext["Weight"]);
                Assert.Equal("Tea", back.Name);
            }
            // Describing or loading MxProduct asked the service for it by namespace and type name.
            Assert.Contains("Rallevex.Tests.Maintenance.MxProduct", Service.Asked);
        }

        [Fact]
        public void RecordsBecomePropertiesWithTheirAttributes()
        {
            ITypeDesc product = Product();

            // The collection property itself is not exposed; its records appear in its place.
            Assert.False(product.Properties.ContainsKey("Ext"));
            IPropertyDesc color = product.Properties["Color"];
            IPropertyDesc weight = product.Properties["Weight"];
            Assert.True(color.IsDefined<IsExtPropertyAttribute>());
            Assert.Equal("颜色", color.GetAttribute<LogicNameAttribute>().LogicName);
            Assert.Null(weight.GetAttribute<LogicNameAttribute>());
            // Color is a string. Weight, which leaves AllowNull unset, becomes decimal?.
            Assert.Equal(typeof(string), ((IDotNetTypeDesc)color.Type).Type);
            Assert.Equal(typeof(decimal?), ((IDotNetTypeDesc)weight.Type).Type);
            // AllowNull = false gives Color the DFNotEmpty attribute, and its Exts entry becomes a
            // single DFExtProperty attribute keyed DropListType.
            Assert.NotNull(color.GetAttribute<DFNotEmptyAttribute>());
            Assert.Null(weight.GetAttribute<DFNotEmptyAttribute>());
            Assert.Equal("DropListType", color.GetAttributes<DFExtPropertyAttribute>().Single().Key);
        }

        [Fact]
        public void RecordsBecomeColumnsOfTheTable()
        {
            Product();

            TableDef table = DomainObjectParser.Parse(typeof(MxProduct));

            // The extension columns follow the class's own ID and Name. Length becomes the string
            // length for the droplist, and for the decimal it becomes the precision, with Decimals
            // as the scale.
            Assert.Equal(new[] { "ID", "Name", "Color", "Weight" }, table.Columns.Select(c => c.PhyName));
            Assert.Equal(20, table.Columns["Color"].Meta.Length);
            Assert.False(table.Columns["Color"].AllowNull);
            Assert.Equal(10, table.Columns["Weight"].Meta.Precision);
            Assert.Equal(2, table.Columns["Weight"].Meta.Scale);
        }

        [Fact]
        public void StoreWithTwoPropertiesOfOneNameIsRejected()
        {
            ExtPropertyTypeStore store = new ExtPropertyTypeStore();
            store.Properties.Add(new ExtPropertyRec { Name = "Color" });
            store.Properties.Add(new ExtPropertyRec { Name = "Color" });

            // Valid rejects a store that holds two records with the same name.
            Assert.Throws<Rallevex.Utils.RallevexLibException>(() => store.Valid());
        }
    }
}
