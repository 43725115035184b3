namespace KRlEmpleBD.ServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://valrevia", ConfigurationName="ServiceReference.IKRlEmpleWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKRlEmpleWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_ApplyUpdates", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_GetRecords", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_DataRequest", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_GetProviderNames", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_GetParams", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_RowRequest", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AS_Execute", ReplyAction="http://valrevia/IKRlEmpleWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/ProgramLogin", ReplyAction="http://valrevia/IKRlEmpleWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/Generic", ReplyAction="http://valrevia/IKRlEmpleWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/BuscarFechaServidor", ReplyAction="http://valrevia/IKRlEmpleWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/ActualizarSalidas", ReplyAction="http://valrevia/IKRlEmpleWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/BuscarPathProgramaArreglo", ReplyAction="http://valrevia/IKRlEmpleWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/GenerarRMT", ReplyAction="http://valrevia/IKRlEmpleWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/AsignaEmpresa", ReplyAction="http://valrevia/IKRlEmpleWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/EjecutarSQL", ReplyAction="http://valrevia/IKRlEmpleWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://valrevia/IKRlEmpleWCF/LocalQuery", ReplyAction="http://valrevia/IKRlEmpleWCF/LocalQueryResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int LocalQuery(object[] pDataIn, out object[] pDataOut, out string pStError);
    }
}
