/*
 * Base visitor whose callbacks do nothing, so subclasses override only what they use.
 * StartVisitType accepts every type by default, so member callbacks arrive for every type the
 * walker classifies.
 */
using System;
using System.Reflection;

namespace Rallevex.Utils.Reflection
{
  public abstract class TypeVisitor : ITypeVisitor
  {
    public virtual void StartVisitAssembly(Assembly asm)
    {
    }

    public virtual bool StartVisitType(Type type, TypeType typeType)
    {
      return true;
    }

    public virtual void EndVisitAssembly(Assembly asm)
    {
    }

    public virtual void EndVisitType(Type type, TypeType typeType)
    {
    }

    public virtual void VisitInstanceMethod(Type type,
      MethodInfo method, TypeType typeType)
    {
    }

    public virtual void VisitProperty(Type type,
      PropertyInfo property, TypeType typeType)
    {
    }

    public virtual void VisitStaticMethod(Type type,
      MethodInfo methodInfo, TypeType typeType)
    {
    }
  }
}
