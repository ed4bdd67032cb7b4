/*
 * Declares a sealed, serializable exception derived from RallevexLibException, with empty, message
 * and message-plus-inner-exception constructors.
 */
namespace Rallevex.Utils {
  using System;
  using System.Runtime.Serialization;
  
  [Serializable]
  public sealed class RuntimeCheckException : RallevexLibException {
    public RuntimeCheckException() {
    }

    public RuntimeCheckException(string message)
        : base(message) {
    }

    public RuntimeCheckException(string message, Exception inner)
        : base(message, inner) {
    }

    /// <summary>
    /// Deserialization constructor that rebuilds the exception from serialized state through the
    /// base class.
    /// </summary>
    private RuntimeCheckException(SerializationInfo info, StreamingContext context)
        : base(info, context) {
    }
  }
}
