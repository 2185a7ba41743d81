/*
 * These three exception types let callers tell board failures apart by catch clause, and all of
 * them share the error code and cause from HadBoardException. FifoInterface throws
 * BoardConnectionException when no device is found, the selected device is missing, or the board
 * version can't be read. It throws SpiInitRequiredException when the DLL reports SPI_Write not
 * done before SPI_Read, and BoardApiException for failures tied to one native call.
 */
using System;
using System.Runtime.Serialization;

namespace HadBoardApi.HadBoardExceptions
{
    public class BoardApiException : HadBoardException
    {
        public BoardApiException() : base() { }

        public BoardApiException(string message) : base(message) { }

        /// <summary>
        /// FifoInterface uses this form, passing the native status as errorcode so callers can
        /// inspect ErrorCode.
        /// </summary>
        public BoardApiException(string message, int errorcode, string causeOfError)
            : base(message, errorcode, causeOfError) { }

        public BoardApiException(string message, System.Exception inner) : base(message, inner) { }

        protected BoardApiException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public class BoardConnectionException : HadBoardException
    {
        public BoardConnectionException() : base() { }

        public BoardConnectionException(string message) : base(message) { }

        public BoardConnectionException(string message, int errorcode, string causeOfError)
            : base(message, errorcode, causeOfError) { }

        public BoardConnectionException(string message, System.Exception inner)
            : base(message, inner) { }

        protected BoardConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }

    public class SpiInitRequiredException : HadBoardException
    {
        public SpiInitRequiredException() : base() { }

        public SpiInitRequiredException(string message) : base(message) { }

        public SpiInitRequiredException(string message, int errorcode, string causeOfError)
            : base(message, errorcode, causeOfError) { }

        public SpiInitRequiredException(string message, System.Exception inner)
            : base(message, inner) { }

        protected SpiInitRequiredException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }
    }
}
