/*
 * Base exception for board errors, carrying the numeric status from the board layer and a hint
 * about its cause. Only the three-argument constructor fills ErrorCode and CauseOfError; the
 * others leave them at 0 and null.
 */
using System;
using System.Runtime.Serialization;

namespace HadBoardApi.HadBoardExceptions
{
    [Serializable()]
    public class HadBoardException : Exception
    {

        public HadBoardException() : base() { }

        public HadBoardException(string message) : base(message) { }

        public HadBoardException(string message, int errorcode, string causeOfError)
            : base(message)
        {
            this.ErrorCode = errorcode;
            this.CauseOfError = causeOfError;
        }

        public HadBoardException(string message, System.Exception inner) : base(message, inner) { }

        protected HadBoardException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public long ErrorCode { get; set; }

        public string CauseOfError { get; set; }
    }
}
