/*
 * Exception type that adds nothing to Exception; its three constructors forward the message and
 * inner exception.
 */
using System;

namespace GameServer {
  public class InvalidCommandException : Exception {
    public InvalidCommandException() { }
    public InvalidCommandException(string message) : base(message) { }
    public InvalidCommandException(string message, Exception inner) : base(message, inner) { }
  }
}
