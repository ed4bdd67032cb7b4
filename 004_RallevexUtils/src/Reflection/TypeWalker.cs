/*
 * Walks the types of a set of assemblies and reports them to a visitor: a start call for each
 * assembly, then each classifiable type, then an end call. A type is reported only if it fits a
 * TypeType kind. Its members are visited only when StartVisitType returns true, and EndVisitType
 * then closes it. An exception from GetTypes leaves EndVisitAssembly uncalled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Reflection
{
  public sealed class TypeWalker
  {
    private readonly IEnumerable<Assembly> mAsms;

    public TypeWalker(IEnumerable<Assembly> asms)
    {
      mAsms = asms;
    }

    public void Accept(ITypeVisitor visitor)
    {
      foreach (var asm in mAsms)
      {
        visitor.StartVisitAssembly(asm);

        asm.GetTypes()
            .EForEach(x => VisitType(visitor, x));

        visitor.EndVisitAssembly(asm);
      }
    }

    private static void VisitType(ITypeVisitor visitor, Type type)
    {
      TypeType typeType;
      if (GetTypeType(type, out typeType))
      {
        AcceptClass(visitor, type, typeType);
      }
    }

    private static bool GetTypeType(Type type, out TypeType result)
    {
      // Class
      result = (TypeType)99;
      // 99 marks an unclassified type. Static top-level classes become StaticClass, while static
      // nested ones stay unclassified and are skipped. Other nested classes, abstract ones
      // included, become NestedClass. Remaining classes are AbstractClass or InstanceClass.
      // Structs and enums become ValueType.
      if (type.IsClass)
      {
        if (TypeWalker.IsStatic(type))
        {
          if (!type.IsNested)
          {
            result = TypeType.StaticClass;
          }
        }
        else if (type.IsNested)
        {
          if (!TypeWalker.IsStatic(type))
          {
            result = TypeType.NestedClass;
          }
        }
        else if (type.IsAbstract)
        {
          result = TypeType.AbstractClass;
        }
        else
        {
          result = TypeType.InstanceClass;
        }
      }
      else if (type.IsValueType)
      {
        result = TypeType.ValueType;
      }
      else if (type.IsInterface)
      {
        result = TypeType.Interface;
      }

      return result != (TypeType)99;
    }

    private static void AcceptClass(ITypeVisitor visitor, Type type, TypeType typeType)
    {
      if (visitor.StartVisitType(type, typeType))
      {
        VisitClassMembers(visitor, type, typeType);

        visitor.EndVisitType(type, typeType);
      }
    }

    private static void VisitClassMembers(ITypeVisitor visitor, Type type, TypeType typeType)
    {
      {
        // Only public members declared on the type itself are visited: instance methods, then
        // static methods, then instance properties. Special-name methods such as operators are
        // left out too, and static properties are not visited.
        var methods = type.GetMethods(
                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance)
            .Where(x => !x.IsSpecialName); // exclude property getter/setters
        methods.EForEach(x => visitor.VisitInstanceMethod(type, x, typeType));
      }

      {
        var methods = type.GetMethods(
                BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static)
            .Where(x => !x.IsSpecialName); // exclude property getter/setters
        methods.EForEach(x => visitor.VisitStaticMethod(type, x, typeType));
      }

      var properties = type.GetProperties(
          BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance);
      properties.EForEach(x => visitor.VisitProperty(type, x, typeType));
    }

    /// <summary>
    /// C# static classes are marked both sealed and abstract in metadata.
    /// </summary>
    private static bool IsStatic(Type type)
    {
      return type.IsSealed && type.IsAbstract;
    }
  }
}
