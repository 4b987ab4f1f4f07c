using System;
using System.Text;
using System.ServiceModel;

namespace TP_DCL_Application
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "3.0.0.0")]
    [ServiceContract(Namespace = "http://PoC_SLS_Service", ConfigurationName = "PoC_DCL_Service.IIPUpdateProcessor")]
    public interface IIPUpdateProcessor
    {
        /// Service method that takes a IPAddress packet and Updates
        /// IP Database
        [OperationContract(Action = "http://PoC_SLS_Service/ISLSReceivingService/ProcessIPUpdate", ReplyAction = "http://PoC_SLS_Service/ISLSReceivingService/ProcessIPUpdateResponse")]
        byte[] ProcessIPUpdate(StringBuilder IPPacket);

        [OperationContract(Action = "http://PoC_SLS_Service/ISLSReceivingService/ProcessIncomingNotification", ReplyAction = "http://PoC_SLS_Service/ISLSReceivingService/ProcessIncomingNotificationResponse")]
        StringBuilder ProcessIncomingNotification(string commandToDeviceInfo);
    };
}
