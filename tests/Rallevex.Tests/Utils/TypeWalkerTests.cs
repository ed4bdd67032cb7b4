/*
 * Checks that a TypeWalker built over the test assembly offers types to a TypeVisitor with their
 * TypeType kind. For accepted types it must also hand static methods, instance methods and
 * properties to the matching callbacks. The Recorder visitor logs every type it is offered and
 * accepts only names containing "Walked". It records members as strings that the single test then
 * looks up.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Rallevex.Utils.Reflection;
using Xunit;

namespace Rallevex.Tests.Utils
{
    public static class WalkedStatic
    {
        public static void Run() { }

        public static class NestedStatic { }
    }

    public abstract class WalkedAbstract { }

    public class WalkedInstance
    {
        public int Size { get; set; }

        public void Grow() { }

        public class Nested { }
    }

    public struct WalkedValue { }

    public interface IWalked
    {
        void Call();
    }

    public class TypeWalkerTests
    {
        /// <summary>
        /// Types is written for every type offered, even one the visitor declines, so a declined
        /// type still shows its kind. A type offered twice just overwrites its entry.
        /// </summary>
        private sealed class Recorder : TypeVisitor
        {
            public readonly Dictionary<Type, TypeType> Types = new Dictionary<Type, TypeType>();
            public readonly List<string> Members = new List<string>();

            public override bool StartVisitType(Type type, TypeType typeType)
            {
                Types[type] = typeType;
                // The name filter keeps the accepted types to the Walked types declared in this
                // file rather than the whole test assembly.
                return type.Name.Contains("Walked");
            }

            public override void VisitStaticMethod(Type type, MethodInfo methodInfo, TypeType typeType)
            {
                Members.Add("static " + type.Name + "." + methodInfo.Name);
            }

            public override void VisitInstanceMethod(Type type, MethodInfo method, TypeType typeType)
            {
                Members.Add(type.Name + "." + method.Name);
            }

            public override void VisitProperty(Type type, PropertyInfo property, TypeType typeType)
            {
                Members.Add(type.Name + "." + property.Name);
            }
        }

        [Fact]
        public void VisitsTheAssemblysTypesWithTheirKind()
        {
            var recorder = new Recorder();
            new TypeWalker(new[] { typeof(TypeWalkerTests).Assembly }).Accept(recorder);

            Assert.Equal(TypeType.StaticClass, recorder.Types[typeof(WalkedStatic)]);
            Assert.Equal(TypeType.AbstractClass, recorder.Types[typeof(WalkedAbstract)]);
            Assert.Equal(TypeType.InstanceClass, recorder.Types[typeof(WalkedInstance)]);
            Assert.Equal(TypeType.NestedClass, recorder.Types[typeof(WalkedInstance.Nested)]);
            Assert.Equal(TypeType.ValueType, recorder.Types[typeof(WalkedValue)]);
            Assert.Equal(TypeType.Interface, recorder.Types[typeof(IWalked)]);
            // NestedStatic is expected never to be offered at all, while WalkedInstance.Nested is
            // expected as a NestedClass.
            Assert.False(recorder.Types.ContainsKey(typeof(WalkedStatic.NestedStatic)));
            Assert.Contains("static WalkedStatic.Run", recorder.Members);
            Assert.Contains("WalkedInstance.Grow", recorder.Members);
            Assert.Contains("WalkedInstance.Size", recorder.Members);
            Assert.Contains("IWalked.Call", recorder.Members);
            // A property must be reported once by name through VisitProperty, not again as its
            // get_Size accessor method.
            Assert.DoesNotContain("WalkedInstance.get_Size", recorder.Members);
        }
    }
}
