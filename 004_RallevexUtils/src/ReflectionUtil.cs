/*
 * Static helpers over System.Reflection for several jobs: finding types in an assembly by base
 * type or attribute, reading and testing attributes, building version-free type names, handling
 * Nullable<> wrappers, and looking up interface methods and constructors. The three generic
 * GetAttribute<T> overloads pass their result through Freezable.TryFreeze, and
 * EGetAttribute<T>(MemberInfo) delegates to one of them. No state is shared. MyAssembiles takes a
 * fresh AppDomain snapshot on each read, and VisitMyAssembiles feeds it to a TypeWalker.
 */
using System;
using System.Reflection;
using Rallevex.Utils.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Reflection.Emit;

namespace Rallevex.Utils
{
    /// <summary>
    /// Reflection辅助工具.
    /// </summary>
    public static class ReflectionUtil {
        /// <summary>
        /// Keeps each type that baseType is assignable from, except baseType itself, so an
        /// interface baseType yields its implementers. Interfaces are abstract, so when
        /// includingAbstractClass is false they are dropped along with abstract classes. The result
        /// order follows assembly.GetTypes().
        /// </summary>
        public static Type[] GetTypesByBaseType(Assembly assembly, Type baseType, bool includingAbstractClass) {
            PCheck.IsNotNullA(assembly, "assembly");
            PCheck.IsNotNullA(baseType, "baseType");
            Type[] types = assembly.GetTypes();
            ArrayList al = new ArrayList();
            for(int i = 0; i < types.Length; i++) {
                Type curType = types[i];
                if((includingAbstractClass || !curType.IsAbstract)
                        && baseType.IsAssignableFrom(curType)
                        && !ReferenceEquals(curType, baseType))
                    al.Add(curType);
            }
            Type[] result = new Type[al.Count];
            al.CopyTo(result);
            return result;
        }

        /// <summary>
        /// 获取指定Assembly中所有被指定Attribute标记的类型.
        /// </summary>
        /// <returns> 结果按照类型名称排序 </returns>
        public static Type[] GetMarkedTypes(Assembly assembly, Type attribute, bool includingAbstractClass = false, bool inherit = true, bool includePrivate = false) {
            PCheck.IsNotNullA(assembly, "assembly");
            // Only public exported types are searched unless includePrivate is set. A static class
            // is both abstract and sealed in metadata, so the IsSealed term lets static classes
            // through even when abstract types are excluded.
            var result = (includePrivate ? assembly.GetTypes() : assembly.GetExportedTypes())
                .Where(type => (includingAbstractClass || !type.IsAbstract || type.IsSealed) && type.IsDefined(attribute, inherit))
                ;
            // Sorting by FullName gives a stable order no matter how the types appear in metadata.
            result = result.OrderBy(x => x.FullName);
            return result.ToArray();
        }

        /// <summary>
        /// There is no abstract filter because every interface is abstract. Only exported
        /// interfaces are searched.
        /// </summary>
        public static Type[] GetMarkedInterfaces(Assembly assembly, Type attribute, bool inherit = true) {
            PCheck.IsNotNullA(assembly, "assembly");
            var result = assembly.GetExportedTypes()
                .Where(type => type.IsInterface && type.IsDefined(attribute, inherit))
                ;
            result = result.OrderBy(x => x.FullName);
            return result.ToArray();
        }

        /// <summary>
        /// 获取指定类型上标记的Attribute(如果attribute在type中有多个定义，则返回第一个)。
        /// </summary>
        public static object GetAttribute(MemberInfo memberInfo, Type attribute, bool inherit = true) {
            return Attribute.GetCustomAttribute(memberInfo, attribute, inherit);
        }

        /// <summary>
        /// 获取指定类型上标记的所有属性.
        /// </summary>
        public static object[] GetAttributes(PropertyInfo propInfo, Type attribute, bool inherit = true) {
            return Attribute.GetCustomAttributes(propInfo, attribute, inherit);
        }

        /// <summary>
        /// 判断对象是否定义了指定的属性.
        /// </summary>
        public static bool IsDefined(PropertyInfo propInfo, Type attribute, bool inherit = true) {
            return Attribute.IsDefined(propInfo, attribute, inherit);
        }

        /// <summary>
        /// 判断类型是否定义了指定的Attribute.
        /// </summary>
        public static bool IsDefined<T>(MemberInfo member, bool inherit = true) where T : Attribute {
            return Attribute.IsDefined(member, typeof(T), inherit);
        }

        public static T GetAttribute<T>(this MemberInfo member) where T : Attribute {
            return Freezable.TryFreeze((T)Attribute.GetCustomAttribute(member, typeof(T)));
        }

        public static T GetAttribute<T>(Assembly assembly) where T : Attribute {
            return Freezable.TryFreeze((T)Attribute.GetCustomAttribute(assembly, typeof(T)));
        }

        public static T GetAttribute<T>(this ParameterInfo parameter) where T : Attribute {
            return Freezable.TryFreeze((T)Attribute.GetCustomAttribute(parameter, typeof(T)));
        }

        public static void IfType<T>(object val, Action<T> action) where T : class {
            T obj = val as T;
            if(obj != null)
                action(obj);
        }

        /// <summary>
        /// 获取与版本无关的类型名, 通常用于BinSerializer!
        /// </summary>
        public static string GetVersionSafeAssemblyQualifiedTypeName(Type type) {
            string fullName = type.FullName + ", " + type.Assembly.GetName().Name;
            // A non-generic FullName holds no assembly details, so only the simple assembly name
            // is appended. A generic FullName embeds each type argument's assembly-qualified name,
            // which the three patterns strip.
            if(type.IsGenericType) {
                fullName = Regex.Replace(fullName, ", Version\\=\\d+\\.\\d+\\.\\d+\\.\\d+,", string.Empty);
                fullName = Regex.Replace(fullName, " Culture=[\\w-]+,", string.Empty);
                fullName = Regex.Replace(fullName, " PublicKeyToken=[\\d\\w]+", string.Empty);
            }
            return fullName;
        }

        public static bool IsNullableType(this Type type) {
            PCheck.IsNotNullA(type, "type");
            // Example: int? gives true, as does the open typeof(Nullable<>), while int and string
            // give false.
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>);
        }

        public static Type UnWrapNullable(this Type type) {
            Type underType = Nullable.GetUnderlyingType(type);
            return underType ?? type;
        }

        public static Type MakeNullableType(this Type type) {
            // Reference types and types that are already Nullable<> come back unchanged, so int
            // becomes int?, while int? and string stay as they are.
            if(!type.IsValueType || IsNullableType(type))
                return type;
            return typeof(Nullable<>).MakeGenericType(type);
        }

        public static MethodInfo GetInterfaceMethod(Type interfaceType, string method) {
            Type[] intfces;
            PCheck.IsNotNullA(interfaceType, "interfaceType");
            PCheck.IsNotNullA(method, "method");
            // On an interface, GetMethod does not see members declared on the interfaces it
            // extends. On a miss, each interface returned by GetInterfaces is searched
            // recursively, and the first non-null hit wins.
            MethodInfo result = interfaceType.GetMethod(method);
            if(result == null) {
                intfces = interfaceType.GetInterfaces();
                result = intfces.Select(x => GetInterfaceMethod(x, method)).FirstOrDefault(x => x != null);
            }
            return result;
        }

        public static bool TryCastType<T>(this object o, out T result) where T : class {
            result = o as T;
            return result != null;
        }

        public static string SafeTypeName(object o) {
            if(o == null)
                return "[nil]";
            return o.GetType().FullName;
        }

        public static bool EIsDefined<T>(this Assembly asm) where T : Attribute {
            return Attribute.IsDefined(asm, typeof(T));
        }

        public static bool EIsDefined<T>(this MemberInfo member, bool inherit = true) where T : Attribute {
            return IsDefined<T>(member, inherit);
        }

        public static T EGetAttribute<T>(this Assembly asm) where T : Attribute {
            // Unlike GetAttribute<T>, this overload returns the attribute without passing it
            // through Freezable.TryFreeze.
            return (T)Attribute.GetCustomAttribute(asm, typeof(T));
        }

        public static T EGetAttribute<T>(this MemberInfo member) where T : Attribute {
            return GetAttribute<T>(member);
        }

        public static T[] EGetAttributes<T>(this Assembly asm) where T : Attribute {
            return (T[])Attribute.GetCustomAttributes(asm, typeof(T), false);
        }

        public static T[] EGetAttributes<T>(this MemberInfo member, bool inherited = true) where T : Attribute {
            return (T[])Attribute.GetCustomAttributes(member, typeof(T), inherited);
        }

        public static ConstructorInfo EGetConstructor(this Type t) {
            // GetConstructor with a Type[] matches a public instance constructor with exactly
            // those parameter types, here none. The result goes to PCheck.IsNotNull before it is
            // returned, and the overloads below do the same for one to four parameters.
            var ctor = t.GetConstructor(Array<Type>.Empty);
            PCheck.IsNotNull(ctor);
            return ctor;
        }

        public static ConstructorInfo EGetConstructor<T1>(this Type t) {
            var ctor = t.GetConstructor(new[] { typeof(T1) });
            PCheck.IsNotNull(ctor);
            return ctor;
        }

        public static ConstructorInfo EGetConstructor<T1, T2>(this Type t) {
            var ctor = t.GetConstructor(new[] { typeof(T1), typeof(T2) });
            PCheck.IsNotNull(ctor);
            return ctor;
        }

        public static ConstructorInfo EGetConstructor<T1, T2, T3>(this Type t) {
            var ctor = t.GetConstructor(new[] { typeof(T1), typeof(T2), typeof(T3) });
            PCheck.IsNotNull(ctor);
            return ctor;
        }

        public static ConstructorInfo EGetConstructor<T1, T2, T3, T4>(this Type t) {
            var ctor = t.GetConstructor(new[] { typeof(T1), typeof(T2), typeof(T3), typeof(T4) });
            PCheck.IsNotNull(ctor);
            return ctor;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the executing assembly is accepted regardless
        /// of the reference and dynamic tests.
        /// </summary>
        static bool IsMyAssembly(Assembly asm) {
            // should contains Rallevex.Utils.dll as reference
            return asm.GetReferencedAssemblies().Any(x => x.Name == "Rallevex.Utils") && !asm.IsDynamic
                || asm == Assembly.GetExecutingAssembly()
                ;
        }

        public static IEnumerable<Assembly> MyAssembiles {
            get {
                // GetAssemblies runs on each read of the property, but Where filters lazily over
                // that snapshot. Assemblies loaded after the read are therefore missed even if
                // enumeration happens later.
                return AppDomain.CurrentDomain.GetAssemblies().Where(IsMyAssembly);
            }
        }

        public static void VisitMyAssembiles(Rallevex.Utils.Reflection.ITypeVisitor visitor) {
            new Rallevex.Utils.Reflection.TypeWalker(MyAssembiles).Accept(visitor);
        }
    }
}
