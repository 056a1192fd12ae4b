// The integrator's part, and no more: loads the plug-in, runs one job on a request file, prints the reply.
//   integrador.exe urls | integrador.exe numero N | integrador.exe OPERACAO envio.xml [url [cert.pfx senha]]
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using nfsecomum;
using nfsetipos;

namespace integrador
{
    public static class Program
    {
        /// <summary>
        /// Loads the DLL from the executable's own folder, whatever the working directory is.
        /// Assembly.CreateInstance returns null when the type name is not found, and the cast lets
        /// that null through, so a wrong name only shows up as a NullReferenceException at the
        /// plug-in's first call.
        /// </summary>
        public static IPluginSolucao CarregaPlugin()
        {
            Assembly plugin = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugin_tecnos_novaprata.dll"));
            return (IPluginSolucao)plugin.CreateInstance("plugins.plugin_tecnos_novaprata");
        }

        /// <summary>
        /// The file's root element must be named like T and sit in the namespace of T's XmlRoot, or
        /// Deserialize throws InvalidOperationException. The using block closes the file on that
        /// path too.
        /// </summary>
        public static T LeEnvio<T>(string arquivo)
        {
            using (FileStream stream = File.OpenRead(arquivo))
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        }

        /// <summary>
        /// An explicit url always wins. Otherwise Ambiente "p" picks the production address, and
        /// any other value, null included, picks homologation. Example: Ambiente "h" with no url on
        /// the command line gives the plug-in's homologation URL.
        /// </summary>
        private static string Url(IPluginSolucao plugin, string ambiente, string url)
        {
            string producao = "", homologacao = "";
            plugin.RetornaURLs(ref producao, ref homologacao);
            return url ?? (ambiente == "p" ? producao : homologacao);
        }

        /// <summary>
        /// Operation names match exactly and case-sensitively. Each case reads the file as its own
        /// envelope type and hands it to the matching plug-in method, which gives its reply back
        /// through resposta. A plug-in that never assigns resposta makes this return "".
        /// </summary>
        public static string Executa(IPluginSolucao plugin, string operacao, string arquivo, string url, X509Certificate2 certificado)
        {
            string resposta = "";
            switch (operacao)
            {
                case "EnviarLoteRps":
                    BeltaroEnviarLoteRpsEnvio lote = LeEnvio<BeltaroEnviarLoteRpsEnvio>(arquivo);
                    plugin.BeltaroEnviarLoteRps(lote, Url(plugin, lote.Ambiente, url), certificado, ref resposta);
                    break;
                case "EnviarLoteRpsSincrono":
                    BeltaroEnviarLoteRpsEnvio loteSincrono = LeEnvio<BeltaroEnviarLoteRpsEnvio>(arquivo);
                    // Reads the same envelope type as EnviarLoteRps, and passes 1 and 0 as the
                    // tentativas and intervalo arguments.
                    plugin.BeltaroEnviarLoteRpsSincrono(loteSincrono, Url(plugin, loteSincrono.Ambiente, url), certificado, 1, 0, ref resposta);
                    break;
                case "ConsultarLoteRps":
                    BeltaroConsultarLoteRpsEnvio consultaLote = LeEnvio<BeltaroConsultarLoteRpsEnvio>(arquivo);
                    plugin.BeltaroConsultarLoteRps(consultaLote, Url(plugin, consultaLote.Ambiente, url), certificado, ref resposta);
                    break;
                case "ConsultarNfseRps":
                    BeltaroConsultarNfseRpsEnvio consultaRps = LeEnvio<BeltaroConsultarNfseRpsEnvio>(arquivo);
                    plugin.BeltaroConsultarNfseRps(consultaRps, Url(plugin, consultaRps.Ambiente, url), certificado, ref resposta);
                    break;
                case "ConsultarNfse":
                    BeltaroConsultarNfseEnvio consultaNfse = LeEnvio<BeltaroConsultarNfseEnvio>(arquivo);
                    plugin.BeltaroConsultarNfse(consultaNfse, Url(plugin, consultaNfse.Ambiente, url), certificado, ref resposta);
                    break;
                case "CancelarNfse":
                    BeltaroCancelarNfseEnvio cancelamento = LeEnvio<BeltaroCancelarNfseEnvio>(arquivo);
                    plugin.BeltaroCancelarNfse(cancelamento, Url(plugin, cancelamento.Ambiente, url), certificado, ref resposta);
                    break;
                default:
                    // Main does not catch this, so an unknown operation ends the process with an
                    // unhandled exception rather than with exit code 2.
                    throw new ArgumentException("Operação desconhecida: " + operacao);
            }
            return resposta;
        }

        public static int Main(string[] args)
        {
            // This check runs before the plug-in is loaded. "urls" may stand alone, but every
            // other first argument needs a second one. Example: "numero" alone prints the usage
            // line and returns 2.
            if (args.Length == 0 || (args[0] != "urls" && args.Length < 2))
            {
                Console.Error.WriteLine("uso: integrador.exe urls | numero N | OPERACAO envio.xml [url [certificado.pfx senha]]");
                return 2;
            }
            IPluginSolucao plugin = CarregaPlugin();
            if (args[0] == "urls")
            {
                string producao = "", homologacao = "";
                plugin.RetornaURLs(ref producao, ref homologacao);
                Console.WriteLine("producao: " + producao + Environment.NewLine + "homologacao: " + homologacao);
            }
            else if (args[0] == "numero")
                Console.WriteLine(plugin.retornaNumeroNfse(args[1]));
            else
            {
                // A certificate is built only when both the .pfx path and its password follow the
                // URL, which means five or more arguments. With four arguments the password is
                // missing and the call goes out with a null certificate. Exportable lets the
                // private key be exported later.
                X509Certificate2 certificado = args.Length > 4 ? new X509Certificate2(args[3], args[4], X509KeyStorageFlags.Exportable) : null;
                // Arguments are positional, so giving a certificate also means giving a URL. With
                // only two arguments url is null, and Url falls back to the plug-in's own
                // addresses.
                Console.WriteLine(Executa(plugin, args[0], args[1], args.Length > 2 ? args[2] : null, certificado));
            }
            // Returning 0 means only that a reply was printed; error messages inside the reply do
            // not change the exit code.
            return 0;
        }
    }
}
