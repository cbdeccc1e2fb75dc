namespace AutomationMachine.AppStore.AppStoreServiceReference {
    using System.Runtime.Serialization;
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="Service", ConfigurationName="AppStoreServiceReference.IWcfService")]
    public interface IWcfService {
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/InvokePackagePlugin", ReplyAction="Service/IWcfService/InvokePackagePluginResponse")]
        AutomationMachine.AppStore.AppStoreServiceReference.PluginInvocationResult InvokePackagePlugin(string userName, System.Guid packageId, System.Guid pluginId);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/InvokePackagePlugin", ReplyAction="Service/IWcfService/InvokePackagePluginResponse")]
        System.Threading.Tasks.Task<AutomationMachine.AppStore.AppStoreServiceReference.PluginInvocationResult> InvokePackagePluginAsync(string userName, System.Guid packageId, System.Guid pluginId);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/TestFunction", ReplyAction="Service/IWcfService/TestFunctionResponse")]
        string TestFunction(string testMsg);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/TestFunction", ReplyAction="Service/IWcfService/TestFunctionResponse")]
        System.Threading.Tasks.Task<string> TestFunctionAsync(string testMsg);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/ResetPackageRegistry", ReplyAction="Service/IWcfService/ResetPackageRegistryResponse")]
        void ResetPackageRegistry(System.Guid packageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/ResetPackageRegistry", ReplyAction="Service/IWcfService/ResetPackageRegistryResponse")]
        System.Threading.Tasks.Task ResetPackageRegistryAsync(System.Guid packageId);
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/UpdateAmCache", ReplyAction="Service/IWcfService/UpdateAmCacheResponse")]
        bool UpdateAmCache();
        
        [System.ServiceModel.OperationContractAttribute(Action="Service/IWcfService/UpdateAmCache", ReplyAction="Service/IWcfService/UpdateAmCacheResponse")]
        System.Threading.Tasks.Task<bool> UpdateAmCacheAsync();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PluginStatus", Namespace="http://schemas.datacontract.org/2004/07/AppStoreService")]
    public enum PluginStatus : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Unknown = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Disabled = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Processing = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Completed = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Error = 4,
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="PluginInvocationResult", Namespace="http://schemas.datacontract.org/2004/07/AppStoreService")]
    [System.SerializableAttribute()]
    public partial class PluginInvocationResult : object, System.Runtime.Serialization.IExtensibleDataObject {
        
        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private AutomationMachine.AppStore.AppStoreServiceReference.PluginStatus StatusField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AutomationMachine.AppStore.AppStoreServiceReference.PluginStatus Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface IWcfServiceChannel : AutomationMachine.AppStore.AppStoreServiceReference.IWcfService, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public partial class WcfServiceClient : System.ServiceModel.ClientBase<AutomationMachine.AppStore.AppStoreServiceReference.IWcfService>, AutomationMachine.AppStore.AppStoreServiceReference.IWcfService {
        
        public WcfServiceClient() {
        }
        
        public WcfServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public WcfServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WcfServiceClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public WcfServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public AutomationMachine.AppStore.AppStoreServiceReference.PluginInvocationResult InvokePackagePlugin(string userName, System.Guid packageId, System.Guid pluginId) {
            return base.Channel.InvokePackagePlugin(userName, packageId, pluginId);
        }
        
        public System.Threading.Tasks.Task<AutomationMachine.AppStore.AppStoreServiceReference.PluginInvocationResult> InvokePackagePluginAsync(string userName, System.Guid packageId, System.Guid pluginId) {
            return base.Channel.InvokePackagePluginAsync(userName, packageId, pluginId);
        }
        
        public string TestFunction(string testMsg) {
            return base.Channel.TestFunction(testMsg);
        }
        
        public System.Threading.Tasks.Task<string> TestFunctionAsync(string testMsg) {
            return base.Channel.TestFunctionAsync(testMsg);
        }
        
        public void ResetPackageRegistry(System.Guid packageId) {
            base.Channel.ResetPackageRegistry(packageId);
        }
        
        public System.Threading.Tasks.Task ResetPackageRegistryAsync(System.Guid packageId) {
            return base.Channel.ResetPackageRegistryAsync(packageId);
        }
        
        public bool UpdateAmCache() {
            return base.Channel.UpdateAmCache();
        }
        
        public System.Threading.Tasks.Task<bool> UpdateAmCacheAsync() {
            return base.Channel.UpdateAmCacheAsync();
        }
    }
}
