/*
 * Gives the server tests their target types. Static RPC methods move a point, throw with a given
 * message, or insert a note row and commit it in their own session. ServerNote is an entity mapped
 * to the ServerNote table, and the watch collects the ID of each note it is notified about.
 * ServerPoint is a point type marked for RPC, and the business interface's Echo implementation
 * returns its argument unchanged.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.BusinessInterfaces;
using Rallevex.EnterpriseServices.DomainObjects2;
using Rallevex.EnterpriseServices.DomainObjects2.Notification;
using Rallevex.EnterpriseServices.JsonRpc;

namespace Rallevex.Tests.Server
{
    /// <summary>Served at /Rallevex/Tests/Server/ServerRpcs/...</summary>
    [Rpc]
    public static class ServerRpcs
    {
        [Rpc]
        public static ServerPoint Move(ServerPoint point, int dx)
        {
            // Changes the deserialized argument itself and returns that same object, so the caller
            // gets X shifted by dx and Name as it was sent.
            point.X += dx;
            return point;
        }

        [Rpc]
        public static void Fail(string message)
        {
            // Throws with the caller's own text, so a test knows which message to expect from the
            // failed call.
            throw new InvalidOperationException(message);
        }

        [Rpc]
        public static void AddNote(int id)
        {
            using (IDmoSessionWithTransaction session = Dmo.NewSession())
            {
                session.Insert(new ServerNote { ID = id });
                session.Commit();
            }
        }
    }

    [MapToTable("ServerNote")]
    public class ServerNote
    {
        public int ID { get; set; }
    }

    public sealed class ServerNoteWatch : IWatch
    {
        public readonly List<int> Seen = new List<int>();

        public void OnChange(NotificationRec notify)
        {
            // The cast has no type check, so a notification carrying any object other than a
            // ServerNote throws InvalidCastException here.
            Seen.Add(((ServerNote)notify.DmoObject).ID);
        }
    }

    [RpcObject]
    public sealed class ServerPoint
    {
        public int X { get; set; }
        public string Name { get; set; }
    }

    // BCWrapClassGenerator takes only top-level public interfaces and classes.
    [BusinessInterface(typeof(ServerBL))]
    public interface IServerBL
    {
        [Rpc]
        string Echo(string text);
    }

    [Transaction(TransactionOption.Disabled)]
    public class ServerBL : BusinessClass, IServerBL
    {
        public string Echo(string text)
        {
            return text;
        }
    }
}
