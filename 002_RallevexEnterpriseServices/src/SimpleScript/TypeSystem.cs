/*
 * A process-wide registry of script types. The static constructor builds ten stock TypeDefs, each
 * binding script-visible methods, properties, constructors and indexers to static methods on
 * helper classes through reflection. Two dictionaries hold types added at run time, one keyed by
 * full name and one by .NET type, and Reset refills them. Name lookup checks the stock names
 * first. Object lookup handles null, IList and IDictionary specially, then uses the object's exact
 * .NET type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.Calc;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript {
    internal static class TypeSystem {
        public static TypeDef List;
        public static TypeDef Nil;
        public static TypeDef Number;
        public static TypeDef Bool;
        public static TypeDef String;
        public static TypeDef DateTime;
        public static TypeDef Matrix;
        public static TypeDef Error;
        public static TypeDef Sheet;
        public static TypeDef Dictionary;

        /// <summary>
        /// Reset must run after the stock types exist, because it maps .NET types to these fields
        /// and would otherwise store nulls.
        /// </summary>
        static TypeSystem() {
            List = CreateListType();
            Nil = new TypeDef("Nil");
            Number = CreateNumberType();
            Bool = CreateBoolType();
            String = new TypeDef("String");
            DateTime = CreateDateTimeType();
            Matrix = CreateMatrixType();
            Error = new TypeDef("Error");
            Sheet = CreateSheetType();
            Dictionary = CreateDictionaryType();
            Reset();
        }

        /// <summary>
        /// Case-sensitive: "Number" resolves and "number" does not.
        /// </summary>
        public static bool ResolveStock(string name, out TypeDef result) {
            switch (name) {
                case "List":
                    result = List;
                    break;
                case "Nil":
                    result = Nil;
                    break;
                case "Number":
                    result = Number;
                    break;
                case "Bool":
                    result = Bool;
                    break;
                case "String":
                    result = String;
                    break;
                case "DateTime":
                    result = DateTime;
                    break;
                case "Matrix":
                    result = Matrix;
                    break;
                case "Error":
                    result = Error;
                    break;
                case "Sheet":
                    result = Sheet;
                    break;
                case "Dictionary":
                    result = Dictionary;
                    break;
                default:
                    result = null;
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Both maps are accessed while holding a lock on the sTypeHash instance.
        /// </summary>
        private static IDictionary<string, TypeDef> sTypeHash;
        private static IDictionary<System.Type, TypeDef> sReserveHash;

        /// <summary>
        /// A later Add with the same name or .NET type overwrites the earlier entry.
        /// </summary>
        public static void Add(string fullname, TypeDef type, System.Type dotnetType) {
            lock (sTypeHash) {
                sTypeHash[fullname] = type;
                sReserveHash[dotnetType] = type;
            }
        }

        /// <summary>
        /// Stock names are checked first, so a type registered through Add under a stock name such
        /// as "List" is never returned by name.
        /// </summary>
        public static bool ResolveType(string fullname, out TypeDef result) {
            if (ResolveStock(fullname, out result)) {
                return true;
            }

            lock (sTypeHash) {
                return sTypeHash.TryGetValue(fullname, out result);
            }
        }

        /// <summary>
        /// Throws when the object's .NET type has no mapping.
        /// </summary>
        public static TypeDef ResolveType(object obj) {
            if (ResolveType(obj, out TypeDef result)) {
                return result;
            }

            throw new RallevexLibException("Internal error: 045746E9-E4A7-4ed6-AC90-A4C993580C2B");
        }

        /// <summary>
        /// IList is checked before IDictionary. Other objects match only by exact GetType(), so
        /// subclasses of registered types are not found; for example, a decimal maps to Number but
        /// an int returns false.
        /// </summary>
        public static bool ResolveType(object obj, out TypeDef result) {
            if (obj == null) {
                result = Nil;
                return true;
            }

            if (obj is IList) {
                result = List;
                return true;
            }

            if (obj is IDictionary) {
                result = Dictionary;
                return true;
            }

            lock (sTypeHash) {
                return sReserveHash.TryGetValue(obj.GetType(), out result);
            }
        }

        /// <summary>
        /// Discards every type added through Add and restores the six built-in .NET mappings. List
        /// and Dictionary need no entry because the interface checks above handle them.
        /// </summary>
        public static void Reset() {
            sTypeHash = new Dictionary<string, TypeDef>();
            sReserveHash = new Dictionary<System.Type, TypeDef>();

            // 类型映射表（实际代码绑定）
            sReserveHash.Add(typeof(decimal), Number);
            sReserveHash.Add(typeof(bool), Bool);
            sReserveHash.Add(typeof(string), String);
            sReserveHash.Add(typeof(System.DateTime), DateTime);
            sReserveHash.Add(typeof(Sheet), Sheet);
            sReserveHash.Add(typeof(ErrorRec), Error);
        }

        /// <summary>
        /// Fails the PCheck when the helper class has no public method by that name.
        /// </summary>
        private static System.Reflection.MethodInfo GetMethod(System.Type t, string method) {
            System.Reflection.MethodInfo result = t.GetMethod(method);
            PCheck.IsNotNull(result, "类型'" + t.FullName + "'上没有定义'" + method + "'方法");
            return result;
        }

        private static TypeDef CreateNumberType() {
            var result = new TypeDef("Number");

            System.Type type = typeof(NumberMethods);
            // Looked up with Type.GetMethod directly, without the not-null check that the
            // GetMethod helper applies; the Bool and Dictionary constructor and indexer lookups do
            // the same.
            result.AddClassMethod("rand", type.GetMethod("Rand"));

            return result;
        }

        private static TypeDef CreateBoolType() {
            var result = new TypeDef("Bool");

            System.Type type = typeof(BoolMethods);
            // Class properties are read from the type itself, matching the ClassPropertyRead that
            // StatParser builds with no target object; AddProperty binds per-instance properties.
            result.AddClassProperty("True", type.GetMethod("True"));
            result.AddClassProperty("False", type.GetMethod("False"));

            return result;
        }

        private static TypeDef CreateDateTimeType() {
            var result = new TypeDef("DateTime");

            System.Type type = typeof(DateTimeMethods);
            result.AddClassProperty("today", GetMethod(type, "Today"));
            result.AddClassProperty("now", GetMethod(type, "Now"));

            result.AddProperty("year", GetMethod(type, "Year"));
            result.AddProperty("day", GetMethod(type, "Day"));
            result.AddProperty("month", GetMethod(type, "Month"));

            result.AddProperty("hour", GetMethod(type, "Hour"));
            result.AddProperty("minute", GetMethod(type, "Minute"));
            result.AddProperty("second", GetMethod(type, "Second"));

            result.AddConstructor(GetMethod(type, "Ctor3"));
            result.AddConstructor(GetMethod(type, "Ctor5"));
            result.AddConstructor(GetMethod(type, "Ctor6"));

            return result;
        }

        private static TypeDef CreateMatrixType() {
            var result = new TypeDef("Matrix");

            System.Type type = typeof(MatrixMethods);
            result.AddClassMethod("select", GetMethod(type, "Select"));
            result.AddClassMethod("rotate", GetMethod(type, "Rotate"));
            result.AddClassMethod("appendColumn", GetMethod(type, "AppendColumn"));
            result.AddClassMethod("insertColumn", GetMethod(type, "InsertColumn"));
            result.AddClassMethod("sum", GetMethod(type, "Sum"));
            result.AddClassMethod("appendSum", GetMethod(type, "AppendSum"));
            result.AddClassMethod("findRow", GetMethod(type, "FindRow"));
            result.AddClassMethod("removeColumn", GetMethod(type, "RemoveColumn"));

            return result;
        }

        private static TypeDef CreateListType() {
            var result = new TypeDef("List");

            System.Type type = typeof(ListMethods);
            result.AddMethod("append", GetMethod(type, "Append"));

            // A list's length has both a getter and a setter, so it can be assigned; the
            // Dictionary length below registers only a getter.
            result.AddProperty("length", GetMethod(type, "GetLength"), GetMethod(type, "SetLength"));

            result.AddMethod("extend", GetMethod(type, "Extend"));
            result.AddMethod("removeAt", GetMethod(type, "RemoveAt"));
            result.AddMethod("insert", GetMethod(type, "Insert"));

            result.AddConstructor(GetMethod(type, "Ctor1"));

            // Getter and setter back indexed reads and the IndexProperty assignment targets that
            // StatParser builds.
            result.RegisterIndexProperty(
                MethodDef.InternalMethod(GetMethod(type, "Index_Getter")),
                MethodDef.InternalMethod(GetMethod(type, "Index_Setter")));

            return result;
        }

        private static TypeDef CreateSheetType() {
            var result = new TypeDef("Sheet");

            System.Type type = typeof(SheetMethods);
            result.AddMethod("get", GetMethod(type, "Get"));
            result.AddMethod("set", GetMethod(type, "Set"));
            result.AddMethod("fill", GetMethod(type, "Fill"));
            result.AddMethod("setBorderLine", GetMethod(type, "SetBorderLine"));
            result.AddMethod("setAlign", GetMethod(type, "SetAlign"));
            result.AddMethod("setFont", GetMethod(type, "SetFont"));
            result.AddMethod("setRowHeight", GetMethod(type, "SetRowHeight"));
            result.AddMethod("setColWidth", GetMethod(type, "SetColWidth"));
            result.AddMethod("setDisplayFormat", GetMethod(type, "SetDisplayFormat"));

            return result;
        }

        private static TypeDef CreateDictionaryType() {
            var result = new TypeDef("Dictionary");

            var type = typeof(DictionaryMethods);
            result.AddConstructor(type.GetMethod("Ctor0"));
            result.RegisterIndexProperty(
                MethodDef.InternalMethod(type.GetMethod("Index_Getter")),
                MethodDef.InternalMethod(type.GetMethod("Index_Setter")));

            result.AddProperty("length", GetMethod(type, "GetLength"));

            result.AddMethod("clear", GetMethod(type, "Clear"));
            result.AddMethod("hasKey", GetMethod(type, "HasKey"));
            result.AddMethod("remove", GetMethod(type, "Remove"));
            result.AddProperty("keys", GetMethod(type, "GetKeys"));
            result.AddProperty("values", GetMethod(type, "GetValues"));

            return result;
        }
    }
}
