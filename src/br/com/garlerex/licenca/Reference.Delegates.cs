namespace NFBLibrary.br.com.garlerex.licenca {
    using System.Web.Services;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void GetLicencasMenuFlexCompletedEventHandler(object sender, GetLicencasMenuFlexCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void GetLicencasNFeLibraryCompletedEventHandler(object sender, GetLicencasNFeLibraryCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void GetValidadeLicencaLibrariesCompletedEventHandler(object sender, GetValidadeLicencaLibrariesCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.9032.0")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public delegate void GetValidadeLicencaCompletedEventHandler(object sender, GetValidadeLicencaCompletedEventArgs e);
}
