/*
 * Finds adapter methods by reflection and turns them into delegates for a requested type;
 * subclasses supply the steps that build and validate each delegate. Scanning runs lazily on first
 * use. It walks ReflectionUtil.MyAssembiles for classes bearing the class attribute and keeps
 * their public methods that bear the adapter attribute, split into exact, generic and inheritable
 * tables. GetAdapter first looks in the exact table, then tries a generic definition, the array
 * adapter, inherited adapters along the base-class chain, and finally the default adapter.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reflection;
using System.Threading;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Internal
{
    /// <summary>
    /// 扫描适配器方法，创建适配器方法
    /// </summary>
    public abstract class AdapterMethodScanner
    {
        protected AdapterMethodScanner(Type adapterClassAttribute, Type adapterAttribute, Delegate defaultAdapter,Delegate arrayAdapter)
        {
            mAdapterAttribute = adapterAttribute;
            mDefaultAdapter = defaultAdapter;
            mArrayAdapter = arrayAdapter;
            mAdapterClassAttribute = adapterClassAttribute;
        }
         /// <summary>
        /// 为指定类型去寻找适配器
        /// 1.如果当前类型是 GenericA<>类型的子类型，继续寻找
        /// 2.如果没有找到并且当前类型就是GenericA<>类型，返回适配器方法
        /// 3.如果当前类型是数组，返回数组适配器
        /// 4.如果没有找到遍历父类型直到遍历到Object类型为止，返回第一个匹配的
        /// adapter,否则返回默认适配器
        /// </summary>
        public Delegate GetAdapter(Type t)
        {
            return Adapters.GetOrAdd(t, ResolveAdapter);
        }

        Dictionary<Type, Delegate> Adapters
        {
            get
            {
                return LazyInitializer.EnsureInitialized(ref mAdapters, ScanAdapters);
            }
        }

        IDictionary<Type, MethodInfo> InheritAdapters 
        {
            get { return LazyInitializer.EnsureInitialized(ref mInheritAdapters, ScanInheritEqualAdapters); }
        }
        
        Dictionary<Type, MethodInfo> GenericAdapters
        {
            get { return LazyInitializer.EnsureInitialized(ref mGenericAdatpers, ScanGenericAdapters); }
        }

        Delegate GenerateGenericAdapter(MethodInfo method, Type parameterType)
        {
            Contract.Assert(method != null);
            // The method's type parameters are bound to the requested type's arguments; for
            // example, an adapter for List<> asked for List<int> becomes its List<int> version.
            method = method.MakeGenericMethod(parameterType.GetGenericArguments());
            return CreateAdapter(method, parameterType);
        }

        Delegate TryResolveGenericAdapter(Type type)
        {
            if (type.IsGenericType)
            {
                MethodInfo method;
                if (GenericAdapters.TryGetValue(type.GetGenericTypeDefinition(), out method))
                    return GenerateGenericAdapter(method, type);
            }
            return null;
        }

        Delegate TryResolveInheritAdapter(Type type)
        {
            Type parent;
            // The walk starts at the base type because exact matches are already in the adapter
            // table. Interfaces are not searched, and the adapter is built for the matching parent
            // type, so the argument is cast to that parent.
            for (parent = type.BaseType;
                 parent != null;
                 parent = parent.BaseType)
            {
                var printer = InheritAdapters.Get(parent,null);
                if (printer != null)
                {
                    return CreateAdapter(printer, parent);
                }
            }
            return null;
        }

        Delegate ResolveAdapter(Type t)
        {
            // Each step returns null when it does not apply, so the first step that matches wins
            // and mDefaultAdapter is used when none does.
            return TryResolveGenericAdapter(t)
                ?? TryResolveArrayPPrinter(t)
                ?? TryResolveInheritAdapter(t)
                ?? mDefaultAdapter;
        }

        Delegate TryResolveArrayPPrinter(Type type)
        {
            return type.IsArray ? mArrayAdapter : null;
        }

        /// <summary>
        /// 扫描程序集中指定类型下的所有适配器方法
        /// </summary>
        Dictionary<Type, Delegate> ScanAdapters()
        {
            // ToDictionary throws ArgumentException if two adapters take the same first parameter
            // type, so duplicates make the scan fail.
            return ScanAdapterMethods(false)
                    .ToDictionary(x => x.GetParameters()[0].ParameterType, CreateAdapter);
        }

        Dictionary<Type, MethodInfo> ScanGenericAdapters()
        {
            return ScanAdapterMethods(true)
                    .ToDictionary(x => x.GetParameters()[0].ParameterType.GetGenericTypeDefinition());
        }

        Dictionary<Type, MethodInfo> ScanInheritEqualAdapters()
        {
            return ScanAdapterMethods(false)
                .Where(AllowInherited)
                .ToDictionary(x => x.GetParameters()[0].ParameterType);
        }

        bool AllowInherited(MethodInfo method)
        {
            // Reading Inherited requires the configured adapter attribute to derive from
            // AdapterMethodAttribute.
            var attr = Attribute.GetCustomAttribute(method, mAdapterAttribute) as AdapterMethodAttribute;
            return attr.Inherited;
        }
        Delegate CreateAdapter(MethodInfo method)
        {
            return CreateAdapter(method, method.GetParameters()[0].ParameterType);
        }

        protected abstract Delegate CreateAdapter(MethodInfo method, Type parameterType);
        protected abstract void ValidAdapter(MethodInfo method);
        IEnumerable<MethodInfo> ScanAdapterMethods(bool generic)
        {
            // Type.GetMethods() with no flags returns only public methods, so adapters must be
            // public even when their class is not.
            return from asm in ReflectionUtil.MyAssembiles
                   from type in ScanMarkedTypes(asm,mAdapterClassAttribute)
                   from method in type.GetMethods()
                   where IsAdapter(method, generic)
                   select method;
        }
        static IEnumerable<Type> ScanMarkedTypes(Assembly asm ,Type markerAttribute)
        {
            // Adapter classes are usually internal (PPrintAdapters), so non-public types count.
            return ReflectionUtil.GetMarkedTypes(asm, markerAttribute, includePrivate: true);
        }
        bool IsAdapter(MethodInfo method, bool generic)
        {
            // Every marked method is validated before the generic filter on each scan that meets
            // it, so a malformed adapter makes scanning fail even for the other table.
            if (!Attribute.IsDefined(method, mAdapterAttribute))
                return false;
            Contract.Assert(method.IsStatic);
            ValidAdapter(method);
            // This is true when the generic flag and IsGenericMethod agree: the generic scan keeps
            // only generic methods, and the other scans keep only non-generic ones.
            return !(generic ^ method.IsGenericMethod);
        }
        readonly Type mAdapterAttribute;
        readonly Delegate mDefaultAdapter;
        readonly Delegate mArrayAdapter;
        readonly Type mAdapterClassAttribute;
        Dictionary<Type, Delegate> mAdapters;
        Dictionary<Type, MethodInfo> mGenericAdatpers;
        Dictionary<Type, MethodInfo> mInheritAdapters;
    }
}
