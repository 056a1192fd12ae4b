// SOAP client of the city's ConsultaLoteRPS service (production), as a web reference generates it.
namespace plugins.proxy_prod_conloterps
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ConsultaLoteRPSSoap", Namespace = "http://tempuri.org/")]
    public partial class ConsultaLoteRPS : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/mConsultaLoteRPS", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mConsultaLoteRPS(string xml, string cabecalho)
        {
            object[] results = this.Invoke("mConsultaLoteRPS", new object[] { xml, cabecalho });
            return ((string)(results[0]));
        }
    }
}
