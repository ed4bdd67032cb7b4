using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;

namespace Rallevex.Utils
{
    /// <summary>
    /// One run-only dynamic assembly per name, kept for the life of the process.
    /// </summary>
    public static class DynamicAssemblyManager
    {
        private static readonly Dictionary<string, ModuleBuilder> mModules = new Dictionary<string, ModuleBuilder>();

        /// <summary>
        /// Returns the module of the named assembly. onCreate runs once, when the assembly is made.
        /// </summary>
        public static ModuleBuilder GetOrCreate(string name, Action<AssemblyBuilder> onCreate)
        {
            lock (mModules)
            {
                ModuleBuilder module;
                if (!mModules.TryGetValue(name, out module))
                {
                    AssemblyBuilder asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
                    onCreate(asm);
                    module = asm.DefineDynamicModule(name);
                    mModules.Add(name, module);
                }
                return module;
            }
        }
    }
}
