/*
 * Declares a one-way service contract for queued MSMQ messages with a string body; its Action "*"
 * lets the operation take messages of any action.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.MsmqIntegration;

namespace TP_DCL_Application
{
    [ServiceContract(Namespace = "http://TP_DCL_Application")]
    public interface IMessageProcessor
    {
        /// Service method that takes a string message.
        [OperationContract(IsOneWay = true, Action = "*")]
        void SubmitStringMessage(MsmqMessage<string> msg);
    }
}
