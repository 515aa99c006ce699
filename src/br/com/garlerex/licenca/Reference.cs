namespace NFBLibrary.br.com.garlerex.licenca {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ControleLicencasWSSoapBinding", Namespace="http://tempuri.org/")]
    public partial class ControleLicencasWS : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GetValidadeLicencaOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicencasNFeLibraryOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetLicencasMenuFlexOperationCompleted;
        
        private System.Threading.SendOrPostCallback GetValidadeLicencaLibrariesOperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;
        
        /// <remarks/>
        public ControleLicencasWS() {
            this.Url = global::NFBLibrary.Properties.Settings.Default.NFBLibrary_br_com_garlerex_licenca_ControleLicencasWS;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }
        
        /// <remarks/>
        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }
        
        /// <remarks/>
        public event GetValidadeLicencaCompletedEventHandler GetValidadeLicencaCompleted;
        
        /// <remarks/>
        public event GetLicencasNFeLibraryCompletedEventHandler GetLicencasNFeLibraryCompleted;
        
        /// <remarks/>
        public event GetLicencasMenuFlexCompletedEventHandler GetLicencasMenuFlexCompleted;
        
        /// <remarks/>
        public event GetValidadeLicencaLibrariesCompletedEventHandler GetValidadeLicencaLibrariesCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetValidadeLicenca(int iCdProduto, string sCNPJ) {
            object[] results = this.Invoke("GetValidadeLicenca", new object[] {
                        iCdProduto,
                        sCNPJ});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetValidadeLicencaAsync(int iCdProduto, string sCNPJ) {
            this.GetValidadeLicencaAsync(iCdProduto, sCNPJ, null);
        }
        
        /// <remarks/>
        public void GetValidadeLicencaAsync(int iCdProduto, string sCNPJ, object userState) {
            if ((this.GetValidadeLicencaOperationCompleted == null)) {
                this.GetValidadeLicencaOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetValidadeLicencaOperationCompleted);
            }
            this.InvokeAsync("GetValidadeLicenca", new object[] {
                        iCdProduto,
                        sCNPJ}, this.GetValidadeLicencaOperationCompleted, userState);
        }
        
        private void OnGetValidadeLicencaOperationCompleted(object arg) {
            if ((this.GetValidadeLicencaCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetValidadeLicencaCompleted(this, new GetValidadeLicencaCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Runtime.InteropServices.ComVisibleAttribute(false)]
        public tRespostaConsultaLicencaNFeLibrary GetLicencasNFeLibrary(string sUsuario, string sSenha) {
            object[] results = this.Invoke("GetLicencasNFeLibrary", new object[] {
                        sUsuario,
                        sSenha});
            return ((tRespostaConsultaLicencaNFeLibrary)(results[0]));
        }
        
        /// <remarks/>
        public void GetLicencasNFeLibraryAsync(string sUsuario, string sSenha) {
            this.GetLicencasNFeLibraryAsync(sUsuario, sSenha, null);
        }
        
        /// <remarks/>
        public void GetLicencasNFeLibraryAsync(string sUsuario, string sSenha, object userState) {
            if ((this.GetLicencasNFeLibraryOperationCompleted == null)) {
                this.GetLicencasNFeLibraryOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicencasNFeLibraryOperationCompleted);
            }
            this.InvokeAsync("GetLicencasNFeLibrary", new object[] {
                        sUsuario,
                        sSenha}, this.GetLicencasNFeLibraryOperationCompleted, userState);
        }
        
        private void OnGetLicencasNFeLibraryOperationCompleted(object arg) {
            if ((this.GetLicencasNFeLibraryCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicencasNFeLibraryCompleted(this, new GetLicencasNFeLibraryCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public tRespostaConsultaLicencaNFeLibrary GetLicencasMenuFlex(string sUsuario, string sSenha) {
            object[] results = this.Invoke("GetLicencasMenuFlex", new object[] {
                        sUsuario,
                        sSenha});
            return ((tRespostaConsultaLicencaNFeLibrary)(results[0]));
        }
        
        /// <remarks/>
        public void GetLicencasMenuFlexAsync(string sUsuario, string sSenha) {
            this.GetLicencasMenuFlexAsync(sUsuario, sSenha, null);
        }
        
        /// <remarks/>
        public void GetLicencasMenuFlexAsync(string sUsuario, string sSenha, object userState) {
            if ((this.GetLicencasMenuFlexOperationCompleted == null)) {
                this.GetLicencasMenuFlexOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetLicencasMenuFlexOperationCompleted);
            }
            this.InvokeAsync("GetLicencasMenuFlex", new object[] {
                        sUsuario,
                        sSenha}, this.GetLicencasMenuFlexOperationCompleted, userState);
        }
        
        private void OnGetLicencasMenuFlexOperationCompleted(object arg) {
            if ((this.GetLicencasMenuFlexCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetLicencasMenuFlexCompleted(this, new GetLicencasMenuFlexCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string GetValidadeLicencaLibraries(string sLicenca, string sCNPJCPF, int iCodGrupoProd) {
            object[] results = this.Invoke("GetValidadeLicencaLibraries", new object[] {
                        sLicenca,
                        sCNPJCPF,
                        iCodGrupoProd});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void GetValidadeLicencaLibrariesAsync(string sLicenca, string sCNPJCPF, int iCodGrupoProd) {
            this.GetValidadeLicencaLibrariesAsync(sLicenca, sCNPJCPF, iCodGrupoProd, null);
        }
        
        /// <remarks/>
        public void GetValidadeLicencaLibrariesAsync(string sLicenca, string sCNPJCPF, int iCodGrupoProd, object userState) {
            if ((this.GetValidadeLicencaLibrariesOperationCompleted == null)) {
                this.GetValidadeLicencaLibrariesOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGetValidadeLicencaLibrariesOperationCompleted);
            }
            this.InvokeAsync("GetValidadeLicencaLibraries", new object[] {
                        sLicenca,
                        sCNPJCPF,
                        iCodGrupoProd}, this.GetValidadeLicencaLibrariesOperationCompleted, userState);
        }
        
        private void OnGetValidadeLicencaLibrariesOperationCompleted(object arg) {
            if ((this.GetValidadeLicencaLibrariesCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GetValidadeLicencaLibrariesCompleted(this, new GetValidadeLicencaLibrariesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class tRespostaConsultaLicencaNFeLibrary {
        
        private string sRespostaField;
        
        private tLicencaNFeLibrary[] vtLicencasField;
        
        /// <remarks/>
        public string sResposta {
            get {
                return this.sRespostaField;
            }
            set {
                this.sRespostaField = value;
            }
        }
        
        /// <remarks/>
        public tLicencaNFeLibrary[] vtLicencas {
            get {
                return this.vtLicencasField;
            }
            set {
                this.vtLicencasField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.9032.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class tLicencaNFeLibrary {
        
        private int iSerialField;
        
        private System.DateTime dLicencaField;
        
        private System.DateTime dUltimaRenovacaoField;
        
        private string sEdicaoField;
        
        private string sEmpresaField;
        
        private string sContatoField;
        
        private string sEmailContatoField;
        
        private string sSituacaoField;
        
        /// <remarks/>
        public int iSerial {
            get {
                return this.iSerialField;
            }
            set {
                this.iSerialField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dLicenca {
            get {
                return this.dLicencaField;
            }
            set {
                this.dLicencaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(DataType="date")]
        public System.DateTime dUltimaRenovacao {
            get {
                return this.dUltimaRenovacaoField;
            }
            set {
                this.dUltimaRenovacaoField = value;
            }
        }
        
        /// <remarks/>
        public string sEdicao {
            get {
                return this.sEdicaoField;
            }
            set {
                this.sEdicaoField = value;
            }
        }
        
        /// <remarks/>
        public string sEmpresa {
            get {
                return this.sEmpresaField;
            }
            set {
                this.sEmpresaField = value;
            }
        }
        
        /// <remarks/>
        public string sContato {
            get {
                return this.sContatoField;
            }
            set {
                this.sContatoField = value;
            }
        }
        
        /// <remarks/>
        public string sEmailContato {
            get {
                return this.sEmailContatoField;
            }
            set {
                this.sEmailContatoField = value;
            }
        }
        
        /// <remarks/>
        public string sSituacao {
            get {
                return this.sSituacaoField;
            }
            set {
                this.sSituacaoField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class GetValidadeLicencaCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetValidadeLicencaCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class GetLicencasNFeLibraryCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLicencasNFeLibraryCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public tRespostaConsultaLicencaNFeLibrary Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((tRespostaConsultaLicencaNFeLibrary)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class GetLicencasMenuFlexCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetLicencasMenuFlexCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public tRespostaConsultaLicencaNFeLibrary Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((tRespostaConsultaLicencaNFeLibrary)(this.results[0]));
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public partial class GetValidadeLicencaLibrariesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal GetValidadeLicencaLibrariesCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        /// <remarks/>
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
