// SOAP client of the city's EnvioLoteRPSSincrono service (production), as a web reference generates it.
namespace plugins.proxy_prod_envio
{
    using System.Web.Services;
    using System.Web.Services.Protocols;

    [WebServiceBinding(Name = "EnvioLoteRPSSincronoSoap", Namespace = "http://tempuri.org/")]
    public partial class EnvioLoteRPSSincrono : SoapHttpClientProtocol
    {
        /// <summary>
        /// The first argument becomes the SOAPAction header, and request and reply are wrapped in
        /// tempuri elements, document style.
        /// </summary>
        [SoapDocumentMethod("http://tempuri.org/mEnvioLoteRPSSincrono", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/")]
        public string mEnvioLoteRPSSincrono(string xml, string cabecalho)
        {
            // The name string must match this method for Invoke to find its metadata; the two
            // strings are sent in this order.
            object[] results = this.Invoke("mEnvioLoteRPSSincrono", new object[] { xml, cabecalho });
            // results[0] is the reply's return value as a string.
            return ((string)(results[0]));
        }
    }
}
