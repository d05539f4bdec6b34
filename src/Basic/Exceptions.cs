using System;
using Siemens.Automation.Basics;
using Siemens.Automation.CommonServices;

namespace Siemens.Automation.TcGateway.Basic
{
    /// <summary>
    /// A failed check of the business logic, named by the feedback id of its message.
    /// </summary>
    public class TcGatewayRecoverableException : RecoverableException
    {
        public TcGatewayRecoverableException()
        {
        }

        public TcGatewayRecoverableException(string feedBackId, MessageCellParameters feedbackMessageCellParameters = null)
            : base(feedBackId)
        {
            FeedBackId = feedBackId;
            FeedbackMessageCellParameters = feedbackMessageCellParameters;
        }

        public string FeedBackId { get; }

        public MessageCellParameters FeedbackMessageCellParameters { get; }
    }

    /// <summary>
    /// The server refused or failed a call.
    /// </summary>
    public class AdapterException : RecoverableException
    {
        public AdapterException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// The server did the call but has something to say about it.
    /// </summary>
    public class AdapterWarning : RecoverableException
    {
        public AdapterWarning(string message)
            : base(message)
        {
        }
    }
}
