/*
 * Serializes objects of one type into XAML-style XElements. The constructor scans the type's
 * public instance properties once into a list of PropRec strategies, each pairing a getter with a
 * writer, and WriteContent runs them in order while skipping null values. If the type itself has a
 * TypeConverter that reads strings, the whole object becomes element text instead. Values go out
 * either as attributes (simple, Type and byte array) or as "Type.Prop" property elements (arrays,
 * lists, dictionaries and complex objects), recursing through DFXamlUtil.WriteObject and sharing
 * the WriterContext for prefixes and object IDs.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Collections;

using Rallevex.Utils;
using ObjectManipulators = Rallevex.Utils.ObjectManipulators;

using Rallevex.EnterpriseServices.DomainObjects2;

namespace Rallevex.EnterpriseServices.DFXaml2
{
    internal sealed class XamlWriter: IXamlObjectWriter
    {
        /// <summary>
        /// Base of the per-property strategies: Getter reads a value from the owning object, and
        /// Write is called only with non-null values (see WriteContent).
        /// </summary>
        abstract class PropRec
        {
			public readonly Func<Object, Object> Getter;
            
			protected PropRec(Func<Object, Object> getter)
            {
                Getter = getter;
            }
            public abstract void Write(WriterContext context, XElement node, Object val);
        }
        
        /// <summary>
        /// Writes a writable simple property as an attribute holding converter text, skipped when
        /// the value equals the property's default.
        /// </summary>
        sealed class SimpleProp: PropRec
        {
            readonly String PropName;
            readonly TypeConverter Converter;
            readonly object DefaultValue;

            public SimpleProp(Func<Object, Object> getter, PropertyInfo prop): base(getter)
            {
                PropName = prop.Name;
                Converter = Util.GetTypeConverter(prop.PropertyType);
                DefaultValue = ResolveDefaultValue(prop);
            }

            public override void Write(WriterContext context, XElement node, object val)
            {
                // Example: an Int32 property holding 0 with no attribute is left out; holding 5,
                // it is written as "5".
                if (ShouldSerize(val, DefaultValue)) {
                    var strVal = Converter.ConvertToInvariantString(val);
                    // A leading '{' gets the "{}" escape, so it reads back as text.
                    if (strVal.StartsWith("{"))
                        strVal = "{}" + strVal;
                    node.SetAttributeValue(PropName, strVal);
                }
            }

            /// <summary>
            /// A DefaultValueAttribute wins; otherwise non-nullable value types get a zero of
            /// exactly their own type, because a boxed Equals also compares types, e.g. a boxed
            /// Int32 0 does not equal 0L. Types with no case here get null, so every non-null value
            /// of theirs is written.
            /// </summary>
            static object ResolveDefaultValue(PropertyInfo prop)
            { 
                var attr = ReflectionUtil.GetAttribute<DefaultValueAttribute>(prop);
                if (attr != null)
                    return attr.Value;
                var type = prop.PropertyType;
                if (type.IsValueType && !ReflectionUtil.IsNullableType(type)) {
                    if (type == typeof(Int64))
                        return 0L;
                    if (type == typeof(Int32))
                        return 0;
                    if (type == typeof(Int16))
                        return (Int16)0;
                    if (type == typeof(Byte))
                        return (Byte)0;
                    if (type == typeof(Decimal))
                        return 0m;
                    if (type == typeof(bool))
                        return false;
                    Type newType;
                    if (Money.IsMoneyType(type, out newType))
                        return Money.Create(newType, 0m);
                    if (NamedValue.IsNamedValueType(type, out newType))
                        return NamedValue.Create(newType, (Int16)0);
                }
                return null;
            }

            /// <summary>
            /// value is non-null here, since WriteContent skips nulls.
            /// </summary>
            static bool ShouldSerize(object value, object defValue)
            {
                return !value.Equals(defValue);
            }
        }

        /// <summary>
        /// Writes a Type value as markup such as "{x:Type ns1:Foo}", which Util.AsExtension can
        /// read back.
        /// </summary>
        sealed class TypeProp : PropRec
        {
            readonly String PropName;

            public TypeProp(Func<Object, Object> getter, String propName): base(getter)
            {
                PropName = propName;
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                node.Add(new XAttribute(PropName, Util.GetTypeExtension(context, (Type)val)));
            }
        }

        /// <summary>
        /// Used when the whole type converts from a string: the identity getter hands over the
        /// object itself, which is written as element text, and Define makes sure the type's
        /// namespace has a prefix.
        /// </summary>
        sealed class ByTypeConverter: PropRec
        {
            readonly TypeConverter mConverter;
            readonly Type mType;

            public ByTypeConverter(TypeConverter converter, Type type): base(x => x)
            {
                mConverter = converter;
                mType = type;
            }

            public override void Write(WriterContext context, XElement node, object val)
            {
                context.Define(mType);
                node.Add(mConverter.ConvertToInvariantString(val));
            }
        }

        /// <summary>
        /// The identity getter passes the object itself; its ExtraValue, when not null, is written
        /// as a nested object inside an x:Extra child element.
        /// </summary>
        sealed class ExtraValue: PropRec
        {
            public ExtraValue(): base(x => x)
            {
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                var ex = (IDFXamlHasExtraValue)val;
                var exo = ex.ExtraValue;
                if (exo == null)
                    return;
                context.Define(DFXamlUtil.BuiltIn);
                var exNode = new XElement(DFXamlUtil.BuiltIn + "Extra");
                node.Add(exNode);
                exNode.Add(DFXamlUtil.WriteObject(exo, context));
            }
        }

        abstract class WithNameProp: PropRec
        {
            /// <summary>
            /// Property element name of the form "Type.Prop", built in ScanProperties.
            /// </summary>
            protected readonly XName XName;

            protected WithNameProp(Func<Object, Object> getter, XName xName):base(getter)
            {
                XName = xName;
            }

            /// <summary>
            /// Wraps the value's own object element in the property element.
            /// </summary>
            protected void WriteArray(XContainer node, Object val, WriterContext context)
            {
                var xn =new XElement(XName);
                node.Add(xn);
                var objNode = DFXamlUtil.WriteObject(val, context);
                xn.Add(objNode);
            }
        }

        sealed class ByteArrayProp: PropRec
        {
            readonly String PropName;

            public ByteArrayProp(Func<Object, Object> getter, String propName) : base(getter)
            {
                PropName = propName;
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                // The built-in namespace is defined so that the "x" prefix written literally into
                // the text gets declared by SetNamespace.
                context.Define(DFXamlUtil.BuiltIn);
                var b = (Byte[])val;
                // Example: the bytes 1, 2, 3 give "{x:ByteArray AQID}".
                node.SetAttributeValue(PropName, "{x:ByteArray " + Convert.ToBase64String(b) + "}");
            }
        }

        sealed class ArrayProp: WithNameProp
        {
            public ArrayProp(Func<Object, Object> getter, XName xName): base(getter, xName)
            {
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                WriteArray(node, val, context);
            }
        }

        class ComplexProp: WithNameProp
        {
            protected readonly bool IsDefault;
            protected readonly bool IsReadOnly;

            public ComplexProp(Func<Object, Object> getter, bool isDefault, bool isReadOnly, XName xName): base(getter, xName)
            {
                IsDefault = isDefault;
                IsReadOnly = isReadOnly;
            }

            /// <summary>
            /// Dispatch uses the runtime type, so a property declared as object or as a base type
            /// still gets list or dictionary handling; IDFXamlValueExport is checked first and wins
            /// over array, list and dictionary.
            /// </summary>
            public override void Write(WriterContext context, XElement node, Object val)
            {
                if (typeof(IDFXamlValueExport).IsAssignableFrom(val.GetType())) {
                    WriteComplex(node, val, context);
                }
                else if (val.GetType().IsArray) {
                    WriteArray(node, val, context);
                }
                else if (val is IList) {
                    WriteList(node, val, context);
                }
                else if (val is IDictionary) {
                    WriteHash(node, val, context);
                }
                else {
                    WriteComplex(node, val, context);
                }
            }

            protected void WriteComplex(XElement node, Object val, WriterContext context)
            {
                XElement parentNode;
                // The content property (IsDefault) writes straight into the owner's element,
                // without a "Type.Prop" wrapper.
                if (!IsDefault) {
                    parentNode = new XElement(XName);
                    node.Add(parentNode);
                }
                else {
                    parentNode = node;
                }
                // A read-only property is written without its own object element: only its content
                // goes under the parent, through the writer DFXamlUtil.GetObjectWriter returns for
                // the value.
                if (IsReadOnly) {
                    var w = DFXamlUtil.GetObjectWriter(val, context);
                    PCheck.IsNotNull(parentNode);
                    w.WriteContent(context, parentNode, val);
                }
                else {
                    var objNode = DFXamlUtil.WriteObject(val, context);
                    parentNode.Add(objNode);
                }
            }
            protected void WriteList(XElement node, Object val, WriterContext context)
            {
                var list = (IList)val;
                // An empty list produces nothing, not even an empty property element.
                if (list.Count == 0)
                    return;
                WriteComplex(node, val, context);
            }
            protected void WriteHash(XElement node, Object val, WriterContext context)
            {
                var dict = (IDictionary)val;
                if (dict.Count == 0)
                    return;
                WriteComplex(node, val, context);
            }
        }

        /// <summary>
        /// Declared as a list, so it skips ComplexProp's runtime dispatch; HashProp below does the
        /// same for dictionaries.
        /// </summary>
        sealed class ListProp : ComplexProp
        {
            public ListProp(Func<Object, Object> getter, bool isDefault, bool isReadOnly, XName xName)
                : base(getter, isDefault, isReadOnly, xName)
            {
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                WriteList(node, val, context);
            }
        }

        sealed class HashProp : ComplexProp
        {
            public HashProp(Func<Object, Object> getter, bool isDefault, bool isReadOnly, XName xName)
                : base(getter, isDefault, isReadOnly, xName)
            {
            }

            public override void Write(WriterContext context, XElement node, Object val)
            {
                WriteHash(node, val, context);
            }
        }

        /// <summary>
        /// XAML namespace of the written type, used for property element names.
        /// </summary>
        readonly String XamlNs;
        readonly Type mType;
        /// <summary>
        /// Built once per type in the constructor and reused for every object written.
        /// </summary>
        readonly IList<PropRec> PropRecs;

        public XamlWriter(Type type)
        {
            mType = type;
            XamlNs = DFXamlUtil.CreateXamlNamespace(mType);
            PropRecs = ScanProperties(mType);
        }

        /// <summary>
        /// Checks run in order and the first match wins, so byte[] is caught before other arrays,
        /// and IDFXamlValueExport before everything else. A string property has a converter from
        /// string, so it is not complex and becomes a SimpleProp when writable; read-only simple
        /// properties are skipped.
        /// </summary>
        IList<PropRec> ScanProperties(Type type)
        {
            var recs = new List<PropRec>();

            var typeConverter = Util.GetTypeConverter(type);
            // A type convertible from string is written whole as text, and its properties are not
            // scanned.
            if (typeConverter != null && typeConverter.CanConvertFrom(typeof(String))) {
                recs.Add(new ByTypeConverter(typeConverter, mType));
            }
            else {
                foreach (var prop in type.GetProperties(BindingFlags.Instance | BindingFlags.Public)) {
                    if (prop.EIsDefined<NonDFXamlPropertyAttribute>(true))
                        continue;

                    #region 类型不明的属性，靠'{prefix:Type TypeName}'明确

                    // Example: property Lines of type Order gives "Order.Lines" in the type's XAML
                    // namespace, the form Util.IsPropertyElement recognises.
                    var nodeName = XName.Get(type.Name + "." + prop.Name, XamlNs);

                    #endregion

                    if (typeof(IDFXamlValueExport).IsAssignableFrom(prop.PropertyType))
                        recs.Add(new ComplexProp(CreateGetter(prop), IsDefault(prop, type), IsReadOnly(prop), nodeName));
                    else
                    #region Array
                        if (prop.PropertyType == typeof(Byte[])) {
                            recs.Add(new ByteArrayProp(CreateGetter(prop), prop.Name));
                        }
                        else if (prop.PropertyType.IsArray) {
                            recs.Add(new ArrayProp(CreateGetter(prop), nodeName));
                        }
                    #endregion

                        #region List
                        else if (typeof(IList).IsAssignableFrom(prop.PropertyType)) {
                            recs.Add(new ListProp(CreateGetter(prop), IsDefault(prop, type), IsReadOnly(prop), nodeName));
                        }
                        #endregion

                        #region Hash
                        else if (typeof(IDictionary).IsAssignableFrom(prop.PropertyType)) {
                            recs.Add(new HashProp(CreateGetter(prop), IsDefault(prop, type), IsReadOnly(prop), nodeName));
                        }
                        #endregion

                        #region Complex object
                        else if (IsComplexObject(prop.PropertyType)) {
                            recs.Add(new ComplexProp(CreateGetter(prop), IsDefault(prop, type), IsReadOnly(prop), nodeName));
                        }
                        #endregion

                        #region Type
                        else if (prop.PropertyType == typeof(Type)) {
                            recs.Add(new TypeProp(CreateGetter(prop), prop.Name));
                        }
                        #endregion

                        #region Simple type
                        else if (!IsReadOnly(prop)) {
                            recs.Add(new SimpleProp(CreateGetter(prop), prop));
                        }
                        #endregion 
                }
                        #region ExtraValue
                // Added after the properties, so any x:Extra element follows the property
                // elements.
                if (typeof(IDFXamlHasExtraValue).IsAssignableFrom(type))
                    recs.Add(new ExtraValue());
                        #endregion
            }
            // The list lives as long as this writer, so spare capacity is released.
            recs.TrimExcess();

            return recs;
        }

        static Func<Object, Object> CreateGetter(PropertyInfo prop)
        {
            return ObjectManipulators.PropertyAccessorFactory.CreateGetter(prop);
        }
        
        static bool IsReadOnly(PropertyInfo prop)
        {
            return !prop.CanWrite;
        }

        /// <summary>
        /// Also registers obj in the context so that later references to it can be given an ID.
        /// </summary>
        public XElement CreateNode(WriterContext context, object obj)
        {
            return Util.CreateXamlNodeByType(context, obj, mType);
        }

        public void WriteContent(WriterContext context, XElement node, object obj)
        {
            // Properties are written in scanned order; null values write nothing.
            foreach (var rec in PropRecs) {
                var propVal = rec.Getter(obj);
                if (propVal != null) {
                    rec.Write(context, node, propVal);
                }
            }
        }

        #region 判断函数

        /// <summary>
        /// A type is complex when its converter cannot read it from a string; Type itself is
        /// excluded so that TypeProp handles it.
        /// </summary>
        static bool IsComplexObject(Type propType)
        {
            return
                propType != typeof(Type) &&
                !Util.GetTypeConverter(propType).CanConvertFrom(typeof(String));
        }

        /// <summary>
        /// True only when the owner type's ContentPropertyAttribute names this property.
        /// </summary>
        static bool IsDefault(MemberInfo prop, MemberInfo type)
        {
            var attr = ReflectionUtil.GetAttribute<ContentPropertyAttribute>(type);
            if (attr != null)
                return prop.Name == attr.Property;
            return false;
        }

        #endregion
    }
    /// <summary>
    /// Converts DateTime to and from XML Schema text with no time-zone adjustment (Unspecified
    /// mode).
    /// </summary>
    internal sealed class XmlDateTimeConverter:TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
                return true;
            return base.CanConvertFrom(context, sourceType);
        }
        
        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            var s = value as string;
            if(s == null)
                return base.ConvertFrom(context, culture, value);
            try {
                return System.Xml.XmlConvert.ToDateTime(s, System.Xml.XmlDateTimeSerializationMode.Unspecified);
            }
            catch (System.FormatException) {
                // Text not in XML Schema form falls back to DateTime.Parse, which uses the current
                // culture.
                try {
                    return DateTime.Parse(s);
                }
                catch (FormatException ex) {
                    // Empty text gets its own message; other failures are rethrown with the text
                    // placed before the parser's message.
                    if (s.Length == 0)
                        throw new RallevexLibException("Internal error 4f1a58eb-c1e0-40ac-8acf-ce5458f132ed. Check all DateTime reference property is Nullable");
                    throw new FormatException("'" + s + "'" + ex.Message);
                }
            }
        }
        
        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return System.Xml.XmlConvert.ToString((System.DateTime)value, System.Xml.XmlDateTimeSerializationMode.Unspecified);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
