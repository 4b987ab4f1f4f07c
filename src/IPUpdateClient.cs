namespace TP_DCL_Application {
    using System.ServiceModel;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public class IPUpdateClient : System.ServiceModel.ClientBase<IIPUpdateProcessor>, IIPUpdateProcessor {
        
        public IPUpdateClient() {
        }
        
        public IPUpdateClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public IPUpdateClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IPUpdateClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public IPUpdateClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public byte[] ProcessIPUpdate(System.Text.StringBuilder commandToDeviceInfo) {
            return base.Channel.ProcessIPUpdate(commandToDeviceInfo);
        }
        
        public System.Text.StringBuilder ProcessIncomingNotification(string commandToDeviceInfo) {
            return base.Channel.ProcessIncomingNotification(commandToDeviceInfo);
        }
    }
}
