/*
 * A parse error that carries the script Location and appends the location's text to the message.
 * The serialization constructor and GetObjectData store the location under the "Location" key, so
 * it survives a serialization round trip.
 */
using System;
using System.Runtime.Serialization;

namespace Rallevex.EnterpriseServices.SimpleScript {
    [Serializable]
    public class SyntaxException : SimpleScriptException {
        private readonly Location mLocation;

        public SyntaxException(ErrorCode errCode, string msg, Location location) : base(errCode, msg + location) {
            mLocation = location;
        }

        protected SyntaxException(SerializationInfo info, StreamingContext context) : base(info, context) {
            mLocation = (Location)info.GetValue("Location", typeof(Location));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("Location", Location);
        }

        public Location Location => mLocation;
    }
}
