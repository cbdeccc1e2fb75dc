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
}
