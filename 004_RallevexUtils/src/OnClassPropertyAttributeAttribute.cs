/*
 * Declares a member-less attribute that can be applied only to classes.
 */
using System;
using System.Reflection.Emit;
using Rallevex.Utils.Internal;

namespace Rallevex.Utils
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class OnClassPropertyAttributeAttribute : Attribute
  {
  }
}
