// Stand-in for the city's five NFS-e SOAP services (not the city's code): listens on localhost on the
// plug-in's ports and paths, keeps lotes and NFS-e in memory and computes each reply from the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Threading;
using System.Xml;

namespace tecnos
{
    public class Servidor
    {
        private const string NS = "http://www.abrasf.org.br/nfse.xsd";

        private class Nfse
        {
            public string Cnpj, Protocolo, Rps, Numero;
            public XmlDocument Comp;
            public bool Cancelada;
        }

        // Ids that start with a digit are not NCNames: the signed element is found by its Id attribute itself.
        private class SignedXmlPorId : SignedXml
        {
            public SignedXmlPorId(XmlDocument doc) : base(doc)
            {
            }

            /// <summary>
            /// Only the Id attribute is checked, and the first match in document order wins.
            /// SignedXml's own lookup also tries id and ID, and it rejects an Id held by two
            /// elements.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                foreach (XmlElement elemento in document.GetElementsByTagName("*"))
                    if (elemento.GetAttribute("Id") == idValue)
                        return elemento;
                return null;
            }
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, Func<XmlDocument, string>> servicos;
        private readonly List<Nfse> notas = new List<Nfse>();
        private int protocolos;

        public Servidor()
        {
            servicos = new Dictionary<string, Func<XmlDocument, string>>
            {
                { "9091/EnvioLoteRPSSincrono.asmx", RecebeLote },
                { "9095/ConsultaNFSePorRPS.asmx", ConsultaPorRps },
                { "9096/ConsultaNFSePorFaixa.asmx", ConsultaPorFaixa },
                { "9097/ConsultaLoteRPS.asmx", ConsultaLote },
                { "9098/CancelamentoNFSe.asmx", Cancela }
            };
            foreach (string servico in servicos.Keys)
                listener.Prefixes.Add("http://localhost:" + servico.Substring(0, 4) + "/");
        }

        public static void Main()
        {
            new Servidor().Inicia();
            Console.WriteLine("Serviços da prefeitura (stand-in) em http://localhost, portas 9091 e 9095 a 9098. Ctrl+C para parar.");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Inicia()
        {
            listener.Start();
            new Thread(Atende) { IsBackground = true }.Start();
        }

        public void Para()
        {
            listener.Close();
        }

        private void Atende()
        {
            while (listener.IsListening)
            {
                HttpListenerContext contexto;
                try { contexto = listener.GetContext(); }
                catch (Exception) { return; }
                Func<XmlDocument, string> servico;
                // Services are told apart by port and path alone, and the SOAPAction header is
                // never read. An ASMX service uses that header by default to pick the web method.
                if (!servicos.TryGetValue(contexto.Request.Url.Port + contexto.Request.Url.AbsolutePath, out servico))
                    contexto.Response.StatusCode = 404;
                else
                    Responde(contexto, servico);
                contexto.Response.Close();
            }
        }

        // SOAP 1.1 document/literal: <m{Servico} xmlns="http://tempuri.org/"><xml>..</xml><cabecalho>..</cabecalho>.
        private void Responde(HttpListenerContext contexto, Func<XmlDocument, string> servico)
        {
            try
            {
                XmlDocument soap = new XmlDocument();
                soap.Load(contexto.Request.InputStream);
                XmlElement metodo = (XmlElement)soap.GetElementsByTagName("Body", "http://schemas.xmlsoap.org/soap/envelope/")[0].FirstChild;
                XmlDocument envio = new XmlDocument();
                envio.PreserveWhitespace = true;
                envio.LoadXml(metodo["xml", metodo.NamespaceURI].InnerText);
                string resposta;
                lock (notas)
                    resposta = servico(envio);
                string nome = metodo.LocalName;
                byte[] corpo = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><" +
                    nome + "Response xmlns=\"http://tempuri.org/\"><" + nome + "Result>" + SecurityElement.Escape(resposta) + "</" + nome + "Result></" +
                    nome + "Response></soap:Body></soap:Envelope>");
                contexto.Response.ContentType = "text/xml; charset=utf-8";
                contexto.Response.OutputStream.Write(corpo, 0, corpo.Length);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The 500 goes out without a soap:Fault, whereas an ASMX service wraps the error
                // in one. As a result, no fault message reaches the client.
                contexto.Response.StatusCode = 500;
            }
        }

        private static string Texto(XmlNode no, string nome)
        {
            XmlNode achado = no.SelectSingleNode("descendant::*[local-name()='" + nome + "']");
            return achado == null ? "" : achado.InnerText;
        }

        private static string Mensagem(string raiz, string codigo, string mensagem, string correcao)
        {
            return "<" + raiz + " xmlns=\"" + NS + "\"><ListaMensagemRetorno><MensagemRetorno><Codigo>" + codigo + "</Codigo><Mensagem>" +
                SecurityElement.Escape(mensagem) + "</Mensagem>" + (correcao == null ? "" : "<Correcao>" + correcao + "</Correcao>") + "</MensagemRetorno></ListaMensagemRetorno></" + raiz + ">";
        }

        private static bool AssinaturasValidas(XmlDocument envio)
        {
            foreach (XmlElement assinatura in envio.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl))
            {
                SignedXml signedXml = new SignedXmlPorId(envio);
                signedXml.LoadXml(assinatura);
                try
                {
                    if (!signedXml.CheckSignature())
                        return false;
                }
                catch (CryptographicException) { return false; }
            }
            return true;
        }

        private static string Lista(List<Nfse> achadas)
        {
            StringBuilder lista = new StringBuilder();
            foreach (Nfse nota in achadas)
                lista.Append(nota.Comp.DocumentElement.OuterXml);
            return lista.ToString();
        }

        private string RecebeLote(XmlDocument envio)
        {
            const string RAIZ = "EnviarLoteRpsSincronoResposta";
            if (!AssinaturasValidas(envio))
                return Mensagem(RAIZ, "E01", "Assinatura inválida.", "Assine os RPS com o certificado do prestador.");
            string cnpj = Texto(envio, "Cnpj");
            XmlNodeList declaracoes = envio.GetElementsByTagName("InfDeclaracaoPrestacaoServico", NS);
            List<string> chaves = new List<string>();
            foreach (XmlElement inf in declaracoes)
            {
                string chave = cnpj + "/" + Texto(inf, "Numero") + "/" + Texto(inf, "Serie") + "/" + Texto(inf, "Tipo");
                if (chaves.Contains(chave) || notas.Exists(n => n.Rps == chave))
                    return Mensagem(RAIZ, "E10", "RPS " + Texto(inf, "Numero") + " já informado.", null);
                chaves.Add(chave);
            }
            string protocolo = (++protocolos).ToString();
            for (int i = 0; i < declaracoes.Count; i++)
                notas.Add(EmiteNfse(cnpj, protocolo, chaves[i], (XmlElement)declaracoes[i]));
            return "<" + RAIZ + " xmlns=\"" + NS + "\"><NumeroLote>" + Texto(envio, "NumeroLote") + "</NumeroLote><DataRecebimento>" +
                DateTime.Now.ToString("s") + "</DataRecebimento><Protocolo>" + protocolo + "</Protocolo></" + RAIZ + ">";
        }

        private Nfse EmiteNfse(string cnpj, string protocolo, string chave, XmlElement inf)
        {
            Func<string, decimal> valor = nome => Texto(inf, nome) == "" ? 0 : decimal.Parse(Texto(inf, nome), CultureInfo.InvariantCulture);
            decimal baseCalculo = valor("ValorServicos") - valor("DescontoIncondicionado");
            decimal iss = Math.Round(baseCalculo * valor("Aliquota") / 100, 2);
            decimal liquido = valor("ValorServicos") - valor("ValorPis") - valor("ValorCofins") - valor("ValorInss") - valor("ValorIr") -
                valor("ValorCsll") - valor("OutrasRetencoes") - (Texto(inf, "IssRetido") == "1" ? iss : 0) -
                valor("DescontoIncondicionado") - valor("DescontoCondicionado");
            string numero = (notas.FindAll(n => n.Cnpj == cnpj).Count + 1).ToString();
            XmlDocument comp = new XmlDocument();
            comp.LoadXml("<CompNfse xmlns=\"" + NS + "\"><Nfse versao=\"20.01\"><InfNfse Id=\"nfse" + numero + "\"><Numero>" + numero +
                "</Numero><CodigoVerificacao>" + Guid.NewGuid().ToString("N").Substring(0, 9).ToUpper() + "</CodigoVerificacao><DataEmissao>" +
                DateTime.Now.ToString("s") + "</DataEmissao><ValoresNfse><BaseCalculo>" + baseCalculo.ToString("0.00", CultureInfo.InvariantCulture) +
                "</BaseCalculo><Aliquota>" + valor("Aliquota").ToString("0.00", CultureInfo.InvariantCulture) + "</Aliquota><ValorIss>" +
                iss.ToString("0.00", CultureInfo.InvariantCulture) + "</ValorIss><ValorLiquidoNfse>" + liquido.ToString("0.00", CultureInfo.InvariantCulture) +
                "</ValorLiquidoNfse></ValoresNfse><DeclaracaoPrestacaoServico/></InfNfse></Nfse></CompNfse>");
            XmlNode declaracao = comp.GetElementsByTagName("DeclaracaoPrestacaoServico", NS)[0];
            foreach (XmlNode no in inf.ParentNode.ChildNodes)
                declaracao.AppendChild(comp.ImportNode(no, true));
            return new Nfse { Cnpj = cnpj, Protocolo = protocolo, Rps = chave, Numero = numero, Comp = comp };
        }

        private string ConsultaLote(XmlDocument envio)
        {
            List<Nfse> achadas = notas.FindAll(n => n.Cnpj == Texto(envio, "Cnpj") && n.Protocolo == Texto(envio, "Protocolo"));
            if (achadas.Count == 0)
                return Mensagem("ConsultarLoteRpsResposta", "E92", "Lote de protocolo " + Texto(envio, "Protocolo") + " não encontrado.", null);
            return "<ConsultarLoteRpsResposta xmlns=\"" + NS + "\"><Situacao>4</Situacao><ListaNfse>" + Lista(achadas) + "</ListaNfse></ConsultarLoteRpsResposta>";
        }

        private string ConsultaPorRps(XmlDocument envio)
        {
            string chave = Texto(envio, "Cnpj") + "/" + Texto(envio, "Numero") + "/" + Texto(envio, "Serie") + "/" + Texto(envio, "Tipo");
            List<Nfse> achadas = notas.FindAll(n => n.Rps == chave);
            if (achadas.Count == 0)
                return Mensagem("ConsultarNfseRpsResposta", "E93", "RPS " + Texto(envio, "Numero") + " não encontrado.", null);
            return "<ConsultarNfseRpsResposta xmlns=\"" + NS + "\">" + Lista(achadas) + "</ConsultarNfseRpsResposta>";
        }

        private string ConsultaPorFaixa(XmlDocument envio)
        {
            long inicial = long.Parse(Texto(envio, "NumeroNfseInicial")), final = long.Parse(Texto(envio, "NumeroNfseFinal"));
            List<Nfse> achadas = notas.FindAll(n => n.Cnpj == Texto(envio, "Cnpj") && long.Parse(n.Numero) >= inicial && long.Parse(n.Numero) <= final);
            if (achadas.Count == 0)
                return Mensagem("ConsultarNfseFaixaResposta", "E94", "Nenhuma NFS-e de " + inicial + " a " + final + ".", null);
            return "<ConsultarNfseFaixaResposta xmlns=\"" + NS + "\"><ListaNfse>" + Lista(achadas) + "</ListaNfse></ConsultarNfseFaixaResposta>";
        }

        private string Cancela(XmlDocument envio)
        {
            const string RAIZ = "CancelarNfseResposta";
            if (!AssinaturasValidas(envio))
                return Mensagem(RAIZ, "E01", "Assinatura inválida.", "Assine o pedido com o certificado do prestador.");
            string numero = Texto(envio, "Numero");
            Nfse nota = notas.Find(n => n.Cnpj == Texto(envio, "Cnpj") && n.Numero == numero);
            if (nota == null)
                return Mensagem(RAIZ, "E78", "NFS-e " + numero + " não encontrada.", "Confira o número da NFS-e.");
            if (nota.Cancelada)
                return Mensagem(RAIZ, "E79", "NFS-e " + numero + " já está cancelada.", "Nenhuma.");
            XmlDocument resposta = new XmlDocument();
            resposta.LoadXml("<" + RAIZ + " xmlns=\"" + NS + "\"><RetCancelamento><NfseCancelamento versao=\"20.01\"><ConfirmacaoCancelamento><PedidoCancelamento/><DataHora>" +
                DateTime.Now.ToString("s") + "</DataHora></ConfirmacaoCancelamento></NfseCancelamento></RetCancelamento></" + RAIZ + ">");
            XmlNode pedido = resposta.GetElementsByTagName("PedidoCancelamento", NS)[0];
            foreach (XmlNode no in envio.GetElementsByTagName("InfPedidoCancelamento", NS)[0].ParentNode.ChildNodes)
                pedido.AppendChild(resposta.ImportNode(no, true));
            nota.Comp.DocumentElement.AppendChild(nota.Comp.ImportNode(resposta.GetElementsByTagName("NfseCancelamento", NS)[0], true));
            nota.Cancelada = true;
            return resposta.OuterXml;
        }
    }
}
