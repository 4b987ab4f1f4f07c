using System.Configuration;
using System.Messaging;
using System.ServiceModel.MsmqIntegration;

namespace TP_DCL_Application
{
    /// <summary>
    /// Client of IMessageProcessor on System.Messaging: the endpoint name is the appSettings key
    /// that holds the queue path, and each submit sends one message with the body, label and
    /// priority given.
    /// </summary>
    public class MessageProcessorClient : IMessageProcessor
    {
        private MessageQueue queue;

        public MessageProcessorClient(string endpointConfigurationName)
        {
            queue = new MessageQueue(ConfigurationManager.AppSettings[endpointConfigurationName]);
        }

        public void SubmitStringMessage(MsmqMessage<string> msg)
        {
            Message message = new Message(msg.Body);
            message.Label = msg.Label;
            message.Priority = msg.Priority.Value;
            queue.Send(message, MessageQueueTransactionType.Single);
        }

        public void Close()
        {
            queue.Close();
        }
    }
}
