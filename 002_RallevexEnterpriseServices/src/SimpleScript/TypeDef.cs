/*
 * Builds a script-side description of a type: instance methods, class methods, instance and class
 * properties, at most one index property, and constructors keyed by argument count. Entries come
 * either from the Add methods, which wrap a MethodInfo as an internal or real method, or all at
 * once from Create, which reflects over a CLR type's public members. The interpreter then resolves
 * members by name through the Get and TryGet lookups, and the Get lookups report a missing entry
 * as an ExecutionException. Each table is filled with Dictionary-style Add calls, so a second
 * entry under an existing key raises ArgumentException.
 */
using System;
using Rallevex.Utils;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.SimpleScript
{
    /// <summary>
    /// 类型定义
    /// </summary>
    internal sealed class TypeDef
    {
        /// <summary>
        /// Name is only stored here; it appears in error messages and is passed to every
        /// PropertyDef this type creates.
        /// </summary>
        public TypeDef(string name)
        {
            mName = name;
        }

        /// <summary>
        /// 类型名
        /// </summary>
        public string Name
        {
            get { return mName; }
        }

        /// <summary>
        /// 验证方法的第一个参数是否为类型实例参数
        /// </summary>
        /// <param name="method"></param>
        [Conditional("DEBUG")]
        private static void ValidateThisParameter(MethodInfo method)
        {
            // Because of the Conditional attribute, calls to this check exist only in builds that
            // define DEBUG; in other builds AddMethod registers the method unchecked.
            // parameters[0] is read only after the length check, so a parameterless method fails
            // the first check instead of indexing out of range.
            ParameterInfo[] parameters = method.GetParameters();
            PCheck.IsTrue(parameters.Length > 0, "方法'" + method.Name + "'需要定义ThisArg参数");
            PCheck.IsTrue(ThisArgAttribute.IsDefined(parameters[0]), "类方法'" + method.Name + "'需要定义ThisArg参数");
        }

        /// <summary>
        /// 添加方法
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="method">方法</param>
        public void AddMethod(string name, MethodInfo method)
        {
            // Instance methods registered here must receive the instance through a ThisArg-marked
            // first parameter; the supplied name, not method.Name, becomes the lookup key.
            ValidateThisParameter(method);
            mMethods.Add(name, MethodDef.InternalMethod(method));
        }

        public void AddRealMethod(MethodInfo method)
        {
            // Keyed by the CLR method name, so a second overload with the same name makes Add
            // throw ArgumentException; Create swallows that and keeps whichever overload was added
            // first.
            mMethods.Add(method.Name, MethodDef.RealMethod(method));
        }

        /// <summary>
        /// 添加类方法
        /// </summary>
        /// <param name="name">名称</param>
        /// <param name="method">方法</param>
        public void AddClassMethod(string name, MethodInfo method)
        {
            // Unlike AddMethod, no ThisArg check runs here; the method is wrapped with
            // InternalMethod under the supplied name.
            mClassMethods.Add(name, MethodDef.InternalMethod(method));
        }

        /// <summary>
        /// 添加真实的类方法
        /// </summary>
        /// <param name="method"></param>
        public void AddRealClassMethod(MethodInfo method)
        {
            mClassMethods.Add(method.Name, MethodDef.RealClassMethod(method));
        }

        /// <summary>
        /// 添加属性（只读）
        /// </summary>
        /// <param name="name"></param>
        /// <param name="getter"></param>
        public void AddProperty(string name, MethodInfo getter)
        {
            AddProperty(name, getter, null);
        }

        /// <summary>
        /// 添加属性
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public void AddProperty(string name, MethodInfo getter, MethodInfo setter)
        {
            // A null setter is stored as null in the PropertyDef, which leaves the property
            // read-only; the owning type's name is passed along with the property name.
            mProperties.Add(name, new PropertyDef(Name, name, MethodDef.InternalMethod(getter), setter == null ? null : MethodDef.InternalMethod(setter)));
        }

        private void AddRealProperty(string name, MethodInfo getter, MethodInfo setter)
        {
            // GetSetMethod returns null for a property with no public setter, and that null is
            // kept as the setter instead of being wrapped.
            mProperties.Add(name, new PropertyDef(Name, name, MethodDef.RealMethod(getter), setter != null ? MethodDef.RealMethod(setter) : null));
        }

        /// <summary>
        /// 添加类属性（只读）
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="getter">Getter</param>
        public void AddClassProperty(string name, MethodInfo getter)
        {
            AddClassProperty(name, getter, null);
        }

        /// <summary>
        /// 添加类属性
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="getter">Getter</param>
        /// <param name="setter">Setter</param>
        public void AddClassProperty(string name, MethodInfo getter, MethodInfo setter)
        {
            // Both accessors are wrapped with RealClassMethod here, whereas AddProperty wraps
            // instance accessors with InternalMethod.
            mClassProperties.Add(name, new PropertyDef(Name, name, MethodDef.RealClassMethod(getter), setter == null ? null : MethodDef.RealClassMethod(setter)));
        }

        /// <summary>
        /// 注册索引属性
        /// </summary>
        /// <param name="getter">获取</param>
        /// <param name="setter">设置</param>
        public void RegisterIndexProperty(MethodDef getter, MethodDef setter)
        {
            // The check requires the index slot to be empty before it is filled under the display
            // name "[index]", so each type gets one index property.
            PCheck.IsNull(mIndexProperty, "类型'{0}'已经定义了Index Property", Name);
            mIndexProperty = new PropertyDef(Name, "[index]", getter, setter);
        }

        /// <summary>
        /// 获取类型的索引器
        /// </summary>
        /// <exception cref="ExecutionException">变量未定义</exception>
        public PropertyDef IndexProperty
        {
            get
            {
                // A missing indexer is reported with VarNotDefined, while the other lookups in
                // this type use FuncNotExists.
                if (mIndexProperty == null)
                    throw new ExecutionException(ErrorCode.VarNotDefined, "类型'" + Name + "'没有定义索引属性。");
                return mIndexProperty;
            }
        }

        /// <summary>
        /// 获取类属性定义
        /// </summary>
        /// <param name="name">属性名</param>
        /// <returns>类属性定义</returns>
        /// <exception cref="ExecutionException">类不存在的情况下</exception>
        public PropertyDef GetClassProperty(string name)
        {
            PropertyDef result;
            if (TryGetClassProperty(name, out result))
            {
                return result;
            }
            else
            {
                throw new ExecutionException(ErrorCode.FuncNotExists, "'" + Name + "'没有定义类属性'" + name + "'");
            }
        }

        /// <summary>
        /// 获取类属性定义
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="result">结果</param>
        /// <returns>类属性定义</returns>
        /// <remarks>TryXXXX方法是线程安全的，在多线程环境下，可以大大减少锁竞争</remarks>
        public bool TryGetClassProperty(string name, out PropertyDef result)
        {
            return mClassProperties.TryGetValue(name, out result);
        }

        /// <summary>
        /// 获取类方法定义
        /// </summary>
        /// <param name="name">属性名</param>
        /// <param name="result">结果</param>
        /// <returns>真假</returns>
        public bool TryGetClassMethod(string name, out MethodDef result)
        {
            return mClassMethods.TryGetValue(name, out result);
        }

        public MethodDef GetClassMethod(string name)
        {
            MethodDef result;
            if (TryGetClassMethod(name, out result))
            {
                return result;
            }
            else throw new ExecutionException(ErrorCode.FuncNotExists, "'" + Name + "'上没有定义类属性：" + name + "。");
        }

        /// <summary>
        /// 获取方法定义
        /// </summary>
        /// <param name="methodName"></param>
        /// <returns></returns>
        public MethodDef GetMethod(string methodName)
        {
            try
            {
                // Keys use the default string comparer, so lookup is case-sensitive; a missing
                // key's KeyNotFoundException becomes an ExecutionException with FuncNotExists.
                return mMethods[methodName];
            }
            catch (KeyNotFoundException)
            {
                throw new ExecutionException(ErrorCode.FuncNotExists, "'" + methodName + "'方法没有定义。");
            }
        }
        /// <summary>
        /// 获取类的属性定义
        /// </summary>
        /// <param name="name">属性名</param>
        /// <returns>属性定义</returns>
        public PropertyDef GetProperty(string name)
        {
            try
            {
                // Same conversion as GetMethod, except that the message also names the owning
                // type.
                return mProperties[name];
            }
            catch (KeyNotFoundException)
            {
                throw new ExecutionException(ErrorCode.FuncNotExists, "类'" + Name + "'没有定义'" + name + "'属性。");
            }
        }

        /// <summary>
        /// 添加构造函数
        /// </summary>
        /// <param name="ctor">构造函数方法</param>
        public void AddConstructor(MethodInfo ctor)
        {
            MethodDef method = MethodDef.InternalMethod(ctor);
            // Constructors are keyed only by ArgCounts, so overloads are distinguished by argument
            // count alone, and two with the same count collide in Add.
            mConstructors.Add(method.ArgCounts, method);
        }

        private void AddRealConstructor(ConstructorInfo ctor)
        {
            MethodDef method = MethodDef.RealConstructor(ctor);
            // For example, public constructors (int) and (string) both take one argument: the
            // first one added is stored, and the second throws ArgumentException, which Create
            // ignores.
            mConstructors.Add(method.ArgCounts, method);
        }

        /// <summary>
        /// 获取构造器定义
        /// </summary>
        /// <param name="args">参数个数</param>
        /// <returns>构造器</returns>
        public MethodDef GetConstructor(int args)
        {
            // If no constructor has this count, the dictionary indexer throws KeyNotFoundException
            // directly rather than an ExecutionException.
            return mConstructors[args];
        }

        private static void IgnoreArgumentException(Action block)
        {
            try
            {
                // Only ArgumentException is swallowed, which covers Add rejecting a duplicate key;
                // any other exception still propagates out of Create.
                block();
            }
            catch (ArgumentException)
            {
                // 忽略参数个数不对的情况
            }
        }

        /// <summary>
        /// 创建对象的类型定义
        /// </summary>
        /// <param name="t">类型</param>
        public static TypeDef Create(Type t)
        {
            // The CLR full name becomes this definition's Name, which is used in all of its error
            // messages.
            var result = new TypeDef(t.FullName);
            // 解析静态方法
            MethodInfo[] methods = t.GetMethods(BindingFlags.Public | BindingFlags.Static);
            // Public static methods include static property accessors such as get_X, so those also
            // become callable class methods.
            for (int i = 0; i < methods.Length; i++)
            {
                // The lambda runs immediately inside IgnoreArgumentException, so the captured loop
                // index still refers to the current element.
                IgnoreArgumentException(() => result.AddRealClassMethod(methods[i]));
            }
            // 解析实例方法
            methods = t.GetMethods(BindingFlags.Public | BindingFlags.Instance);
            // Public instance methods include inherited ones such as ToString, plus property
            // accessors, each registered under its CLR name.
            for (int i = 0; i < methods.Length; i++)
            {
                IgnoreArgumentException(() => result.AddRealMethod(methods[i]));
            }
            // 解析实例属性
            PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                IgnoreArgumentException(() => result.AddRealProperty(properties[i].Name, properties[i].GetGetMethod(), properties[i].GetSetMethod()));
            }
            // 解析静态属性
            properties = t.GetProperties(BindingFlags.Public | BindingFlags.Static);
            // Static properties are added without IgnoreArgumentException, so an ArgumentException
            // here escapes from Create.
            for (int i = 0; i < properties.Length; i++)
            {
                PropertyInfo pro = properties[i];
                result.AddClassProperty(pro.Name, pro.GetGetMethod(), pro.GetSetMethod());
            }
            // 解析索引属性
            PropertyInfo indexProperty = null;
            properties = t.GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < properties.Length; i++)
            {
                var pro = properties[i];
                // A C# indexer appears through reflection as a property named Item; only one whose
                // getter takes exactly one parameter qualifies, and the first match ends the
                // search.
                if (pro.Name == "Item" && pro.GetGetMethod().GetParameters().Length == 1)
                {
                    indexProperty = pro;
                    break;
                }
            }
            if (indexProperty != null)
            {
                // The local RealMethod helper turns a missing setter, as on a read-only indexer,
                // into null instead of wrapping it.
                result.RegisterIndexProperty(RealMethod(indexProperty.GetGetMethod()), RealMethod(indexProperty.GetSetMethod()));
            }
            // 解析构造器
            ConstructorInfo[] ctors = t.GetConstructors(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < ctors.Length; i++)
            {
                var ctor = ctors[i];
                // ctor is copied into a loop-local variable before the lambda captures it.
                IgnoreArgumentException(() => result.AddRealConstructor(ctor));
            }
            return result;
        }

        private static MethodDef RealMethod(MethodInfo method)
        {
            // Null passes straight through, so a read-only indexer can be registered with a null
            // setter.
            if (method == null)
            {
                return null;
            }
            else
                return MethodDef.RealMethod(method);
        }

        private readonly string mName;
        private PropertyDef mIndexProperty = null;
        /// <summary>
        /// Class properties and class methods keyed by name; the AddClass methods fill them and the
        /// class lookups read them.
        /// </summary>
        private readonly IDictionary<string, PropertyDef> mClassProperties = new LazyDictionary<string, PropertyDef, Dictionary<string, PropertyDef>>();
        private readonly IDictionary<string, MethodDef> mClassMethods = new LazyDictionary<string, MethodDef, Dictionary<string, MethodDef>>();
        /// <summary>
        /// Instance methods and properties keyed by their script-visible name with the default,
        /// case-sensitive comparer.
        /// </summary>
        private readonly IDictionary<string, MethodDef> mMethods = new Dictionary<string, MethodDef>();
        private readonly IDictionary<string, PropertyDef> mProperties = new Dictionary<string, PropertyDef>();
        /// <summary>
        /// Constructors keyed by argument count, so GetConstructor chooses an overload from the
        /// number of arguments in a call.
        /// </summary>
        private readonly Dictionary<int, MethodDef> mConstructors = new Dictionary<int, MethodDef>();
    }
}
