/*
 * Round-trips XOrder graphs through DFXamlUtil.WriteXaml and Load, checking both the XAML text and
 * the loaded objects. The cases are shared and circular references, attribute values and left-out
 * defaults, byte arrays, ArrayLists with nulls, and dictionaries. They also cover DmoCollection
 * tracking state and errors in hand-written XAML. Every test except the last goes through
 * RoundTrip.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using Rallevex.EnterpriseServices;
using Rallevex.EnterpriseServices.DFXaml2;
using Rallevex.EnterpriseServices.DomainObjects2;
using Xunit;

namespace Rallevex.Tests.Xaml
{
    public class DFXamlTests
    {
        /// <summary>
        /// Writes obj to a memory stream, keeps the text for assertions and loads a new object from
        /// a second stream over the same bytes. Disposing the writer flushes it; ToArray still
        /// works on the closed MemoryStream. StreamWriter's default UTF-8 has no byte order mark,
        /// so the decoded text starts with "&lt;?xml".
        /// </summary>
        private static T RoundTrip<T>(T obj, out string xaml)
        {
            MemoryStream ms = new MemoryStream();
            using (StreamWriter w = new StreamWriter(ms))
            {
                DFXamlUtil.WriteXaml(w, obj);
            }
            xaml = Encoding.UTF8.GetString(ms.ToArray());
            return (T)DFXamlUtil.Load(new MemoryStream(ms.ToArray()));
        }

        private static T RoundTrip<T>(T obj)
        {
            string xaml;
            return RoundTrip(obj, out xaml);
        }

        [Fact]
        public void AnObjectGraphIsWrittenAsXamlAndLoadedBackEqual()
        {
            XCustomer customer = new XCustomer { Name = "Ann" };
            XOrder order = new XOrder { Id = 7, Name = "Pens", Customer = customer, Payer = customer, Codes = new[] { 3, 4 } };
            // The customer points back at the order and is shared by Customer and Payer. The
            // loaded graph must keep a single customer object and the cycle.
            customer.LastOrder = order;
            order.Lines.Add(new XLine { No = 1, Product = "Pen" });
            order.Notes.Add(1, "fragile");

            string xaml;
            XOrder back = RoundTrip(order, out xaml);

            Assert.StartsWith("<?xml", xaml);
            // The default namespace names the CLR namespace and assembly of the written types.
            Assert.Contains("xmlns=\"clr-namespace:Rallevex.Tests.Xaml;assembly=Rallevex.Tests\"", xaml);
            Assert.Equal(7, back.Id);
            Assert.Equal("Pens", back.Name);
            Assert.Equal(new[] { 3, 4 }, back.Codes);
            Assert.Equal("Pen", back.Lines.Single().Product);
            Assert.Equal("fragile", back.Notes[1]);
            Assert.Equal("Ann", back.Customer.Name);
            Assert.Same(back.Customer, back.Payer);
            Assert.Same(back, back.Customer.LastOrder);
        }

        [Fact]
        public void SimpleValuesAreAttributesAndDefaultsAreLeftOut()
        {
            // Name holds markup characters and a newline that must survive attribute escaping.
            // Priority is a nullable set to 0, not its null default, and Secret is marked
            // NonDFXamlProperty.
            XOrder order = new XOrder { Name = "a<\"&\nb", Date = new DateTime(2026, 12, 13, 8, 30, 5), Amount = 12.50m, State = XState.Sent, Priority = 0, Secret = "s", Kind = typeof(XLine) };
            string xaml;
            XOrder back = RoundTrip(order, out xaml);

            // Id keeps its default 0, so no attribute is written for it, and the excluded Secret
            // appears nowhere in the text.
            Assert.DoesNotContain("Id=", xaml);
            Assert.DoesNotContain("Secret", xaml);
            Assert.Contains("Date=\"2026-12-13T08:30:05\"", xaml);
            Assert.Equal(0, back.Id);
            Assert.Equal("a<\"&\nb", back.Name);
            Assert.Equal(order.Date, back.Date);
            Assert.Equal(12.50m, back.Amount);
            Assert.Equal(XState.Sent, back.State);
            // The nullable Priority comes back as 0, not null, so a set zero is written even
            // though the plain int Id's zero is not.
            Assert.Equal(0, back.Priority);
            Assert.Null(back.Secret);
            Assert.Equal(typeof(XLine), back.Kind);
        }

        [Fact]
        public void ByteArraysArrayListsAndNullItems()
        {
            XOrder order = new XOrder
            {
                Data = new byte[] { 1, 2, 255 },
                Extras = new[] { new XLine { No = 2 }, null },
                Items = new ArrayList { "x", 5, null, new byte[] { 9 }, new byte[0], XState.Sent },
            };
            string xaml;
            XOrder back = RoundTrip(order, out xaml);

            // The byte array is written inline in the attribute as an x:ByteArray markup
            // extension.
            Assert.Contains("Data=\"{x:ByteArray AQL/}\"", xaml);
            Assert.Equal(new byte[] { 1, 2, 255 }, back.Data);
            Assert.Equal(2, back.Extras[0].No);
            Assert.Null(back.Extras[1]);
            // The list keeps item order and types, the null entry and even an empty byte array.
            Assert.Equal(new object[] { "x", 5, null, new byte[] { 9 }, new byte[0], XState.Sent }, back.Items.Cast<object>().ToArray());
        }

        [Fact]
        public void DictionariesKeepTheirKeysAndValueTypes()
        {
            DateTime now = new DateTime(2026, 1, 2, 3, 4, 5);
            // The space mixes a string, a null, a DateTime and a byte array, and Notes gets a
            // negative key; each value must come back with its own type.
            XOrder order = new XOrder { Space = new DomainSpace { { "url", "/b/X" }, { "none", null }, { "when", now }, { "bytes", new byte[] { 7 } } } };
            order.Notes.Add(10, "ten");
            order.Notes.Add(-1, "minus");

            XOrder back = RoundTrip(order);

            Assert.Equal("/b/X", back.Space["url"]);
            Assert.Null(back.Space["none"]);
            Assert.Equal(now, back.Space["when"]);
            Assert.Equal(new byte[] { 7 }, back.Space.As<byte[]>("bytes"));
            // The keys are expected back in the order they were added, 10 then -1.
            Assert.Equal(new[] { 10, -1 }, back.Notes.Keys.ToArray());
            Assert.Equal("minus", back.Notes[-1]);
        }

        [Fact]
        public void EmptyListsAndNullPropertiesKeepWhatTheConstructorSets()
        {
            string xaml;
            XOrder back = RoundTrip(new XOrder(), out xaml);

            // An empty Lines list writes no property element, and the loaded order keeps the empty
            // list its field initializer made.
            Assert.DoesNotContain("XOrder.Lines", xaml);
            Assert.Empty(back.Lines);
            Assert.Null(back.Customer);
            Assert.Null(back.Items);
        }

        [Fact]
        public void DmoCollectionTrackingStateTravelsAsTheExtraValue()
        {
            XOrder order = new XOrder();
            XLine loaded = new XLine { No = 1 };
            XLine changed = new XLine { No = 2 };
            XLine removed = new XLine { No = 3 };
            IDmoContainer container = order.Tracked;
            container.AddLoaded(loaded);
            container.AddLoaded(changed);
            container.AddLoaded(removed);
            order.Tracked.Add(new XLine { No = 4 });
            changed.Product = "new";
            order.Tracked.Remove(removed);

            string xaml;
            XOrder back = RoundTrip(order, out xaml);

            // The tracking state travels in an x:Extra element beside the items.
            Assert.Contains("<x:Extra>", xaml);
            IDmoContainer tracked = back.Tracked;
            Assert.Equal(new[] { 1, 2, 4 }, back.Tracked.Select(x => x.No).ToArray());
            Assert.Equal(new[] { 4 }, tracked.GetNewObjects().Cast<XLine>().Select(x => x.No).ToArray());
            Assert.Equal(new[] { 2 }, tracked.GetModifedObjects().Cast<XLine>().Select(x => x.No).ToArray());
            Assert.Equal(new[] { 3 }, tracked.GetDeletedObjects().Cast<XLine>().Select(x => x.No).ToArray());
            Assert.Same(back.Tracked[0], tracked.GetModifedObjects().Cast<XLine>().Concat(back.Tracked).First(x => x.No == 1));
        }

        [Fact]
        public void HandWrittenXamlEscapesBracesAndNamesWhatIsUnknown()
        {
            // A leading "{}" escapes the brace, so the value is read as the literal "{x}" rather
            // than a markup extension.
            string escaped = "<XOrder xmlns='clr-namespace:Rallevex.Tests.Xaml;assembly=Rallevex.Tests' Name='{}{x}' />";
            Assert.Equal("{x}", ((XOrder)DFXamlUtil.Load(new MemoryStream(Encoding.UTF8.GetBytes(escaped)))).Name);

            string bad = "<Nope xmlns='clr-namespace:Rallevex.Tests.Xaml;assembly=Rallevex.Tests' />";
            Exception e = Assert.ThrowsAny<Exception>(() => DFXamlUtil.Load(new MemoryStream(Encoding.UTF8.GetBytes(bad))));
            // An unknown element must fail with the full CLR name of the type that was looked for.
            Assert.Contains("Rallevex.Tests.Xaml.Nope", e.Message);

            string dangling = "<XOrder xmlns='clr-namespace:Rallevex.Tests.Xaml;assembly=Rallevex.Tests' xmlns:x='urn:Rallevex:DFXaml'>"
                + "<XOrder.Customer><x:ObjectRef ID='x_9' /></XOrder.Customer></XOrder>";
            // A reference to an ID no object declared must fail with that ID in the message.
            e = Assert.ThrowsAny<Exception>(() => DFXamlUtil.Load(new MemoryStream(Encoding.UTF8.GetBytes(dangling))));
            Assert.Contains("x_9", e.Message);
        }
    }
}
