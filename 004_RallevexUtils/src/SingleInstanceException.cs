/*
 * Declares a sealed, serializable exception derived directly from Exception, whose only public
 * constructor takes no message.
 */
namespace Rallevex.Utils {
  using System;
  using System.Runtime.Serialization;
  
  [Serializable]
  public sealed class SingleInstanceException : Exception {
    private SingleInstanceException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }

    public SingleInstanceException() {
    }
  }
}
