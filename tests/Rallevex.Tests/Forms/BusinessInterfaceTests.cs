/*
 * Defines a FormsNote row type and small business interfaces whose implementations insert notes
 * through Session, then checks how BIFactory wrappers set up with the transaction and call-context
 * plugins handle transactions. A top-level call commits its own transaction, and an exception
 * rolls it back and is rethrown. A call created with its caller joins the caller's transaction and
 * messages. A Required class joins a context only once that context's session is in use, and an
 * RPC post runs like a direct call.
 */
using System;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.JsonRpc;
using Xunit;

namespace Rallevex.Tests.Forms
{
    // BCWrapClassGenerator takes only top-level public interfaces and classes.
    [MapToTable("FormsNote")]
    [KeyField("Id")]
    public class FormsNote
    {
        public int Id { get; set; }
        public string Text { get; set; }
    }

    [BusinessInterface(typeof(FormsNoteBL))]
    public interface IFormsNoteBL
    {
        int Add(FormsNote note);
        void AddThenFail(FormsNote note);
        void AddWithInner(FormsNote outer, FormsNote inner, bool fail);
        /// <summary>
        /// Both HasSession variants return false: this attribute turns off every plugin for the
        /// method, while the other variant relies on Transaction(Disabled) on its implementation.
        /// </summary>
        [DisableAllPlugins]
        bool HasSession();
        bool HasSessionWhenDisabled();
    }

    public class FormsNoteBL : BusinessClass, IFormsNoteBL
    {
        public int Add(FormsNote note)
        {
            AppendMessage("add " + note.Id);
            Session.Insert(note);
            return note.Id;
        }

        public void AddThenFail(FormsNote note)
        {
            Session.Insert(note);
            throw new InvalidOperationException("fail " + note.Id);
        }

        public void AddWithInner(FormsNote outer, FormsNote inner, bool fail)
        {
            AppendMessage("outer");
            Session.Insert(outer);
            // Passing this makes the inner call share the outer's transaction and message buffer,
            // so when the outer then throws, the inner insert is rolled back too.
            BIFactory.Create<IFormsInnerBL>(this).Add(inner);
            if (fail)
                throw new InvalidOperationException("fail");
        }

        public bool HasSession()
        {
            return Session != null;
        }

        [Transaction(TransactionOption.Disabled)]
        public bool HasSessionWhenDisabled()
        {
            return Session != null;
        }
    }

    [BusinessInterface(typeof(FormsInnerBL))]
    public interface IFormsInnerBL
    {
        void Add(FormsNote note);
    }

    public class FormsInnerBL : BusinessClass, IFormsInnerBL
    {
        public void Add(FormsNote note)
        {
            AppendMessage("inner");
            Session.Insert(note);
        }
    }

    [BusinessInterface(typeof(FormsRequiredBL))]
    public interface IFormsRequiredBL
    {
        void Add(FormsNote note, bool fail);
    }

    [Transaction(TransactionOption.Required)]
    public class FormsRequiredBL : BusinessClass, IFormsRequiredBL
    {
        public void Add(FormsNote note, bool fail)
        {
            Session.Insert(note);
            if (fail)
                throw new InvalidOperationException("fail " + note.Id);
        }
    }

    [BusinessInterface(typeof(FormsSafeBL))]
    public interface IFormsSafeBL
    {
        void Add(FormsNote note);
    }

    /// <summary>
    /// With the second argument true, Create accepts a null context for this class and the call
    /// still commits.
    /// </summary>
    [Transaction(TransactionOption.Required, true)]
    public class FormsSafeBL : BusinessClass, IFormsSafeBL
    {
        public void Add(FormsNote note)
        {
            Session.Insert(note);
        }
    }

    [BusinessInterface(typeof(FormsRpcBL))]
    public interface IFormsRpcBL
    {
        [Rpc]
        int Add(int id, string text);
    }

    public class FormsRpcBL : BusinessClass, IFormsRpcBL
    {
        public int Add(int id, string text)
        {
            Session.Insert(new FormsNote { Id = id, Text = text });
            return id;
        }
    }

    [Collection("Database")]
    public class BusinessInterfaceTests
    {
        /// <summary>
        /// Runs once per process on the first Value read. Dmo and the plugins must be set up before
        /// any table work, and the table is created only once. If this throws, Lazy keeps the
        /// exception and every later test fails too.
        /// </summary>
        private static readonly Lazy<bool> mInit = new Lazy<bool>(() =>
        {
            Database.InitDmo();
            BIFactory.Init(new DmoTransactionPlugin(), new WipeCallContextPlugin());
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.ExecuteSqlNonQuery("create table [FormsNote] ([Id] int not null primary key, [Text] nvarchar(50) null)");
                session.Commit();
            }
            return true;
        });

        /// <summary>
        /// Shared by every test in the class so that each note gets a new primary key; xunit runs a
        /// class's tests one at a time, so the plain increment does not collide.
        /// </summary>
        private static int mNextId;

        public BusinessInterfaceTests()
        {
            Assert.True(mInit.Value);
        }

        private static FormsNote NewNote()
        {
            return new FormsNote { Id = ++mNextId, Text = "n" + mNextId };
        }

        private static bool Saved(FormsNote note)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                // The placeholder %1 is named and then given its value; a note counts as saved
                // only when exactly one row matches.
                return Convert.ToInt32(session.ExecuteSqlScalar("select count(*) from [FormsNote] where [Id] = %1", "%1", note.Id)) == 1;
            }
        }

        [Fact]
        public void EachCallRunsInItsOwnCommittedTransaction()
        {
            FormsNote note = NewNote();
            IFormsNoteBL bl = BIFactory.Create<IFormsNoteBL>();

            Assert.Equal(note.Id, bl.Add(note));
            Assert.True(Saved(note));
            // GetLastMessage holds what the last top-level call appended, with each message ending
            // in a newline.
            Assert.Equal("add " + note.Id + Environment.NewLine, BIFactory.GetLastMessage());
        }

        [Fact]
        public void AnExceptionRollsBackAndIsRethrown()
        {
            FormsNote note = NewNote();

            // The original exception reaches the caller with its message, and the row inserted
            // before it is gone.
            Assert.Equal("fail " + note.Id, Assert.Throws<InvalidOperationException>(() => BIFactory.Create<IFormsNoteBL>().AddThenFail(note)).Message);
            Assert.False(Saved(note));
        }

        [Fact]
        public void NestedCallsShareTheCallersTransactionAndMessages()
        {
            FormsNote outer = NewNote(), inner = NewNote();
            IFormsNoteBL bl = BIFactory.Create<IFormsNoteBL>();

            Assert.Throws<InvalidOperationException>(() => bl.AddWithInner(outer, inner, true));
            Assert.False(Saved(outer) || Saved(inner));

            // The same two notes can be reused because the failed attempt left neither key in the
            // table.
            bl.AddWithInner(outer, inner, false);
            Assert.True(Saved(outer) && Saved(inner));
            // The top-level call wiped the first call's lines; the nested call kept the outer's.
            Assert.Equal("outer" + Environment.NewLine + "inner" + Environment.NewLine, BIFactory.GetLastMessage());
        }

        [Fact]
        public void RequiredJoinsAnOpenTransactionOrCommitsItsOwn()
        {
            FormsNote joined = NewNote(), own = NewNote(), failed = NewNote();
            using (TransactionContext context = new TransactionContext())
            {
                // The context has not touched its session yet, so this Required call commits on
                // its own and a separate session sees the row.
                BIFactory.Create<IFormsRequiredBL>(context).Add(own, false);
                Assert.True(Saved(own));

                Assert.Equal("fail " + failed.Id, Assert.Throws<InvalidOperationException>(() => BIFactory.Create<IFormsRequiredBL>(context).Add(failed, true)).Message);
                Assert.False(Saved(failed));

                // Using context.Session starts its transaction; from here on, a Required call
                // joins it instead of committing.
                context.Session.ExecuteSqlScalar("select count(*) from [FormsNote]");
                BIFactory.Create<IFormsRequiredBL>(context).Add(joined, false);
                // The joined row shows only through the context's session, since it is not yet
                // committed.
                Assert.Equal(1, Convert.ToInt32(context.Session.ExecuteSqlScalar("select count(*) from [FormsNote] where [Id] = %1", "%1", joined.Id)));
            }
            // The context was not committed, so its work, the joined call's included, is rolled back.
            Assert.False(Saved(joined));
        }

        [Fact]
        public void SafeModeTakesANullContext()
        {
            FormsNote note = NewNote();

            // The cast picks the IDmoContext overload of Create.
            BIFactory.Create<IFormsSafeBL>((IDmoContext)null).Add(note);
            Assert.True(Saved(note));
        }

        [Fact]
        public void RpcCallsRunInTheirOwnCommittedTransaction()
        {
            FormsNote note = NewNote();

            // The method is addressed by the interface's ERT path plus the method name, params are
            // passed by position, and the reply echoes the request id.
            Assert.Equal("{\"id\":1,\"result\":" + note.Id + "}",
                TestServer.Post("{\"id\":1,\"method\":\"/Rallevex/Tests/Forms/IFormsRpcBL/Add\",\"params\":[" + note.Id + ",\"rpc\"]}"));
            Assert.True(Saved(note));
        }

        [Fact]
        public void DisabledCallsGetNoSession()
        {
            IFormsNoteBL bl = BIFactory.Create<IFormsNoteBL>();

            Assert.False(bl.HasSession());
            Assert.False(bl.HasSessionWhenDisabled());
        }
    }
}
