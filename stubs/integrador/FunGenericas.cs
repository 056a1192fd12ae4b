// Stand-in for the integrator's library Funcoes (not the integrator's code): the prestador's settings
// from integrador_nfse.xml beside the program, and the integrator's NFS-e numbers.
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Funcoes
{
    public static class FunGenericas
    {
        // The text of tag under <prestador cnpj="..."> in integrador_nfse.xml; "" when absent.
        public static string CarregaTagIntegrador_nfse(string cnpj, string tag)
        {
            string arquivo = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "integrador_nfse.xml");
            if (!File.Exists(arquivo))
                return "";
            XmlDocument doc = new XmlDocument();
            doc.Load(arquivo);
            foreach (XmlElement prestador in doc.GetElementsByTagName("prestador"))
            {
                if (prestador.GetAttribute("cnpj") == cnpj && prestador[tag] != null)
                    return prestador[tag].InnerText;
            }
            return "";
        }

        // True when the prestador's NFS-e numbers are the city's own, not the integrator's 15 digits.
        public static bool CarregaParamNumeroNotaPrefeitura(string cnpj)
        {
            return CarregaTagIntegrador_nfse(cnpj, "NumeroNotaPrefeitura") == "S";
        }

        // The integrator's number (year + 11 digits) to the city's.
        public static string retornaNumeroNfse(string numeroNfse)
        {
            if (numeroNfse.Trim().Length > 11)
                numeroNfse = numeroNfse.Substring(4);
            return numeroNfse == "" ? "0" : long.Parse(numeroNfse).ToString();
        }

        // The reply's CompNfse elements as text, each NFS-e number turned into the integrator's
        // (year of DataEmissao + number in 11 digits) unless the prestador keeps the city's numbers.
        public static string MontaCompNfse(string xml, string cnpj)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            bool numeroPrefeitura = CarregaParamNumeroNotaPrefeitura(cnpj);
            StringBuilder lista = new StringBuilder();
            foreach (XmlElement comp in doc.GetElementsByTagName("CompNfse", "*"))
            {
                foreach (XmlElement inf in comp.GetElementsByTagName("InfNfse", "*"))
                {
                    XmlElement numero = inf["Numero", inf.NamespaceURI];
                    if (!numeroPrefeitura && numero != null)
                        numero.InnerText = inf["DataEmissao", inf.NamespaceURI].InnerText.Substring(0, 4) + numero.InnerText.PadLeft(11, '0');
                }
                lista.Append(comp.OuterXml);
            }
            return lista.ToString();
        }
    }
}
