// SOAP client of the city's ConsultaNFSePorFaixa service (production), as a web reference generates it.
namespace plugins.proxy_prod_nfseporfaixa
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ConsultaNFSePorFaixaSoap", Namespace = "http://tempuri.org/")]
    public partial class ConsultaNFSePorFaixa : SoapHttpClientProtocol
    {
        /// <summary>
        /// Same call shape as the homologation proxy; the endpoint reached is whatever Url holds at
        /// the time of the call.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/mConsultaNFSePorFaixa", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mConsultaNFSePorFaixa(string xml, string cabecalho)
        {
            // Invoke throws a SoapException when the service answers with a SOAP fault, and the
            // cast expects the single string result.
            object[] results = this.Invoke("mConsultaNFSePorFaixa", new object[] { xml, cabecalho });
            return ((string)(results[0]));
        }
    }
}
