using System;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.Messaging
{
    /// <summary>
    /// A command sent over the bus and its reply; written and read as DFXaml.
    /// </summary>
    public class Message
    {
        private readonly DomainSpace mSpace;
        private string mID;
        private Error mError;
        private string mUserID;
        private string mCommandPath;
        private string mSender;
        private bool mIsQueue;

        public Message()
            : this(null, new DomainSpace(), null)
        {
        }

        public Message(string id, DomainSpace space, string userId)
        {
            mID = id;
            mSpace = space;
            mUserID = userId;
        }

        public string ID
        {
            get { return mID; }
            set { mID = value; }
        }

        public DomainSpace Space
        {
            get { return mSpace; }
        }

        public Error Error
        {
            get { return mError; }
            set { mError = value; }
        }

        public string UserID
        {
            get { return mUserID; }
            set { mUserID = value; }
        }

        /// <summary>
        /// The command without the alias, e.g. "/System/Now".
        /// </summary>
        public string CommandPath
        {
            get { return mCommandPath; }
            set { mCommandPath = value; }
        }

        /// <summary>
        /// The alias of the sending end.
        /// </summary>
        public string Sender
        {
            get { return mSender; }
            set { mSender = value; }
        }

        public bool IsQueue
        {
            get { return mIsQueue; }
            set { mIsQueue = value; }
        }

        /// <summary>
        /// A message to send needs an ID and a command path.
        /// </summary>
        public void Valid()
        {
            PCheck.IsFalse(String.IsNullOrEmpty(mID), "[Messaging] Message has no ID");
            PCheck.IsFalse(String.IsNullOrEmpty(mCommandPath), "[Messaging] Message has no CommandPath");
        }
    }
}
