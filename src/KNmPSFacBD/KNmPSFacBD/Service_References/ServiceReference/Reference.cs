namespace KNmPSFacBD.ServiceReference {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmPSFacWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmPSFacWCF {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmPSFacWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmPSFacWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmPSFacWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmPSFacWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_GetParams", ReplyAction="http://kactus/IKNmPSFacWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmPSFacWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AS_Execute", ReplyAction="http://kactus/IKNmPSFacWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/ProgramLogin", ReplyAction="http://kactus/IKNmPSFacWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/Generic", ReplyAction="http://kactus/IKNmPSFacWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmPSFacWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmPSFacWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmPSFacWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/GenerarRMT", ReplyAction="http://kactus/IKNmPSFacWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmPSFacWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmPSFacWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmPSFacWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
