/*
 * Combines several type visitors into one. Assembly events go to every visitor in the array. Type
 * and member events go only to the visitors that accepted the current type. StartVisitType pushes
 * the accepting set onto a stack and EndVisitType pops it, so the caller must pair those calls,
 * and only for accepted types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rallevex.Utils.Collections;

namespace Rallevex.Utils.Reflection
{
  public sealed class GroupTypeVisitor : ITypeVisitor
  {
    private readonly ITypeVisitor[] mVisitors;

    public GroupTypeVisitor(params ITypeVisitor[] visitors)
    {
      mVisitors = visitors;
    }

    public void StartVisitAssembly(Assembly asm)
    {
      mVisitors.EForEach(x => x.StartVisitAssembly(asm));
    }

    public bool StartVisitType(Type type, TypeType typeType)
    {
      // Building the set asks every visitor, even after one has accepted. Duplicate visitors
      // collapse into one, and later calls follow the set's order, not the constructor order.
      var interestedVisitors = new HashSet<ITypeVisitor>(
          mVisitors.Where(x => x.StartVisitType(type, typeType)));

      if (interestedVisitors.Any())
      {
        mInterestedTypeStack.Push(interestedVisitors);

        return true;
      }

      return false;
    }

    private IEnumerable<ITypeVisitor> CurrentInterestedVisitors
    {
      get { return mInterestedTypeStack.Peek(); }
    }

    public void EndVisitAssembly(Assembly asm)
    {
      // An empty stack here shows that every accepted type was closed before the assembly ended.
      PCheck.Assert(!mInterestedTypeStack.Any());

      mVisitors.EForEach(x => x.EndVisitAssembly(asm));
    }

    public void EndVisitType(Type type, TypeType typeType)
    {
      mInterestedTypeStack
        .Pop()
        .EForEach(x => x.EndVisitType(type, typeType));
    }

    public void VisitInstanceMethod(Type type, MethodInfo method, TypeType typeType)
    {
      CurrentInterestedVisitors.EForEach(x => x.VisitInstanceMethod(type, method, typeType));
    }

    public void VisitProperty(Type type, PropertyInfo property, TypeType typeType)
    {
      CurrentInterestedVisitors.EForEach(x => x.VisitProperty(type, property, typeType));
    }

    public void VisitStaticMethod(Type type, MethodInfo methodInfo, TypeType typeType)
    {
      CurrentInterestedVisitors.EForEach(x => x.VisitStaticMethod(type, methodInfo, typeType));
    }

    private readonly Stack<HashSet<ITypeVisitor>> mInterestedTypeStack = new Stack<HashSet<ITypeVisitor>>();
  }
}
