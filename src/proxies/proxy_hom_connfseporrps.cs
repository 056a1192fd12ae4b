// SOAP client of the city's ConsultaNFSePorRPS service (homologation), as a web reference generates it.
namespace plugins.proxy_hom_connfseporrps
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ConsultaNFSePorRPSSoap", Namespace = "http://tempuri.org/")]
    public partial class ConsultaNFSePorRPS : SoapHttpClientProtocol
    {
        /// <summary>
        /// Document-style SOAP: the first argument is sent as the SOAPAction header, and request
        /// and reply bodies use the tempuri namespace.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/mConsultaNFSePorRPS", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mConsultaNFSePorRPS(string xml, string cabecalho)
        {
            // Invoke finds this method's metadata by the name string, so it must match the method;
            // a SOAP fault comes back as a SoapException.
            object[] results = this.Invoke("mConsultaNFSePorRPS", new object[] { xml, cabecalho });
            // The service's return value is the first element of results.
            return ((string)(results[0]));
        }
    }
}
