/*
 * CatchPlugin asks the business-interface wrapper generator for one catch block per listed
 * exception type on ICatchingBL, and each block records its own type and the caught exception's
 * type in Caught. The test adds the plugin only while the ICatchingBL wrapper is created. It then
 * throws each type and checks that the exception still reaches the caller. It also checks that
 * each was caught by the block for its own type, including ArgumentNullException, although it
 * derives from ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using Xunit;

namespace Rallevex.Tests.Forms
{
    [BusinessInterface(typeof(CatchingBL))]
    public interface ICatchingBL
    {
        void Throw(string type);
    }

    [Transaction(TransactionOption.Disabled)]
    public class CatchingBL : ICatchingBL
    {
        public void Throw(string type)
        {
            // Type.GetType with no assembly name looks in the calling assembly and the core
            // library, where these exceptions are; each is built with its parameterless
            // constructor.
            throw (Exception)Activator.CreateInstance(Type.GetType("System." + type));
        }
    }

    /// <summary>
    /// A plugin that, for ICatchingBL only, handles ArgumentException, InvalidOperationException and
    /// ArgumentNullException: each handler notes its catch block's type and the exception's.
    /// </summary>
    public sealed class CatchPlugin : IBIPlugin
    {
        /// <summary>
        /// Static and never cleared, so the expected list holds only while this is the one test
        /// whose calls reach these handlers.
        /// </summary>
        public static readonly List<string> Caught = new List<string>();

        public static void Note(Exception ex, string block)
        {
            Caught.Add(block + ":" + ex.GetType().Name);
        }

        public IEnumerable<Type> GetExceptionHandlers(BMGenContext context)
        {
            return context.BIType == typeof(ICatchingBL)
                ? new[] { typeof(ArgumentException), typeof(InvalidOperationException), typeof(ArgumentNullException) }
                : Type.EmptyTypes;
        }

        public bool EmitExceptionHandler(ILGenerator ilgen, BMGenContext context, Type type)
        {
            if (context.BIType != typeof(ICatchingBL))
                return false;
            // Only the block's name is pushed here, so the exception must already be on the stack
            // as Note's first argument.
            ilgen.Emit(OpCodes.Ldstr, type.Name);
            ilgen.Emit(OpCodes.Call, typeof(CatchPlugin).GetMethod("Note"));
            return true;
        }

        public void EmitInit(ILGenerator ilgen, BMGenContext context) { }
        public void EmitBeforeBody(ILGenerator ilgen, BMGenContext context) { }
        public void EmitAfterBody(ILGenerator ilgen, BMGenContext context) { }
        public void EmitFinally(ILGenerator ilgen, BMGenContext context) { }
        public void EmitDefaultConstructor(ILGenerator ilgen, BMGenContext context) { }
        public IEnumerable<Type[]> GetConstructors(BMGenContext context) { return Enumerable.Empty<Type[]>(); }
        public void EmitConstructor(ILGenerator ilgen, BMGenContext context, Type[] conSign) { }
    }

    // BusinessInterfaceTests calls BIFactory.Init too.
    [Collection("Database")]
    public class WrapperCatchTests
    {
        [Fact]
        public void EachExceptionTypeGetsItsOwnCatchBlockDerivedBeforeBase()
        {
            // The server's BIFactory.Init runs first, so it cannot replace the plugins set here.
            Assert.NotNull(TestServer.Url);
            // The extra plugin is set only around Create, and the finally restores the old array
            // even if Create throws, so wrappers built later do not get it.
            IBIPlugin[] plugins = BCWrapClassGenerator.Plugins;
            BCWrapClassGenerator.Plugins = plugins.Concat(new[] { new CatchPlugin() }).ToArray();
            ICatchingBL bl;
            try
            {
                bl = BIFactory.Create<ICatchingBL>();
            }
            finally
            {
                BCWrapClassGenerator.Plugins = plugins;
            }

            foreach (string type in new[] { "ArgumentException", "InvalidOperationException", "ArgumentNullException" })
                Assert.Equal(type, Assert.ThrowsAny<Exception>(() => bl.Throw(type)).GetType().Name);

            Assert.Equal(new[] { "ArgumentException:ArgumentException", "InvalidOperationException:InvalidOperationException",
                                 "ArgumentNullException:ArgumentNullException" }, CatchPlugin.Caught);
        }
    }
}
