using System;
using System.Reflection;

namespace Rallevex.Utils.Reflection
{
    /// <summary>
    /// Callbacks of TypeWalker. Members of a type are visited only when StartVisitType accepts it.
    /// </summary>
    public interface ITypeVisitor
    {
        void StartVisitAssembly(Assembly asm);

        bool StartVisitType(Type type, TypeType typeType);

        void EndVisitAssembly(Assembly asm);

        void EndVisitType(Type type, TypeType typeType);

        void VisitInstanceMethod(Type type, MethodInfo method, TypeType typeType);

        void VisitProperty(Type type, PropertyInfo property, TypeType typeType);

        void VisitStaticMethod(Type type, MethodInfo methodInfo, TypeType typeType);
    }
}
