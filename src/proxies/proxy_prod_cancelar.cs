// SOAP client of the city's CancelamentoNFSe service (production), as a web reference generates it.
namespace plugins.proxy_prod_cancelar
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "CancelamentoNFSeSoap", Namespace = "http://tempuri.org/")]
    public partial class CancelamentoNFSe : SoapHttpClientProtocol
    {
        [SoapDocumentMethod("http://tempuri.org/mCancelamentoNFSe", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mCancelamentoNFSe(string xml, string cabecalho)
        {
            object[] results = this.Invoke("mCancelamentoNFSe", new object[] { xml, cabecalho });
            return ((string)(results[0]));
        }
    }
}
