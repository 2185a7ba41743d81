using System;
using System.Runtime.Serialization;

namespace HadSdpSupport.ProtocolHandlers
{
	/// <summary>
	/// The exception that is thrown when a connection exception occurs.
	/// </summary>
	[Serializable]
	public sealed class ProtocolHandlerConnectException : Exception
	{
		/// <summary>
		/// Initializes a new instance of the ProtocolHandlerConnectException class.
		/// </summary>
		public ProtocolHandlerConnectException() { }

		/// <summary>
		/// Initializes a new instance of the ProtocolHandlerConnectException class with a specified error message.
		/// </summary>
		/// <param name="message">The message that describes the error.</param>
		public ProtocolHandlerConnectException(string message) : base(message) { }

		/// <summary>
		/// Initializes a new instance of the ProtocolHandlerConnectException class with a specified error message and 
		/// a reference to the inner exception that is the cause of this exception.
		/// </summary>
		/// <param name="message">The error message that explains the reason for the exception.</param>
		/// <param name="innerException">The exception that is the cause of the current exception,
		/// or a null reference
		/// if no inner exception is specified.</param>
		public ProtocolHandlerConnectException(string message, Exception innerException) : base(message, innerException) { }

		// This constructor is needed for serialization.
		private ProtocolHandlerConnectException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
