// SOAP client of the city's ConsultaNFSePorFaixa service (homologation), as a web reference generates it.
namespace plugins.proxy_hom_connfseporfaixa
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "ConsultaNFSePorFaixaSoap", Namespace = "http://tempuri.org/")]
    public partial class ConsultaNFSePorFaixa : SoapHttpClientProtocol
    {
        /// <summary>
        /// Sends this action as the SOAPAction header. The request wrapper
        /// &lt;mConsultaNFSePorFaixa&gt; and the response are both in the tempuri namespace.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/mConsultaNFSePorFaixa", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mConsultaNFSePorFaixa(string xml, string cabecalho)
        {
            // xml and cabecalho travel as escaped text inside child elements of those names, and
            // results[0] is the returned string.
            object[] results = this.Invoke("mConsultaNFSePorFaixa", new object[] { xml, cabecalho });
            return ((string)(results[0]));
        }
    }
}
