// Stand-in for the integrator's library nfsecomum (not the integrator's code): the interface its
// plug-ins implement, its log, its not-implemented answer, XML signing and schema validation.
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;
using System.Xml.Schema;
using nfsetipos;

namespace nfsecomum
{
    public interface IPluginSolucao
    {
        void RetornaURLs(ref string producao, ref string homologacao);
        string retornaNumeroNfse(string numeroNfse);
        void BeltaroEnviarLoteRps(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroEnviarLoteRpsSincrono(BeltaroEnviarLoteRpsEnvio envio, string url, X509Certificate2 certificado, int tentativas, int intervalo, ref string resposta);
        void BeltaroConsultarLoteRps(BeltaroConsultarLoteRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfseRps(BeltaroConsultarNfseRpsEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroConsultarNfse(BeltaroConsultarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
        void BeltaroCancelarNfse(BeltaroCancelarNfseEnvio envio, string url, X509Certificate2 certificado, ref string resposta);
    }

    public static class Log
    {
        public static void WriteLine(string linha)
        {
            File.AppendAllText("integrador.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + linha + Environment.NewLine);
        }
    }

    public static class Rotinas
    {
        public static string OperacaoNaoImplementada(string operacao)
        {
            return "<" + operacao + "Resposta xmlns=\"http://www.abrasf.org.br/nfse.xsd\"><ListaMensagemRetorno><MensagemRetorno>" +
                "<Codigo>E999</Codigo><Mensagem>Operação " + operacao + " não implementada para este município.</Mensagem>" +
                "<Correcao>Use outra operação.</Correcao></MensagemRetorno></ListaMensagemRetorno></" + operacao + "Resposta>";
        }
    }

    public static class AssinadorXml
    {
        // The plug-ins' Ids need not be NCNames (they may start with a digit): find them by the attribute itself.
        private class SignedXmlPorAtributo : SignedXml
        {
            private readonly string atributoId;

            public SignedXmlPorAtributo(XmlDocument doc, string atributoId) : base(doc)
            {
                this.atributoId = atributoId;
            }

            /// <summary>
            /// Unlike SignedXml's own lookup, which tries Id, id and ID and rejects a value found
            /// on more than one element, this returns the first element in document order whose
            /// atributoId attribute matches, and null if none does.
            /// </summary>
            public override XmlElement GetIdElement(XmlDocument document, string idValue)
            {
                foreach (XmlElement elemento in document.GetElementsByTagName("*"))
                    if (elemento.GetAttribute(atributoId) == idValue)
                        return elemento;
                return null;
            }
        }

        // Signs each element named tag, referenced by its attribute atributoId; the Signature goes right after it.
        public static void AssinaXML(X509Certificate2 certificado, string tag, string atributoId, string x, ref XmlDocument doc)
        {
            XmlNodeList elementos = doc.GetElementsByTagName(tag, "*");
            for (int i = 0; i < elementos.Count; i++)
            {
                XmlElement elemento = (XmlElement)elementos[i];
                SignedXml assinatura = new SignedXmlPorAtributo(doc, atributoId);
                assinatura.SigningKey = certificado.PrivateKey;
                Reference referencia = new Reference("#" + elemento.GetAttribute(atributoId));
                referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
                referencia.AddTransform(new XmlDsigC14NTransform());
                assinatura.AddReference(referencia);
                assinatura.KeyInfo = new KeyInfo();
                assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
                assinatura.ComputeSignature();
                elemento.ParentNode.InsertAfter(doc.ImportNode(assinatura.GetXml(), true), elemento);
            }
        }
    }

    public static class ValidadorXml
    {
        // Validates doc against the schema file xsd beside the running program; throws with the errors found.
        public static void ValidaXML(string ns, string xsd, XmlDocument doc)
        {
            doc.Schemas = new XmlSchemaSet();
            doc.Schemas.Add(ns, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, xsd));
            string erros = "";
            doc.Validate(delegate (object sender, ValidationEventArgs e) { erros += e.Message + Environment.NewLine; });
            if (erros != "")
                throw new XmlSchemaValidationException("XML inválido para " + xsd + ":" + Environment.NewLine + erros);
        }
    }
}
