/*
 * Converts Error values to and from JSON objects with "code", "message" and an optional "detail".
 * Reading goes through a per-call adapter that stores each field as its handler fires and
 * validates only when Result is built. Writing omits "detail" when it is null.
 */
using System;
using Rallevex.Json;

namespace Rallevex.JsonRpc.Client.RpcTypes
{
    internal sealed class ErrorRpcType : IRpcType
    {
        /// <summary>
        /// Lazily created shared instance; the converter keeps no per-instance state, so one
        /// instance serves every read and write.
        /// </summary>
        public static IRpcType Default
        {
            get { return mDefault ?? (mDefault = new ErrorRpcType()); }
        }

        private static IRpcType mDefault;

        public Type Type { get { return typeof(Error); } }

        public object FromJson(ForwardReader reader)
        {
            var adapter = new Adapter();
            JsonHelper.ReadObject(reader, adapter);
            return adapter.Result;
        }

        public void ToJson(JsonWriter writer, object val)
        {
            var err = (Error) val;
            writer.BeginObject();
            writer.WriteName("code");
            writer.Write(err.Code);
            writer.WriteName("message");
            writer.Write(err.Message);
            if (err.Detail != null)
            {
                writer.WriteName("detail");
                writer.Write(err.Detail);
            }
            writer.EndObject();
        }

        public object Pro1DefaultValue
        {
            get { throw new NotSupportedException(); }
        }

        private sealed class Adapter : JsonHelper.IReadObjectAdapter
        {
			private int mCode;
            private string mMessage;
            private string mDetail;

            public Action<ForwardReader> GetHandler(string key)
            {
				switch(key)
				{
					case "code": return OnCode;
					case "message": return OnMessage;
                    case "detail": return OnDetail;
                    // Other keys get no handler.
                    default: return null;
				}
            }

            private int Code
            {
                get
                {
                    // A code of 0 cannot be told apart from an absent field and is rejected the
                    // same way.
                    if (mCode == 0)
                    {
                        throw new JsonRpcException("Error object lack code field");
                    }
                    return mCode;
                }
            }

            private string Message
            {
                get
                {
                    if (mMessage == null)
                    {
                        throw new JsonRpcException("Error object lack measseg field");
                    }
                    return mMessage;
                }
            }

            public Error Result
            {
                // Reading Code and Message here runs their checks, so a missing code or message
                // throws only after the whole object has been read.
                get { return new Error(Code, Message, mDetail); }
            }

            private void OnDetail(ForwardReader r)
            {
                mDetail = (string) r.Value;
            }

            private void OnMessage(ForwardReader r)
            {
                mMessage = (string) r.Value;
            }

            private void OnCode(ForwardReader r)
            {
                // The JSON number arrives as a double and is truncated, e.g. 401.0 becomes 401.
                mCode = (int)(double)r.Value;
            }
        }
    }
}
