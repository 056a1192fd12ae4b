using System;
using System.Text;
using System.Net;
using System.Security;
using System.Xml;
using nfsecomum;
using nfsetipos;
using System.Xml.Serialization;
using System.IO;
using Funcoes;

namespace plugins
{
    public class plugin_tecnos_novaprata : IPluginSolucao
    {
        /// <summary>
        /// Written only into the log line at the start of each operation, so logs show which plugin
        /// build handled a call.
        /// </summary>
        private const string VERSAO = "v1.0.0 06/01/2016";
        /// <summary>
        /// Schema namespace handed to ValidadorXml.ValidaXML with "nfse_tecnos.xsd"; the responses
        /// built by hand below write the same URI as a literal instead of using this constant.
        /// </summary>
        private const string NAMESPACE = "http://www.abrasf.org.br/nfse.xsd";
        /// <summary>
        /// Sent as the second argument of every web-service call; its versaoDados matches the
        /// versao="20.01" attribute that ConverteEnviarLoteRpsEnvio writes on LoteRps.
        /// </summary>
        private const string CABECALHO = "<?xml version=\"1.0\" encoding=\"utf-8\"?><cabecalho xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" versao=\"20.01\" xmlns=\"http://www.nfse-tecnos.com.br/nfse.xsd\"><versaoDados>20.01</versaoDados></cabecalho>";

        #region IPluginSolucao Members

        /// <summary>
        /// Fills both addresses without a port or path; each operation appends its own port and
        /// .asmx endpoint to the url it receives.
        /// </summary>
        public void RetornaURLs(ref string producao, ref string homologacao)
        {
            producao = "http://novaprata.nfse-tecnos.com.br";
            homologacao = "http://homologaprata.nfse-tecnos.com.br";
        }

        /// <summary>
        /// Normalises an RPS number before it is sent. A trimmed value longer than 11 characters
        /// loses its first 4 characters and is re-parsed to drop leading zeros, for example
        /// "201500000123" gives "00000123", then 123. An empty string gives "0". The final
        /// int.Parse throws on values that do not fit an int.
        /// </summary>
        public string retornaNumeroNfse(string numeroNfse) {

            int n = 0;
            if (numeroNfse.Trim().Length > 11)
                numeroNfse = long.Parse(numeroNfse.Substring(4)).ToString();

            if (numeroNfse != null && numeroNfse != "")
                n = int.Parse(numeroNfse);

            return n.ToString();
        }

        /// <summary>
        /// Certificate callback installed for https URLs: it logs the server certificate name and
        /// accepts the connection only when SslPolicyErrors reports no error at all.
        /// </summary>
        private static bool ValidaCertificado(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate,
                                             System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            Log.WriteLine("Validando certificado: " + certificate.GetName());
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// Sends a single-RPS lot synchronously. The request text comes from
        /// ConverteEnviarLoteRpsEnvio and is signed when a certificate is given. The reply becomes
        /// either a NumeroLote/DataRecebimento/Protocolo response or a list of return messages.
        /// </summary>
        public void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroEnviarLoteRps " + VERSAO);
            string xml = ConverteEnviarLoteRpsEnvio(envio);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            if (certificado != null)
            {
                // Signs the InfDeclaracaoPrestacaoServico element through its Id attribute, which
                // ConverteEnviarLoteRpsEnvio filled with Id_RPS; without a certificate the
                // document is sent unsigned.
                AssinadorXml.AssinaXML(certificado, "InfDeclaracaoPrestacaoServico", "Id", null, ref doc);
            }
            // Re-reads the text from the DOM so the signature element is included; when nothing
            // was signed this is just the parsed request serialised again.
            xml = doc.OuterXml;
            Log.WriteLine("ENVIO assinado\r\n" + xml);

            // Both proxies are always created and pointed at the same address; only the one chosen
            // by Ambiente below is actually called.
            proxy_hom_envio.EnvioLoteRPSSincrono enviarHom = new proxy_hom_envio.EnvioLoteRPSSincrono();
            proxy_prod_envio.EnvioLoteRPSSincrono enviarProd = new proxy_prod_envio.EnvioLoteRPSSincrono();

            enviarProd.Url = url + ":9091/EnvioLoteRPSSincrono.asmx";
            enviarHom.Url = url + ":9091/EnvioLoteRPSSincrono.asmx";

            Log.WriteLine("url_HOM:" + enviarHom.Url);
            Log.WriteLine("url:" + enviarProd.Url);
            // These are static, process-wide settings: they turn off the Expect: 100-continue
            // handshake and allow TLS 1.0 to 1.2 for every later request in the process, not just
            // this one.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;


            // The validation callback and the client certificate are attached only for https URLs;
            // a plain http url sends without either.
            if (url.StartsWith("https"))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidaCertificado);
                enviarProd.ClientCertificates.Add(certificado);
                enviarHom.ClientCertificates.Add(certificado);
            }
            string retorno = "";
            // Only the exact lowercase "p" selects production; any other value, including "P",
            // goes to homologation. A null Ambiente throws here, before the try block.
            if (envio.Ambiente.Equals("p"))
                retorno = enviarProd.mEnvioLoteRPSSincrono(xml, CABECALHO);
            else
                retorno = enviarHom.mEnvioLoteRPSSincrono(xml, CABECALHO);

            Log.WriteLine("RESPOSTA\r\n" + retorno);

            XmlDocument respostaXML = new XmlDocument();
            XmlNodeList protocolo = null;
            XmlNodeList numLote = null;
            XmlNodeList dataReceb = null;
            XmlNodeList mensagemRetorno = null;

            try
            {
                respostaXML.LoadXml(retorno);
                // The "*" namespace argument matches these elements whatever namespace the reply
                // uses.
                protocolo = respostaXML.GetElementsByTagName("Protocolo", "*");
                numLote = respostaXML.GetElementsByTagName("NumeroLote", "*");
                dataReceb = respostaXML.GetElementsByTagName("DataRecebimento", "*");

                mensagemRetorno = respostaXML.GetElementsByTagName("MensagemRetorno", "*");

                // A Protocolo element means the lot was accepted. When the reply has neither
                // Protocolo nor MensagemRetorno, no branch runs and resposta keeps the value the
                // caller passed in.
                if (protocolo != null && protocolo.Count > 0)
                {
                    // Takes the first NumeroLote and DataRecebimento as well; if either is
                    // missing, the index throws and the catch below produces the E99 response
                    // instead.
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><NumeroLote>" + numLote[0].InnerText +
                        "</NumeroLote><DataRecebimento>" + dataReceb[0].InnerText + "</DataRecebimento><Protocolo>" + protocolo[0].InnerText + "</Protocolo></EnviarLoteRpsResposta>";

                }
                else if (mensagemRetorno != null && mensagemRetorno.Count > 0)
                {
                    retorno = "";
                    // Reads children by position: child 0 is taken as Codigo, child 1 as Mensagem,
                    // and the optional child 2 as Correcao (empty when absent). A node with fewer
                    // than two children throws into the catch.
                    foreach (XmlNode node in mensagemRetorno)
                    {
                        retorno = retorno + "<MensagemRetorno><Codigo>" + node.ChildNodes.Item(0).InnerText +
                            "</Codigo><Mensagem>" + node.ChildNodes.Item(1).InnerText +
                            "</Mensagem><Correcao>" + (node.ChildNodes.Item(2) != null ? node.ChildNodes.Item(2).InnerText : "") + "</Correcao></MensagemRetorno>";

                    }
                    resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                        retorno + "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                // Every exception from parsing or rebuilding the reply ends here and is logged
                // with its full text; network errors from the call above are outside the try and
                // propagate to the caller.
                Log.WriteLine("Nota com erro 2: catch " + ex);
                // Fixed error reply with code E99, so the caller always receives well-formed XML
                // of the expected root type when the reply cannot be interpreted.
                resposta = "<EnviarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                    "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_tecno_estrela</Mensagem>" +
                    "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>" +
                    "</ListaMensagemRetorno></EnviarLoteRpsResposta>";
            }

        }

        /// <summary>
        /// Not supported by this service: resposta is set to whatever
        /// Rotinas.OperacaoNaoImplementada returns, and tentativas and intervalo are never read.
        /// </summary>
        public void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroEnviarLoteRpsSincrono " + VERSAO);
            resposta = Rotinas.OperacaoNaoImplementada("EnviarLoteRpsSincrono");
        }

        /// <summary>
        /// Queries a lot by protocol number. The serialised request is validated, enriched with the
        /// provider's RazaoSocial, and posted. Found notes are assembled by
        /// FunGenericas.MontaCompNfse with Situacao 4; otherwise return messages are given with
        /// Situacao 3.
        /// </summary>
        public void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroConsultarLoteRps " + VERSAO);

            nfse_tecnos.ConsultarLoteRpsEnvio consultar = ConverteConsultarLoteRpsEnvio(envio);
            // 512000 is only the initial buffer capacity; stream.Length afterwards is the number
            // of bytes the serializer actually wrote, and that is what gets copied out.
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_tecnos.ConsultarLoteRpsEnvio));
            serializer.Serialize(stream, consultar);
            stream.Seek(0, SeekOrigin.Begin);

            // The whole serialised request is copied into one array sized by Length, and the cast
            // assumes the request stays under int.MaxValue bytes.
            Byte[] bytes = new Byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            string xml = System.Text.Encoding.UTF8.GetString(bytes);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            // Validation runs on the DOM built before the RazaoSocial insertion below, so the
            // element added afterwards is never checked against the schema.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_tecnos.xsd", doc);

            // The text placed in RazaoSocial comes from FunGenericas.CarregaTagIntegrador_nfse,
            // keyed by the provider's CPF/CNPJ and the literal "chave".
            String razaoSocialPrestador = FunGenericas.CarregaTagIntegrador_nfse(envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item, "chave");
            Log.WriteLine("razaoSocialPrestador:" + razaoSocialPrestador);
            // Plain text replacement: a RazaoSocial element is inserted after every closing
            // CpfCnpj tag in the string. The value is not escaped, so it must not contain XML
            // markup characters.
            xml = xml.Replace("</CpfCnpj>", "</CpfCnpj>\r    <RazaoSocial>" + razaoSocialPrestador + "</RazaoSocial>");

            Log.WriteLine("ENVIO convertido2\r\n" + xml);

            proxy_hom_conloterps.ConsultaLoteRPS enviarHom = new proxy_hom_conloterps.ConsultaLoteRPS();
            proxy_prod_conloterps.ConsultaLoteRPS enviarProd = new proxy_prod_conloterps.ConsultaLoteRPS();

            // Lot queries use port 9097.
            enviarProd.Url = url + ":9097/ConsultaLoteRPS.asmx";
            enviarHom.Url = url + ":9097/ConsultaLoteRPS.asmx";

            string retorno = "";
            if (envio.Ambiente.Equals("p"))
                retorno = enviarProd.mConsultaLoteRPS(xml, CABECALHO);
            else
                retorno = enviarHom.mConsultaLoteRPS(xml, CABECALHO);

            Log.WriteLine("RESPOSTA\r\n" + retorno);

            // Removes runs of 1 to 21 spaces between a closing '>' and the next '<', for example
            // ">   <" becomes "><". Longer runs are only partly shortened, and tabs or line breaks
            // are left untouched.
            retorno = retorno.Replace("> <", "><").Replace(">  <", "><").Replace(">   <", "><").Replace(">    <", "><").Replace(">     <", "><").Replace(">      <", "><").Replace(">       <", "><")
                .Replace(">        <", "><").Replace(">         <", "><").Replace(">          <", "><").Replace(">           <", "><").Replace(">            <", "><").Replace(">             <", "><")
                .Replace(">              <", "><").Replace(">               <", "><").Replace(">                <", "><").Replace(">                 <", "><").Replace(">                  <", "><").Replace(">                   <", "><")
                .Replace(">                    <", "><").Replace(">                     <", "><");

            // Drops a midnight time part from DataEmissao (only when Status directly follows it)
            // and from Competencia, so "2020-05-01T00:00:00</Competencia>" becomes
            // "2020-05-01</Competencia>".
            retorno = retorno.Replace("T00:00:00</DataEmissao><Status>", "</DataEmissao><Status>").Replace("T00:00:00</Competencia>", "</Competencia>");

            // Every Situacao value of 1 in the reply is rewritten to 3 before parsing; other
            // values pass through unchanged.
            retorno = retorno.Replace("<Situacao>1</Situacao>", "<Situacao>3</Situacao>");
            Log.WriteLine("RESPOSTA\r\n" + retorno);


            try
            {
                XmlDocument respostaXML = new XmlDocument();
                XmlNodeList numNota = null;

                respostaXML.LoadXml(retorno);

                // The presence of any Numero element, in any namespace, is taken as meaning that
                // notes were returned.
                numNota = respostaXML.GetElementsByTagName("Numero", "*");

                if (numNota != null && numNota.Count > 0)
                {
                    // Situacao is fixed at 4 in this branch, whatever the reply contained; the
                    // note list itself comes from FunGenericas.MontaCompNfse applied to the whole
                    // normalised reply.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>4</Situacao><ListaNfse>" +
                    FunGenericas.MontaCompNfse(retorno, envio.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item) + "</ListaNfse></ConsultarLoteRpsResposta>";
                }
                else
                {
                    // With no Numero element the reply is treated as an error list: Situacao is
                    // fixed at 3, and an empty list results when no MensagemRetorno exists either.
                    XmlNodeList mensagemRetorno = respostaXML.GetElementsByTagName("MensagemRetorno", "*");
                    retorno = "";
                    foreach (XmlNode node in mensagemRetorno)
                    {
                        retorno = retorno + "<MensagemRetorno><Codigo>" + node.ChildNodes.Item(0).InnerText +
                            "</Codigo><Mensagem>" + node.ChildNodes.Item(1).InnerText +
                            "</Mensagem><Correcao>" + (node.ChildNodes.Item(2) != null ? node.ChildNodes.Item(2).InnerText : "") + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>3</Situacao><ListaMensagemRetorno>" +
                        retorno + "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch " + ex);
                // The exception reply for this operation carries Situacao 1, unlike the 3 and 4
                // used on the other two paths.
                resposta = "<ConsultarLoteRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><Situacao>1</Situacao><ListaMensagemRetorno>" +
                    "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_tecno_estrela</Mensagem>" +
                    "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>" +
                    "</ListaMensagemRetorno></ConsultarLoteRpsResposta>";
            }
        }

        /// <summary>
        /// Looks up the note issued for one RPS. The request is built by
        /// ConverteConsultarNfseRpsEnvio, validated, enriched with RazaoSocial in the same way as
        /// the lot query, and sent. The reply goes through the same whitespace and date
        /// normalisation but without the Situacao rewrite.
        /// </summary>
        public void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroConsultarNfseRps " + VERSAO);

            // The RPS number is normalised by this class's retornaNumeroNfse while the request is
            // being built, before it is serialised.
            nfse_tecnos.ConsultarNfseRpsEnvio consultar = ConverteConsultarNfseRpsEnvio(envio);
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_tecnos.ConsultarNfseRpsEnvio));
            serializer.Serialize(stream, consultar);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] bytes = new Byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            string xml = System.Text.Encoding.UTF8.GetString(bytes);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_tecnos.xsd", doc);

            String razaoSocialPrestador = FunGenericas.CarregaTagIntegrador_nfse(envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item, "chave");
            Log.WriteLine("razaoSocialPrestador:" + razaoSocialPrestador);
            // Same unescaped RazaoSocial insertion after each closing CpfCnpj tag as in
            // BeltaroConsultarLoteRps, and again added after schema validation.
            xml = xml.Replace("</CpfCnpj>", "</CpfCnpj>\r    <RazaoSocial>" + razaoSocialPrestador + "</RazaoSocial>");

            Log.WriteLine("ENVIO convertido2\r\n" + xml);

            proxy_hom_connfseporrps.ConsultaNFSePorRPS enviarHom = new proxy_hom_connfseporrps.ConsultaNFSePorRPS();
            proxy_prod_connfseporrps.ConsultaNFSePorRPS enviarProd = new proxy_prod_connfseporrps.ConsultaNFSePorRPS();

            // RPS queries use port 9095.
            enviarProd.Url = url + ":9095/ConsultaNFSePorRPS.asmx";
            enviarHom.Url = url + ":9095/ConsultaNFSePorRPS.asmx";

            // Unlike the lot query, this operation attaches the callback and client certificate
            // for https. It relies on the TLS and Expect100 settings left by earlier calls in the
            // process.
            if (url.StartsWith("https"))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidaCertificado);
                enviarProd.ClientCertificates.Add(certificado);
                enviarHom.ClientCertificates.Add(certificado);
            }
            string retorno = "";
            if (envio.Ambiente.Equals("p"))
                retorno = enviarProd.mConsultaNFSePorRPS(xml, CABECALHO);
            else
                retorno = enviarHom.mConsultaNFSePorRPS(xml, CABECALHO);

            // Same collapse of 1 to 21 spaces between tags as in BeltaroConsultarLoteRps.
            retorno = retorno.Replace("> <", "><").Replace(">  <", "><").Replace(">   <", "><").Replace(">    <", "><").Replace(">     <", "><").Replace(">      <", "><").Replace(">       <", "><")
                .Replace(">        <", "><").Replace(">         <", "><").Replace(">          <", "><").Replace(">           <", "><").Replace(">            <", "><").Replace(">             <", "><")
                .Replace(">              <", "><").Replace(">               <", "><").Replace(">                <", "><").Replace(">                 <", "><").Replace(">                  <", "><").Replace(">                   <", "><")
                .Replace(">                    <", "><").Replace(">                     <", "><");

            retorno = retorno.Replace("T00:00:00</DataEmissao><Status>", "</DataEmissao><Status>").Replace("T00:00:00</Competencia>", "</Competencia>");

            Log.WriteLine("RESPOSTA\r\n" + retorno);


            try
            {
                XmlDocument respostaXML = new XmlDocument();
                XmlNodeList numNota = null;

                respostaXML.LoadXml(retorno);

                numNota = respostaXML.GetElementsByTagName("Numero", "*");

                if (numNota != null && numNota.Count > 0)
                {
                    // The MontaCompNfse output is placed straight under the root, with no Situacao
                    // or ListaNfse wrapper.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        FunGenericas.MontaCompNfse(retorno, envio.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item) + "</ConsultarNfseRpsResposta>";
                }
                else
                {
                    XmlNodeList mensagemRetorno = respostaXML.GetElementsByTagName("MensagemRetorno", "*");
                    retorno = "";
                    foreach (XmlNode node in mensagemRetorno)
                    {
                        retorno = retorno + "<MensagemRetorno><Codigo>" + node.ChildNodes.Item(0).InnerText +
                            "</Codigo><Mensagem>" + node.ChildNodes.Item(1).InnerText +
                            "</Mensagem><Correcao>" + (node.ChildNodes.Item(2) != null ? node.ChildNodes.Item(2).InnerText : "") + "</Correcao></MensagemRetorno>";
                    }
                    // Error replies for this operation have no Situacao element, and the list is
                    // empty when the reply holds no MensagemRetorno.
                    resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                        retorno + "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";

                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch " + ex);
                resposta = "<ConsultarNfseRpsResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                    "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_tecno_estrela</Mensagem>" +
                    "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>" +
                    "</ListaMensagemRetorno></ConsultarNfseRpsResposta>";

            }

        }

        /// <summary>
        /// Queries a single note by number, using the range request with the same start and end
        /// number. Unlike the two other queries, no RazaoSocial is inserted; the reply handling
        /// matches BeltaroConsultarNfseRps.
        /// </summary>
        public void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroConsultarNfse " + VERSAO);

            // The number sent is chosen inside ConverteConsultarNfseEnvio according to the
            // provider's parameter.
            nfse_tecnos.ConsultarNfseFaixaEnvio consultar = ConverteConsultarNfseEnvio(envio);
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_tecnos.ConsultarNfseFaixaEnvio));
            serializer.Serialize(stream, consultar);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] bytes = new Byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            string xml = System.Text.Encoding.UTF8.GetString(bytes);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            ValidadorXml.ValidaXML(NAMESPACE, "nfse_tecnos.xsd", doc);

            proxy_hom_connfseporfaixa.ConsultaNFSePorFaixa enviarHom = new proxy_hom_connfseporfaixa.ConsultaNFSePorFaixa();
            proxy_prod_nfseporfaixa.ConsultaNFSePorFaixa enviarProd = new proxy_prod_nfseporfaixa.ConsultaNFSePorFaixa();

            // Range queries use port 9096.
            enviarProd.Url = url + ":9096/ConsultaNFSePorFaixa.asmx";
            enviarHom.Url = url + ":9096/ConsultaNFSePorFaixa.asmx";

            if (url.StartsWith("https"))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidaCertificado);
                enviarProd.ClientCertificates.Add(certificado);
                enviarHom.ClientCertificates.Add(certificado);
            }
            string retorno = "";
            if (envio.Ambiente.Equals("p"))
                retorno = enviarProd.mConsultaNFSePorFaixa(xml, CABECALHO);
            else
                retorno = enviarHom.mConsultaNFSePorFaixa(xml, CABECALHO);

            retorno = retorno.Replace("> <", "><").Replace(">  <", "><").Replace(">   <", "><").Replace(">    <", "><").Replace(">     <", "><").Replace(">      <", "><").Replace(">       <", "><")
                .Replace(">        <", "><").Replace(">         <", "><").Replace(">          <", "><").Replace(">           <", "><").Replace(">            <", "><").Replace(">             <", "><")
                .Replace(">              <", "><").Replace(">               <", "><").Replace(">                <", "><").Replace(">                 <", "><").Replace(">                  <", "><").Replace(">                   <", "><")
                .Replace(">                    <", "><").Replace(">                     <", "><");

            retorno = retorno.Replace("T00:00:00</DataEmissao><Status>", "</DataEmissao><Status>").Replace("T00:00:00</Competencia>", "</Competencia>");

            Log.WriteLine("RESPOSTA\r\n" + retorno);


            try
            {
                XmlDocument respostaXML = new XmlDocument();
                XmlNodeList numNota = null;

                respostaXML.LoadXml(retorno);

                numNota = respostaXML.GetElementsByTagName("Numero", "*");

                if (numNota != null && numNota.Count > 0)
                {
                    // Success again means that at least one Numero element exists; the notes are
                    // built by FunGenericas.MontaCompNfse with the provider's CPF/CNPJ.
                    resposta = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\">" +
                        FunGenericas.MontaCompNfse(retorno, envio.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item) + "</ConsultarNfseFaixaResposta>";
                }
                else
                {
                    XmlNodeList mensagemRetorno = respostaXML.GetElementsByTagName("MensagemRetorno", "*");
                    retorno = "";
                    foreach (XmlNode node in mensagemRetorno)
                    {
                        retorno = retorno + "<MensagemRetorno><Codigo>" + node.ChildNodes.Item(0).InnerText +
                            "</Codigo><Mensagem>" + node.ChildNodes.Item(1).InnerText +
                            "</Mensagem><Correcao>" + (node.ChildNodes.Item(2) != null ? node.ChildNodes.Item(2).InnerText : "") + "</Correcao></MensagemRetorno>";
                    }
                    resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                        retorno + "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";
                }
            }
            catch (Exception ex)
            {
                Log.WriteLine("Nota com erro 2: catch " + ex);
                resposta = "<ConsultarNfseFaixaResposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno>" +
                    "<MensagemRetorno><Codigo>E99</Codigo><Mensagem>Erro de exceção no plugin_tecno_estrela</Mensagem>" +
                    "<Correcao>Verficiar Log do integrador para identificar erro.</Correcao></MensagemRetorno>" +
                    "</ListaMensagemRetorno></ConsultarNfseFaixaResposta>";

            }
        }

        /// <summary>
        /// Cancels a note. The serialised request is signed, validated and sent, and the reply is
        /// renamed and reparsed. When a Numero is found, a fixed-shape CancelarNfseResposta is
        /// rebuilt; otherwise the normalised reply text is returned as is. There is no try block
        /// here, so parse errors and missing elements throw to the caller.
        /// </summary>
        public void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado, ref string resposta)
        {
            Log.WriteLine("plugin_tecnos_novaprata BeltaroCancelarNfse " + VERSAO);

            nfse_tecnos.CancelarNfseEnvio cancelar = ConverteCancelarNfseEnvio(envio);
            Stream stream = new MemoryStream(512000);
            XmlSerializer serializer = new XmlSerializer(typeof(nfse_tecnos.CancelarNfseEnvio));
            serializer.Serialize(stream, cancelar);
            stream.Seek(0, SeekOrigin.Begin);

            Byte[] bytes = new Byte[stream.Length];
            stream.Read(bytes, 0, (int)stream.Length);

            string xml = System.Text.Encoding.UTF8.GetString(bytes);
            Log.WriteLine("ENVIO convertido\r\n" + xml);

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);

            if (certificado != null)
            {
                // Signs the InfPedidoCancelamento element through its Id attribute, which
                // ConverteCancelarNfseEnvio copies unchanged from the caller. xml is refreshed
                // only in this branch, so without a certificate the serialiser's text is sent.
                AssinadorXml.AssinaXML(certificado, "InfPedidoCancelamento", "Id", null, ref doc);
                xml = doc.OuterXml;
            }

            Log.WriteLine("ENVIO assinado\r\n" + xml);

            // Validation runs on the signed DOM, after signing, so the Signature element must also
            // be accepted by the schema.
            ValidadorXml.ValidaXML(NAMESPACE, "nfse_tecnos.xsd", doc);

            proxy_hom_cancelar.CancelamentoNFSe enviarHom = new proxy_hom_cancelar.CancelamentoNFSe();
            proxy_prod_cancelar.CancelamentoNFSe enviarProd = new proxy_prod_cancelar.CancelamentoNFSe();

            // Cancellation uses port 9098.
            enviarProd.Url = url + ":9098/CancelamentoNFSe.asmx";
            enviarHom.Url = url + ":9098/CancelamentoNFSe.asmx";
            // Sets the same process-wide Expect100 and TLS settings as BeltaroEnviarLoteRps.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls;


            if (url.StartsWith("https"))
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(ValidaCertificado);
                enviarProd.ClientCertificates.Add(certificado);
                enviarHom.ClientCertificates.Add(certificado);
            }
            string retorno = "";
            if (envio.Ambiente.Equals("p"))
                retorno = enviarProd.mCancelamentoNFSe(xml, CABECALHO);
            else
                retorno = enviarHom.mCancelamentoNFSe(xml, CABECALHO);

            retorno = retorno.Replace("> <", "><").Replace(">  <", "><").Replace(">   <", "><").Replace(">    <", "><").Replace(">     <", "><").Replace(">      <", "><").Replace(">       <", "><")
                .Replace(">        <", "><").Replace(">         <", "><").Replace(">          <", "><").Replace(">           <", "><").Replace(">            <", "><").Replace(">             <", "><")
                .Replace(">              <", "><").Replace(">               <", "><").Replace(">                <", "><").Replace(">                 <", "><").Replace(">                  <", "><").Replace(">                   <", "><")
                .Replace(">                    <", "><").Replace(">                     <", "><");

            retorno = retorno.Replace("T00:00:00</DataEmissao><Status>", "</DataEmissao><Status>").Replace("T00:00:00</Competencia>", "</Competencia>");
            // Renames by substring, so the nested element names change as well, for example
            // "InfPedidoCancelamento" becomes "InfPedido". That is why the rebuilt response below
            // does not depend on the reply's own element names.
            retorno = retorno.Replace("PedidoCancelamento", "Pedido").Replace("ConfirmacaoCancelamento", "Confirmacao");
            Log.WriteLine("RESPOSTA\r\n" + retorno);
            // Reuses the request's XmlDocument; loading replaces its whole content with the reply.
            doc.LoadXml(retorno);

            XmlNodeList numero = doc.GetElementsByTagName("Numero", "*");
            XmlNodeList cnpj = doc.GetElementsByTagName("Cnpj", "*");
            XmlNodeList inscricao = doc.GetElementsByTagName("InscricaoMunicipal", "*");
            // These three lookups pass no namespace argument, so they match only elements whose
            // qualified name is exactly this, without a prefix.
            XmlNodeList codMunicipio = doc.GetElementsByTagName("CodigoMunicipio");
            XmlNodeList codCancelamento = doc.GetElementsByTagName("CodigoCancelamento");
            XmlNodeList dataHora = doc.GetElementsByTagName("DataHora");


            // Every list is read at index 0, so a reply that has Numero but lacks any of the other
            // five elements throws an ArgumentOutOfRange or NullReference exception out of this
            // method.
            if (numero != null && numero.Count > 0)
            {
                resposta = "<?xml version=\"1.0\" ?><CancelarNfseResposta xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><RetCancelamento><NfseCancelamento versao=\"2.00\"><Confirmacao><Pedido><InfPedidoCancelamento><IdentificacaoNfse><Numero>" +
                    numero[0].InnerText + "</Numero><CpfCnpj><Cnpj>" + cnpj[0].InnerText + "</Cnpj></CpfCnpj><InscricaoMunicipal>" +
                    inscricao[0].InnerText + "</InscricaoMunicipal><CodigoMunicipio>" + codMunicipio[0].InnerText +
                    "</CodigoMunicipio></IdentificacaoNfse><CodigoCancelamento>" + codCancelamento[0].InnerText +
                    "</CodigoCancelamento></InfPedidoCancelamento></Pedido><DataHora>" +
                    dataHora[0].InnerText +
                    "</DataHora></Confirmacao></NfseCancelamento></RetCancelamento></CancelarNfseResposta>";
            }
            else
            {
                // Without Numero the normalised, renamed reply text is returned to the caller
                // unchanged, whether it holds error messages or anything else.
                resposta = retorno;
            }
        }

        #endregion

        #region Métodos Internos


        /// <summary>
        /// Always returns the not-implemented reply from Rotinas.OperacaoNaoImplementada; none of
        /// the parameters are used.
        /// </summary>
        private string ConsultarSituacaoLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, System.Security.Cryptography.X509Certificates.X509Certificate2 certificado)
        {
            return Rotinas.OperacaoNaoImplementada("ConsultarSituacaoLoteRps");
        }

        /// <summary>
        /// Builds the lot request as indented text, using only the first entry of ListaRps.
        /// QuantidadeRps is copied from the input as given, but exactly one Rps is written. Lines
        /// end with a bare "\r". Prestador data for IdCidade, SiglaUF and the Prestador block comes
        /// from ComplementoLote rather than from the RPS.
        /// </summary>
        public string ConverteEnviarLoteRpsEnvio(BeltaroEnviarLoteRpsEnvio orig)
        {
            string strRetorno = "";
            tcInfDeclaracaoPrestacaoServico infDeclaracaoPrestacaoServico = orig.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            tcDadosServico servico = infDeclaracaoPrestacaoServico.Servico;
            tcValoresDeclaracaoServico valores = servico.Valores;

            tcDadosTomador tomador = infDeclaracaoPrestacaoServico.Tomador;

            // Lot Id is "1", the current year, the CNPJ left-padded to 14 and the lot number
            // left-padded to 16, giving 35 characters. For example, CNPJ "123" and lot "7" in 2020
            // give "12020" + "00000000000123" + "0000000000000007".
            string Id = "1" +
                System.DateTime.Now.ToString("yyyy") +
                orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item.PadLeft(14, '0') +
                orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote.PadLeft(16, '0');


            // RPS Id is "1" + CNPJ padded to 14 + RPS number padded to 16, giving 31 characters.
            // This is the Id that the signature in BeltaroEnviarLoteRps points at. A value longer
            // than its pad width is kept whole and makes the Id longer.
            string Id_RPS = "1" +
                orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item.PadLeft(14, '0') +
                infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero.PadLeft(16, '0');

            // Serie is always written as "UNICA", and DataEmissao is formatted without a time
            // zone, for example "2020-05-01T14:30:00".
            strRetorno = "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r" +
                "<EnviarLoteRpsSincronoEnvio xmlns=\"http://www.abrasf.org.br/nfse.xsd\">\r" +
                "  <LoteRps Id=\"" + Id + "\" versao=\"20.01\">\r" +
                "  <NumeroLote>" + orig.EnviarLoteRpsEnvio.LoteRps.NumeroLote + "</NumeroLote>\r" +
                "  <CpfCnpj>\r" +
                "    <Cnpj>" + orig.EnviarLoteRpsEnvio.LoteRps.CpfCnpj.Item + "</Cnpj>\r" +
                "  </CpfCnpj>\r" +
                "  <InscricaoMunicipal>" + orig.EnviarLoteRpsEnvio.LoteRps.InscricaoMunicipal + "</InscricaoMunicipal>\r" +
                "  <QuantidadeRps>" + orig.EnviarLoteRpsEnvio.LoteRps.QuantidadeRps.ToString() + "</QuantidadeRps>\r" +
                "  <ListaRps>\r" +
                "    <Rps>\r" +
                "      <tcDeclaracaoPrestacaoServico>\r" +
                "        <InfDeclaracaoPrestacaoServico Id=\"" + Id_RPS + "\">\r" +
                "          <Rps>\r" +
                "            <IdentificacaoRps>\r" +
                "              <Numero>" + infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Numero + "</Numero>\r" +
                "              <Serie>UNICA</Serie>\r" +
                "              <Tipo>" + infDeclaracaoPrestacaoServico.Rps.IdentificacaoRps.Tipo + "</Tipo>\r" +
                "             </IdentificacaoRps>\r" +
                "            <DataEmissao>" + infDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</DataEmissao>\r" +
                "            <Status>" + infDeclaracaoPrestacaoServico.Rps.Status + "</Status>\r" +
                "          </Rps>\r";


            // A Competencia left at DateTime.MinValue is treated as unset, and the RPS issue date
            // is written in its place.
            if (!infDeclaracaoPrestacaoServico.Competencia.Equals(DateTime.MinValue))
                strRetorno = strRetorno + "          <Competencia>" + infDeclaracaoPrestacaoServico.Competencia.ToString("yyyy-MM-ddTHH:mm:ss") + "</Competencia>\r";
            else
                strRetorno = strRetorno + "          <Competencia>" + infDeclaracaoPrestacaoServico.Rps.DataEmissao.ToString("yyyy-MM-ddTHH:mm:ss") + "</Competencia>\r";


            // Monetary values go through substituiVirgulaPorPonto so a culture that formats
            // decimals with a comma still yields a dot, for example 12,50 becomes 12.50.
            strRetorno = strRetorno +
                "          <IdCidade>" + orig.ComplementoLote.DadosPrestador.Endereco.CodigoMunicipio.ToString() + "</IdCidade>\r" +
                "          <SiglaUF>" + orig.ComplementoLote.DadosPrestador.Endereco.Uf + "</SiglaUF>\r" +
                "          <Servico>\r" +
                "            <tcDadosServico>\r" +
                "              <Valores>\r" +
                "                <ValorServicos>" + substituiVirgulaPorPonto(valores.ValorServicos.ToString()) + "</ValorServicos>\r" +
                "                <ValorPis>" + substituiVirgulaPorPonto(valores.ValorPis.ToString()) + "</ValorPis>\r" +
                "                <ValorCofins>" + substituiVirgulaPorPonto(valores.ValorCofins.ToString()) + "</ValorCofins>\r" +
                "                <ValorInss>" + substituiVirgulaPorPonto(valores.ValorInss.ToString()) + "</ValorInss>\r" +
                "                <ValorIr>" + substituiVirgulaPorPonto(valores.ValorIr.ToString()) + "</ValorIr>\r" +
                "                <ValorCsll>" + substituiVirgulaPorPonto(valores.ValorCsll.ToString()) + "</ValorCsll>\r" +
                "                <OutrasRetencoes>" + substituiVirgulaPorPonto(valores.OutrasRetencoes.ToString()) + "</OutrasRetencoes>\r" +
                "                <ValorIss>" + substituiVirgulaPorPonto(valores.ValorIss.ToString()) + "</ValorIss>\r" +
                "                <Aliquota>" + substituiVirgulaPorPonto(valores.Aliquota.ToString()) + "</Aliquota>\r" +
                "                <DescontoIncondicionado>" + substituiVirgulaPorPonto(valores.DescontoIncondicionado.ToString()) + "</DescontoIncondicionado>\r" +
                "                <DescontoCondicionado>" + substituiVirgulaPorPonto(valores.DescontoCondicionado.ToString()) + "</DescontoCondicionado>\r" +
                "              </Valores>\r" +
                "              <IssRetido>" + servico.IssRetido + "</IssRetido>\r";

            // An IssRetido of 1 writes ResponsavelRetencao 2; every other value, including 2,
            // writes 1.
            if (servico.IssRetido == 1)
                strRetorno = strRetorno + "              <ResponsavelRetencao>2</ResponsavelRetencao>\r";
            else
                strRetorno = strRetorno + "              <ResponsavelRetencao>1</ResponsavelRetencao>\r";

            // Discriminacao goes through SecurityElement.Escape, so characters such as & and <
            // become entities; the code fields beside it are inserted without escaping.
            strRetorno = strRetorno +
                "              <ItemListaServico>" + servico.ItemListaServico + "</ItemListaServico>\r" +
                "              <CodigoTributacaoMunicipio>" + servico.CodigoTributacaoMunicipio + "</CodigoTributacaoMunicipio>\r" +
                "              <Discriminacao>" + SecurityElement.Escape(servico.Discriminacao) + "</Discriminacao>\r" +
                "              <CodigoMunicipio>" + servico.CodigoMunicipio + "</CodigoMunicipio>\r";
            // A null CodigoPais on the service falls back to the literal 1058.
            if (servico.CodigoPais != null)
                strRetorno = strRetorno + "              <CodigoPais>" + servico.CodigoPais + "</CodigoPais>\r";
            else
                strRetorno = strRetorno + "              <CodigoPais>1058</CodigoPais>\r";

            // MunicipioIncidencia repeats the service's CodigoMunicipio; the service's own
            // MunicipioIncidencia field is not read.
            strRetorno = strRetorno +
                "              <ExigibilidadeISS>" + servico.ExigibilidadeISS + "</ExigibilidadeISS>\r" +
                "              <MunicipioIncidencia>" + servico.CodigoMunicipio + "</MunicipioIncidencia>\r" +
                "            </tcDadosServico>\r" +
                "          </Servico>\r" +
                "          <Prestador>\r" +
                "            <CpfCnpj>\r" +
                "              <Cnpj>" + orig.ComplementoLote.DadosPrestador.IdentificacaoPrestador.CpfCnpj.Item + "</Cnpj>\r" +
                "            </CpfCnpj>\r" +
                "            <RazaoSocial>" + SecurityElement.Escape(orig.ComplementoLote.DadosPrestador.RazaoSocial) + "</RazaoSocial>\r" +
                "            <InscricaoMunicipal>" + orig.ComplementoLote.DadosPrestador.IdentificacaoPrestador.InscricaoMunicipal + "</InscricaoMunicipal>\r" +
                "          </Prestador>\r";


            // Tomador
            string endereco = "";
            // Address parts default to empty strings so that the elements are still written,
            // empty, when the buyer has no address or some part is null.
            string numero = "";
            string complemento = "";
            string bairro = "";
            string uf = "";
            string cep = "";

            // When Endereco is null all parts stay empty, and the CodigoMunicipio element below is
            // written empty as well.
            if (tomador.Endereco != null)
            {
                endereco = tomador.Endereco.Endereco;
                if (tomador.Endereco.Numero != null)
                    numero = tomador.Endereco.Numero;
                if (tomador.Endereco.Complemento != null)
                    complemento = tomador.Endereco.Complemento;
                if (tomador.Endereco.Bairro != null)
                    bairro = tomador.Endereco.Bairro;
                if (tomador.Endereco.Uf != null)
                    uf = tomador.Endereco.Uf;
                if (tomador.Endereco.Cep != null)
                    cep = tomador.Endereco.Cep;
            }

            strRetorno = strRetorno +
            "          <Tomador>\r" +
            "            <IdentificacaoTomador>\r" +
            "              <CpfCnpj>\r";
            // The document length decides the element: up to 11 characters is written as Cpf, 12
            // or more as Cnpj, so "12345678901" gives Cpf. A null CpfCnpj or Item throws here.
            if (tomador.IdentificacaoTomador.CpfCnpj.Item.Length < 12)
                strRetorno = strRetorno + "                <Cpf>" + tomador.IdentificacaoTomador.CpfCnpj.Item + "</Cpf>\r";
            else
                strRetorno = strRetorno + "                <Cnpj>" + tomador.IdentificacaoTomador.CpfCnpj.Item + "</Cnpj>\r";

            strRetorno = strRetorno +
            "              </CpfCnpj>\r" +
            "            </IdentificacaoTomador>\r" +
            "            <RazaoSocial>" + SecurityElement.Escape(tomador.RazaoSocial) + "</RazaoSocial>\r" +
            "            <Endereco>\r" +
            "              <Endereco>" + SecurityElement.Escape(endereco) + "</Endereco>\r" +
            "              <Numero>" + SecurityElement.Escape(numero) + "</Numero>\r" +
            "              <Complemento>" + SecurityElement.Escape(complemento) + "</Complemento>\r" +
            "              <Bairro>" + SecurityElement.Escape(bairro) + "</Bairro>\r" +
            "              <CodigoMunicipio>" + (tomador.Endereco != null ? tomador.Endereco.CodigoMunicipio.ToString() : "") + "</CodigoMunicipio>\r" +
            "              <Uf>" + uf + "</Uf>\r";

            // Telefone and Email are written empty when there is no Contato.
            string telefone = "";
            string email = "";

            if (tomador.Contato != null)
            {
                telefone = tomador.Contato.Telefone;
                email = tomador.Contato.Email;
            }

            // A missing address or a CodigoPais of 0 writes the same 1058 fallback as the service
            // block.
            if (tomador.Endereco != null && tomador.Endereco.CodigoPais != 0)
            {
                strRetorno = strRetorno +
                    "              <CodigoPais>" + tomador.Endereco.CodigoPais.ToString() + "</CodigoPais>\r";
            }
            else
            {
                strRetorno = strRetorno + "              <CodigoPais>1058</CodigoPais>\r";
            }

            strRetorno = strRetorno +
              "              <Cep>" + cep + "</Cep>\r" +
              "            </Endereco>\r" +
              "            <Contato>\r" +
              "              <Telefone>" + telefone + "</Telefone>\r" +
              "              <Email>" + SecurityElement.Escape(email) + "</Email>\r" +
              "            </Contato>\r" +
              "          </Tomador>\r";

            // NaturezaOperacao is filled with the numeric ExigibilidadeISS value, the same value
            // written as ExigibilidadeISS above.
            string localPrestacao = servico.ExigibilidadeISS.ToString();

            // The element is written only when its Specified flag is set, so an unset regime is
            // omitted instead of being sent as its default value.
            if (infDeclaracaoPrestacaoServico.RegimeEspecialTributacaoSpecified)
            {
                strRetorno = strRetorno +
            "          <RegimeEspecialTributacao>" + infDeclaracaoPrestacaoServico.RegimeEspecialTributacao.ToString() + "</RegimeEspecialTributacao>\r";
            }

            // Closes every open element in order; any change to the nesting above must be matched
            // here or LoadXml in BeltaroEnviarLoteRps will fail.
            strRetorno = strRetorno +
            "          <NaturezaOperacao>" + localPrestacao + "</NaturezaOperacao>\r" +
            "          <OptanteSimplesNacional>" + infDeclaracaoPrestacaoServico.OptanteSimplesNacional + "</OptanteSimplesNacional>\r" +
            "          <IncentivoFiscal>" + infDeclaracaoPrestacaoServico.IncentivoFiscal + "</IncentivoFiscal>\r" +
            "        </InfDeclaracaoPrestacaoServico>\r" +
            "      </tcDeclaracaoPrestacaoServico>\r" +
            "    </Rps>\r" +
            "  </ListaRps>\r" +
            "</LoteRps>\r" +
            "</EnviarLoteRpsSincronoEnvio>\r";
            return strRetorno;
        }

        /// <summary>
        /// Copies the provider identification and Protocolo into the service's lot-query type.
        /// </summary>
        public nfse_tecnos.ConsultarLoteRpsEnvio ConverteConsultarLoteRpsEnvio(BeltaroConsultarLoteRpsEnvio orig)
        {
            nfse_tecnos.ConsultarLoteRpsEnvio dest = new nfse_tecnos.ConsultarLoteRpsEnvio();

            dest.Prestador = new nfse_tecnos.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_tecnos.tcCpfCnpj();

            // Only CNPJ maps to Cnpj; every other choice value, including CPF, becomes Cpf.
            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.CNPJ ? nfse_tecnos.ItemChoiceType.Cnpj : nfse_tecnos.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.ConsultarLoteRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarLoteRpsEnvio.Prestador.InscricaoMunicipal;
            dest.Protocolo = orig.ConsultarLoteRpsEnvio.Protocolo;

            return dest;
        }

        /// <summary>
        /// Builds the RPS query: the provider identification is copied, the number goes through
        /// retornaNumeroNfse, and the RPS Tipo is copied.
        /// </summary>
        public nfse_tecnos.ConsultarNfseRpsEnvio ConverteConsultarNfseRpsEnvio(BeltaroConsultarNfseRpsEnvio orig)
        {
            nfse_tecnos.ConsultarNfseRpsEnvio dest = new nfse_tecnos.ConsultarNfseRpsEnvio();

            dest.Prestador = new nfse_tecnos.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_tecnos.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.CNPJ ? nfse_tecnos.ItemChoiceType.Cnpj : nfse_tecnos.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseRpsEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseRpsEnvio.Prestador.InscricaoMunicipal;
            dest.IdentificacaoRps = new nfse_tecnos.tcIdentificacaoRps();
            dest.IdentificacaoRps.Numero = retornaNumeroNfse(orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero);
            // The series is fixed to "UNICA", matching the value used when lots are sent.
            dest.IdentificacaoRps.Serie = "UNICA";
            dest.IdentificacaoRps.Tipo = orig.ConsultarNfseRpsEnvio.IdentificacaoRps.Tipo;

            return dest;
        }

        /// <summary>
        /// Builds a range query covering one note. The number is left as is or normalised depending
        /// on a per-provider parameter, and Pagina is copied.
        /// </summary>
        public nfse_tecnos.ConsultarNfseFaixaEnvio ConverteConsultarNfseEnvio(BeltaroConsultarNfseEnvio orig)
        {
            nfse_tecnos.ConsultarNfseFaixaEnvio dest = new nfse_tecnos.ConsultarNfseFaixaEnvio();

            dest.Prestador = new nfse_tecnos.tcIdentificacaoPrestador();
            dest.Prestador.CpfCnpj = new nfse_tecnos.tcCpfCnpj();

            dest.Prestador.CpfCnpj.ItemElementName = (orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.ItemElementName == ItemChoiceType.CNPJ ? nfse_tecnos.ItemChoiceType.Cnpj : nfse_tecnos.ItemChoiceType.Cpf);
            dest.Prestador.CpfCnpj.Item = orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item;
            dest.Prestador.InscricaoMunicipal = orig.ConsultarNfseFaixaEnvio.Prestador.InscricaoMunicipal;
            dest.Faixa = new nfse_tecnos.ConsultarNfseFaixaEnvioFaixa();
            string nrNFSeConsultar = "";

            // When FunGenericas.CarregaParamNumeroNotaPrefeitura returns false for the provider,
            // the number goes through FunGenericas.retornaNumeroNfse; when it returns true, it is
            // sent exactly as received.
            if (!FunGenericas.CarregaParamNumeroNotaPrefeitura(orig.ConsultarNfseFaixaEnvio.Prestador.CpfCnpj.Item))
                nrNFSeConsultar = FunGenericas.retornaNumeroNfse(orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial);
            else
                nrNFSeConsultar = orig.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial;

            // Start and end carry the same number, so the range returns at most that single note.
            dest.Faixa.NumeroNfseInicial = nrNFSeConsultar;
            dest.Faixa.NumeroNfseFinal = nrNFSeConsultar;
            dest.Pagina = orig.ConsultarNfseFaixaEnvio.Pagina;

            return dest;
        }

        /// <summary>
        /// Builds the cancellation request from the caller's pedido. It copies the Id,
        /// identification, municipality and cancellation code, and picks the note number with the
        /// same parameter rule as the range query.
        /// </summary>
        public nfse_tecnos.CancelarNfseEnvio ConverteCancelarNfseEnvio(BeltaroCancelarNfseEnvio orig)
        {
            nfse_tecnos.CancelarNfseEnvio dest = new nfse_tecnos.CancelarNfseEnvio();

            dest.Pedido = new nfse_tecnos.tcPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento = new nfse_tecnos.tcInfPedidoCancelamento();
            dest.Pedido.InfPedidoCancelamento.Id = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.Id;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse = new nfse_tecnos.tcIdentificacaoNfse();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj = new nfse_tecnos.tcCpfCnpj();
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName = (orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.ItemElementName == ItemChoiceType.CNPJ ? nfse_tecnos.ItemChoiceType.Cnpj : nfse_tecnos.ItemChoiceType.Cpf);
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.InscricaoMunicipal;

            string nrNFSeCancelar = "";
            // The parameter is looked up with the CPF/CNPJ already copied into dest, which holds
            // the same value as the original.
            if (!FunGenericas.CarregaParamNumeroNotaPrefeitura(dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item))
                nrNFSeCancelar = FunGenericas.retornaNumeroNfse(orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            else
                nrNFSeCancelar = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero;

            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = nrNFSeCancelar;
            dest.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CodigoMunicipio;
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamento = orig.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.CodigoCancelamento;
            // Without this flag the serializer would leave out CodigoCancelamento.
            dest.Pedido.InfPedidoCancelamento.CodigoCancelamentoSpecified = true;

            return dest;
        }


        /// <summary>
        /// Maps the service's cancellation response type to this program's type. Item is treated
        /// either as a message list or as a cancellation receipt, and any other type leaves
        /// dest.Item null.
        /// </summary>
        public CancelarNfseResposta ConverteCancelarNfseResposta(nfse_tecnos.CancelarNfseResposta orig)
        {
            CancelarNfseResposta dest = new CancelarNfseResposta();
            // Exact type comparison, so a subclass of either service type matches neither branch.
            if (orig.Item.GetType() == typeof(nfse_tecnos.ListaMensagemRetorno))
            {
                dest.Item = new ListaMensagemRetorno();
                ConverteListaMensagemRetorno((nfse_tecnos.ListaMensagemRetorno)orig.Item, (ListaMensagemRetorno)dest.Item);
            }
            if (orig.Item.GetType() == typeof(nfse_tecnos.tcRetCancelamento))
            {
                nfse_tecnos.tcRetCancelamento origCanc = (nfse_tecnos.tcRetCancelamento)orig.Item;

                // A receipt without NfseCancelamento yields a response whose Item is null.
                if (origCanc.NfseCancelamento == null)
                    return dest;

                RetCancelamento destCanc = new RetCancelamento();
                // The receipt is always wrapped as a one-element array with versao "2.00".
                destCanc.NfseCancelamento = new tcCancelamentoNfse[1];
                destCanc.NfseCancelamento[0] = new tcCancelamentoNfse();
                destCanc.NfseCancelamento[0].versao = "2.00";
                tcConfirmacaoCancelamento destConf = new tcConfirmacaoCancelamento();
                nfse_tecnos.tcCancelamentoNfse origNfse = origCanc.NfseCancelamento;
                nfse_tecnos.tcConfirmacaoCancelamento origConf = origNfse.Confirmacao;
                if (origConf.Pedido != null && origConf.Pedido.InfPedidoCancelamento != null)
                {
                    destConf.Pedido = new tcPedidoCancelamento();
                    destConf.Pedido.InfPedidoCancelamento = new tcInfPedidoCancelamento();
                    tcInfPedidoCancelamento destInf = destConf.Pedido.InfPedidoCancelamento;
                    nfse_tecnos.tcInfPedidoCancelamento origInf = origConf.Pedido.InfPedidoCancelamento;
                    destInf.Id = origInf.Id;
                    destInf.CodigoCancelamento = origInf.CodigoCancelamento;
                    destInf.CodigoCancelamentoSpecified = true;
                    if (origInf.IdentificacaoNfse != null)
                    {
                        destInf.IdentificacaoNfse = new tcIdentificacaoNfse();
                        if (origInf.IdentificacaoNfse.CpfCnpj != null)
                        {
                            destInf.IdentificacaoNfse.CpfCnpj = new tcCpfCnpj();
                            // The document type is always set to CNPJ, whatever kind of document
                            // the service returned.
                            destInf.IdentificacaoNfse.CpfCnpj.ItemElementName = ItemChoiceType.CNPJ;
                            destInf.IdentificacaoNfse.CpfCnpj.Item = origInf.IdentificacaoNfse.CpfCnpj.Item;
                        }
                        destInf.IdentificacaoNfse.InscricaoMunicipal = origInf.IdentificacaoNfse.InscricaoMunicipal;
                        destInf.IdentificacaoNfse.CodigoMunicipio = origInf.IdentificacaoNfse.CodigoMunicipio;
                        destInf.IdentificacaoNfse.Numero = origInf.IdentificacaoNfse.Numero;
                    }
                }
                // DataHora is copied even when the Pedido part was absent, so a confirmation can
                // carry only the date. origConf is dereferenced without a null check.
                destConf.DataHora = origConf.DataHora;
                destCanc.NfseCancelamento[0].Confirmacao = destConf;
                dest.Item = destCanc;
            }
            return dest;
        }

        /// <summary>
        /// Copies Codigo, Mensagem and Correcao entry by entry; a null or empty source leaves
        /// dest.MensagemRetorno as it was.
        /// </summary>
        private void ConverteListaMensagemRetorno(nfse_tecnos.ListaMensagemRetorno orig, ListaMensagemRetorno dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new tcMensagemRetorno[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetorno();
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
                dest.MensagemRetorno[i].Correcao = orig.MensagemRetorno[i].Correcao;
            }
        }

        /// <summary>
        /// Same as ConverteListaMensagemRetorno but for lot messages, which carry the RPS
        /// identification instead of Correcao. Each source IdentificacaoRps must be non-null.
        /// </summary>
        private void ConverteListaMensagemRetornoLote(nfse_tecnos.ListaMensagemRetornoLote orig, ListaMensagemRetornoLote dest)
        {
            if (orig.MensagemRetorno == null || orig.MensagemRetorno.Length == 0)
                return;

            dest.MensagemRetorno = new tcMensagemRetornoLote[orig.MensagemRetorno.Length];
            for (int i = 0; i < orig.MensagemRetorno.Length; i++)
            {
                dest.MensagemRetorno[i] = new tcMensagemRetornoLote();
                dest.MensagemRetorno[i].IdentificacaoRps = new tcIdentificacaoRps();
                dest.MensagemRetorno[i].IdentificacaoRps.Numero = orig.MensagemRetorno[i].IdentificacaoRps.Numero;
                dest.MensagemRetorno[i].IdentificacaoRps.Serie = orig.MensagemRetorno[i].IdentificacaoRps.Serie;
                dest.MensagemRetorno[i].IdentificacaoRps.Tipo = orig.MensagemRetorno[i].IdentificacaoRps.Tipo;
                dest.MensagemRetorno[i].Codigo = orig.MensagemRetorno[i].Codigo;
                dest.MensagemRetorno[i].Mensagem = orig.MensagemRetorno[i].Mensagem;
            }
        }

        /// <summary>
        /// Copies a note's data from the service type into nfseDest, which the caller creates.
        /// Substituted notes, OutrasInformacoes, Intermediario and ConstrucaoCivil are always
        /// cleared. The declaration part is copied only when present.
        /// </summary>
        private void ConverteNfse(nfse_tecnos.tcInfNfse nfseOrig, tcInfNfse nfseDest)
        {
            nfseDest.Id = nfseOrig.Id;
            nfseDest.Numero = nfseOrig.Numero;
            nfseDest.CodigoVerificacao = nfseOrig.CodigoVerificacao;
            nfseDest.DataEmissao = nfseOrig.DataEmissao;
            nfseDest.NfseSubstituida = null;
            nfseDest.OutrasInformacoes = null;

            if (nfseOrig.ValoresNfse != null)
            {
                nfseDest.ValoresNfse = new tcValoresNfse();

                nfseDest.ValoresNfse.BaseCalculo = nfseOrig.ValoresNfse.BaseCalculo;
                nfseDest.ValoresNfse.BaseCalculoSpecified = nfseOrig.ValoresNfse.BaseCalculoSpecified;
                nfseDest.ValoresNfse.Aliquota = nfseOrig.ValoresNfse.Aliquota;
                nfseDest.ValoresNfse.AliquotaSpecified = nfseOrig.ValoresNfse.AliquotaSpecified;
                nfseDest.ValoresNfse.ValorIss = nfseOrig.ValoresNfse.ValorIss;
                nfseDest.ValoresNfse.ValorIssSpecified = nfseOrig.ValoresNfse.ValorIssSpecified;
                nfseDest.ValoresNfse.ValorLiquidoNfse = nfseOrig.ValoresNfse.ValorLiquidoNfse;
            }

            nfseDest.ValorCredito = nfseOrig.ValorCredito;
            nfseDest.ValorCreditoSpecified = nfseOrig.ValorCreditoSpecified;

            // PrestadorServico itself must be non-null; only the address and its street line are
            // checked, and the address is skipped when the street is null.
            if (nfseOrig.PrestadorServico.Endereco != null && nfseOrig.PrestadorServico.Endereco.Endereco != null)
            {
                nfseDest.EnderecoPrestadorServico = new tcEndereco();
                nfseDest.EnderecoPrestadorServico.Endereco = nfseOrig.PrestadorServico.Endereco.Endereco;
                nfseDest.EnderecoPrestadorServico.Numero = nfseOrig.PrestadorServico.Endereco.Numero;
                nfseDest.EnderecoPrestadorServico.Complemento = nfseOrig.PrestadorServico.Endereco.Complemento;
                nfseDest.EnderecoPrestadorServico.Bairro = nfseOrig.PrestadorServico.Endereco.Bairro;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipioSpecified = nfseOrig.PrestadorServico.Endereco.CodigoMunicipioSpecified;
                nfseDest.EnderecoPrestadorServico.CodigoMunicipio = nfseOrig.PrestadorServico.Endereco.CodigoMunicipio;
                nfseDest.EnderecoPrestadorServico.Uf = nfseOrig.PrestadorServico.Endereco.Uf;
                // The service holds CodigoPais as text; int.Parse throws on a non-numeric value,
                // and a null leaves the destination at its default.
                if (nfseOrig.PrestadorServico.Endereco.CodigoPais != null)
                    nfseDest.EnderecoPrestadorServico.CodigoPais = int.Parse(nfseOrig.PrestadorServico.Endereco.CodigoPais);
                nfseDest.EnderecoPrestadorServico.Cep = nfseOrig.PrestadorServico.Endereco.Cep;
            }
            if (nfseOrig.OrgaoGerador != null)
            {
                nfseDest.OrgaoGerador = new tcIdentificacaoOrgaoGerador();
                nfseDest.OrgaoGerador.CodigoMunicipio = nfseOrig.OrgaoGerador.CodigoMunicipio;
                nfseDest.OrgaoGerador.Uf = nfseOrig.OrgaoGerador.Uf;
            }

            // Without a declaration the note keeps only the header, values, provider address and
            // generating body.
            if (nfseOrig.DeclaracaoPrestacaoServico == null)
                return;

            nfseDest.DeclaracaoPrestacaoServico = new tcDeclaracaoPrestacaoServico();
            nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico = new tcInfDeclaracaoPrestacaoServico();

            tcInfDeclaracaoPrestacaoServico infDestDec = nfseDest.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;
            nfse_tecnos.tcInfDeclaracaoPrestacaoServico infOrigDec = nfseOrig.DeclaracaoPrestacaoServico.InfDeclaracaoPrestacaoServico;

            infDestDec.Rps = new tcInfRps();
            infDestDec.Rps.IdentificacaoRps = new tcIdentificacaoRps();
            infDestDec.Rps.IdentificacaoRps.Numero = infOrigDec.Rps.IdentificacaoRps.Numero;
            infDestDec.Rps.IdentificacaoRps.Serie = infOrigDec.Rps.IdentificacaoRps.Serie;
            infDestDec.Rps.IdentificacaoRps.Tipo = infOrigDec.Rps.IdentificacaoRps.Tipo;
            infDestDec.Rps.DataEmissao = infOrigDec.Rps.DataEmissao;
            // The RPS status is always set to 1, and RpsSubstituido is cleared, whatever the
            // source held.
            infDestDec.Rps.Status = 1;
            infDestDec.Rps.RpsSubstituido = null;
            infDestDec.Competencia = infOrigDec.Competencia;

            if (infOrigDec.Servico != null)
            {
                infDestDec.Servico = new tcDadosServico();
                nfse_tecnos.tcDadosServico servicoOrig = infOrigDec.Servico;
                tcDadosServico servicoDest = infDestDec.Servico;

                // Values are copied together with each Specified flag, so fields absent at the
                // source stay absent when serialised.
                if (servicoOrig.Valores != null)
                {
                    infDestDec.Servico.Valores = new tcValoresDeclaracaoServico();
                    nfse_tecnos.tcValoresDeclaracaoServico valoresOrig = servicoOrig.Valores;
                    tcValoresDeclaracaoServico valoresDest = servicoDest.Valores;

                    valoresDest.ValorServicos = valoresOrig.ValorServicos;
                    valoresDest.ValorDeducoesSpecified = valoresOrig.ValorDeducoesSpecified;
                    valoresDest.ValorDeducoes = valoresOrig.ValorDeducoes;
                    valoresDest.ValorPisSpecified = valoresOrig.ValorPisSpecified;
                    valoresDest.ValorPis = valoresOrig.ValorPis;
                    valoresDest.ValorCofinsSpecified = valoresOrig.ValorCofinsSpecified;
                    valoresDest.ValorCofins = valoresOrig.ValorCofins;
                    valoresDest.ValorInssSpecified = valoresOrig.ValorInssSpecified;
                    valoresDest.ValorInss = valoresOrig.ValorInss;
                    valoresDest.ValorIrSpecified = valoresOrig.ValorIrSpecified;
                    valoresDest.ValorIr = valoresOrig.ValorIr;
                    valoresDest.ValorCsllSpecified = valoresOrig.ValorCsllSpecified;
                    valoresDest.ValorCsll = valoresOrig.ValorCsll;
                    valoresDest.OutrasRetencoesSpecified = valoresOrig.OutrasRetencoesSpecified;
                    valoresDest.OutrasRetencoes = valoresOrig.OutrasRetencoes;
                    valoresDest.ValorIssSpecified = valoresOrig.ValorIssSpecified;
                    valoresDest.ValorIss = valoresOrig.ValorIss;
                    valoresDest.AliquotaSpecified = valoresOrig.AliquotaSpecified;
                    valoresDest.Aliquota = valoresOrig.Aliquota;
                    valoresDest.DescontoIncondicionadoSpecified = valoresOrig.DescontoIncondicionadoSpecified;
                    valoresDest.DescontoIncondicionado = valoresOrig.DescontoIncondicionado;
                    valoresDest.DescontoCondicionadoSpecified = valoresOrig.DescontoCondicionadoSpecified;
                    valoresDest.DescontoCondicionado = valoresOrig.DescontoCondicionado;
                }
                servicoDest.IssRetido = servicoOrig.IssRetido;
                servicoDest.ResponsavelRetencaoSpecified = servicoOrig.ResponsavelRetencaoSpecified;
                servicoDest.ResponsavelRetencao = servicoOrig.ResponsavelRetencao;
                servicoDest.ItemListaServico = servicoOrig.ItemListaServico;
                servicoDest.CodigoCnaeSpecified = servicoOrig.CodigoCnaeSpecified;
                servicoDest.CodigoCnae = servicoOrig.CodigoCnae;
                servicoDest.CodigoTributacaoMunicipio = servicoOrig.CodigoTributacaoMunicipio;
                servicoDest.Discriminacao = servicoOrig.Discriminacao;
                servicoDest.CodigoMunicipio = servicoOrig.CodigoMunicipio;
                servicoDest.CodigoPais = servicoOrig.CodigoPais;
                servicoDest.ExigibilidadeISS = servicoOrig.ExigibilidadeISS;
                servicoDest.MunicipioIncidenciaSpecified = servicoOrig.MunicipioIncidenciaSpecified;
                servicoDest.MunicipioIncidencia = servicoOrig.MunicipioIncidencia;
                servicoDest.NumeroProcesso = servicoOrig.NumeroProcesso;
            }

            // The provider's document type is always written as CNPJ.
            if (infOrigDec.Prestador != null)
            {
                infDestDec.Prestador = new tcIdentificacaoPrestador();
                infDestDec.Prestador.CpfCnpj = new tcCpfCnpj();
                infDestDec.Prestador.CpfCnpj.ItemElementName = ItemChoiceType.CNPJ;
                infDestDec.Prestador.CpfCnpj.Item = infOrigDec.Prestador.CpfCnpj.Item;
                infDestDec.Prestador.InscricaoMunicipal = infOrigDec.Prestador.InscricaoMunicipal;
            }

            if (infOrigDec.Tomador != null)
            {
                infDestDec.Tomador = new tcDadosTomador();
                infDestDec.Tomador.IdentificacaoTomador = new tcIdentificacaoTomador();
                infDestDec.Tomador.IdentificacaoTomador.CpfCnpj = new tcCpfCnpj();
                // The reverse of the request mapping: Cnpj becomes CNPJ, and anything else becomes
                // CPF.
                infDestDec.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName = (infOrigDec.Tomador.IdentificacaoTomador.CpfCnpj.ItemElementName == nfse_tecnos.ItemChoiceType.Cnpj ? ItemChoiceType.CNPJ : ItemChoiceType.CPF);
                infDestDec.Tomador.IdentificacaoTomador.CpfCnpj.Item = infOrigDec.Tomador.IdentificacaoTomador.CpfCnpj.Item;
                infDestDec.Tomador.IdentificacaoTomador.InscricaoMunicipal = infOrigDec.Tomador.IdentificacaoTomador.InscricaoMunicipal;
                infDestDec.Tomador.RazaoSocial = infOrigDec.Tomador.RazaoSocial;
                if (infOrigDec.Tomador.Endereco != null)
                {
                    infDestDec.Tomador.Endereco = new tcEndereco();
                    infDestDec.Tomador.Endereco.Endereco = infOrigDec.Tomador.Endereco.Endereco;
                    infDestDec.Tomador.Endereco.Numero = infOrigDec.Tomador.Endereco.Numero;
                    infDestDec.Tomador.Endereco.Complemento = infOrigDec.Tomador.Endereco.Complemento;
                    infDestDec.Tomador.Endereco.Bairro = infOrigDec.Tomador.Endereco.Bairro;
                    infDestDec.Tomador.Endereco.CodigoMunicipioSpecified = infOrigDec.Tomador.Endereco.CodigoMunicipioSpecified;
                    infDestDec.Tomador.Endereco.CodigoMunicipio = infOrigDec.Tomador.Endereco.CodigoMunicipio;
                    infDestDec.Tomador.Endereco.Uf = infOrigDec.Tomador.Endereco.Uf;
                    // CodigoPaisSpecified is set only when a parsed code is above zero, so a "0"
                    // code is parsed but not emitted.
                    if (infOrigDec.Tomador.Endereco.CodigoPais != null)
                        infDestDec.Tomador.Endereco.CodigoPais = int.Parse(infOrigDec.Tomador.Endereco.CodigoPais);
                    if ((infOrigDec.Tomador.Endereco.CodigoPais != null) && infDestDec.Tomador.Endereco.CodigoPais > 0)
                        infDestDec.Tomador.Endereco.CodigoPaisSpecified = true;
                    // Cep is converted with ToString, so a null Cep in an existing address throws
                    // here.
                    infDestDec.Tomador.Endereco.Cep = infOrigDec.Tomador.Endereco.Cep.ToString();
                }
                if (infOrigDec.Tomador.Contato != null)
                {
                    infDestDec.Tomador.Contato = new tcContato();
                    infDestDec.Tomador.Contato.Email = infOrigDec.Tomador.Contato.Email;
                    infDestDec.Tomador.Contato.Telefone = infOrigDec.Tomador.Contato.Telefone;
                }
            }

            infDestDec.Intermediario = null;
            infDestDec.ConstrucaoCivil = null;
            // The regime is copied with its Specified flag; the Simples Nacional and incentive
            // flags are copied directly.
            infDestDec.RegimeEspecialTributacaoSpecified = infOrigDec.RegimeEspecialTributacaoSpecified;
            infDestDec.RegimeEspecialTributacao = infOrigDec.RegimeEspecialTributacao;
            infDestDec.OptanteSimplesNacional = infOrigDec.OptanteSimplesNacional;
            infDestDec.IncentivoFiscal = infOrigDec.IncentivoFiscal;
        }

        /// <summary>
        /// Replaces every comma with a dot, for example "1234,56" becomes "1234.56". The input must
        /// not be null.
        /// </summary>
        public static string substituiVirgulaPorPonto(string valor)
        {
            valor = valor.Replace(",", ".");
            return valor;
        }

        #endregion
    }
}
