/*
 * Exercises the plugin end to end against a local server that the class fixture starts once and
 * stops after every test in the class has run. Each helper loads a sample request from the output
 * folder's envio directory and changes one field. It then calls the plugin with the localhost URL
 * and the test certificate, and returns the response XML, which the tests read with a
 * namespace-blind tag lookup. The server keeps state across tests, so an NFS-e issued by one call
 * can be queried and cancelled by later calls, and each test uses its own RPS numbers.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using System.Xml.Schema;
using integrador;
using nfsecomum;
using nfsetipos;
using Xunit;

namespace tests
{
    // The city's services' stand-in on its ports for the tests of this class.
    public class Servicos : IDisposable
    {
        /// <summary>
        /// xUnit builds one fixture for the whole class, so this server and everything it stores is
        /// shared by all tests below.
        /// </summary>
        private readonly tecnos.Servidor servidor = new tecnos.Servidor();

        public Servicos()
        {
            servidor.Inicia();
        }

        public void Dispose()
        {
            servidor.Para();
        }
    }

    public class PluginTests : IClassFixture<Servicos>
    {
        private const string URL = "http://localhost";
        private static readonly string pasta = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// xUnit creates a new test-class instance per test, so the plugin and the certificate
        /// below are loaded again for every test.
        /// </summary>
        private readonly IPluginSolucao plugin = Program.CarregaPlugin();
        private readonly X509Certificate2 certificado = new X509Certificate2(Path.Combine(pasta, "teste.pfx"), "senha");

        private static T Envio<T>(string operacao)
        {
            // Reads a fresh copy of the sample request every time, so changes made by one helper
            // never carry over to another call.
            return Program.LeEnvio<T>(Path.Combine(pasta, "envio", operacao + ".xml"));
        }

        private static XmlNodeList Tags(string xml, string nome)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // The "*" namespace matches the local name in any namespace, so assertions do not
            // depend on the prefixes the server or plugin emits.
            return doc.GetElementsByTagName(nome, "*");
        }

        /// <summary>
        /// Only the first RPS of the sample batch is renumbered, and the optional callback can
        /// change more of that RPS before it is sent.
        /// </summary>
        private string EnviaLote(string numeroRps, Action<tcInfDeclaracaoPrestacaoServico> altera = null)
        {
            BeltaroEnviarLoteRpsEnvio lote = Envio<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            tcInfDeclaracaoPrestacaoServico inf = lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico;
            inf.Rps.IdentificacaoRps.Numero = numeroRps;
            if (altera != null)
                altera(inf);
            // The plugin writes its answer through the ref parameter, and the empty string is what
            // comes back if it never assigns it.
            string resposta = "";
            plugin.BeltaroEnviarLoteRps(lote, URL, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaLote(string protocolo)
        {
            BeltaroConsultarLoteRpsEnvio consulta = Envio<BeltaroConsultarLoteRpsEnvio>("ConsultarLoteRps");
            consulta.ConsultarLoteRpsEnvio.Protocolo = protocolo;
            string resposta = "";
            plugin.BeltaroConsultarLoteRps(consulta, URL, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaRps(string numeroRps)
        {
            BeltaroConsultarNfseRpsEnvio consulta = Envio<BeltaroConsultarNfseRpsEnvio>("ConsultarNfseRps");
            consulta.ConsultarNfseRpsEnvio.IdentificacaoRps.Numero = numeroRps;
            string resposta = "";
            plugin.BeltaroConsultarNfseRps(consulta, URL, certificado, ref resposta);
            return resposta;
        }

        private string ConsultaNfse(string numeroNfse)
        {
            BeltaroConsultarNfseEnvio consulta = Envio<BeltaroConsultarNfseEnvio>("ConsultarNfse");
            // The number is placed as the start of a range, and only the start is changed from the
            // sample.
            consulta.ConsultarNfseFaixaEnvio.Faixa.NumeroNfseInicial = numeroNfse;
            string resposta = "";
            plugin.BeltaroConsultarNfse(consulta, URL, certificado, ref resposta);
            return resposta;
        }

        private string Cancela(string numeroNfse)
        {
            BeltaroCancelarNfseEnvio cancelamento = Envio<BeltaroCancelarNfseEnvio>("CancelarNfse");
            cancelamento.CancelarNfseEnvio.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero = numeroNfse;
            string resposta = "";
            plugin.BeltaroCancelarNfse(cancelamento, URL, certificado, ref resposta);
            return resposta;
        }

        [Fact]
        public void RetornaURLs_da_producao_e_da_homologacao()
        {
            string producao = "", homologacao = "";
            plugin.RetornaURLs(ref producao, ref homologacao);
            Assert.Equal("http://novaprata.nfse-tecnos.com.br", producao);
            Assert.Equal("http://homologaprata.nfse-tecnos.com.br", homologacao);
        }

        [Fact]
        public void RetornaNumeroNfse_tira_o_ano_do_numero_do_integrador()
        {
            // The full 15-digit number loses its first four digits and its leading zeros, and
            // "045" loses just its leading zero.
            Assert.Equal("123", plugin.retornaNumeroNfse("202600000000123"));
            Assert.Equal("45", plugin.retornaNumeroNfse("045"));
        }

        [Fact]
        public void EnviarLoteRps_assinado_recebe_protocolo()
        {
            string resposta = EnviaLote("101");
            Assert.Equal("1", Tags(resposta, "NumeroLote")[0].InnerText);
            // The protocol from the send is used to query the batch, and the returned batch must
            // hold exactly one Signature, so the note comes back signed.
            Assert.Single(Tags(ConsultaLote(Tags(resposta, "Protocolo")[0].InnerText), "Signature"));

            // Text with "&" and "<" and a tomador with no address must still be accepted, and the
            // query by RPS must return the text unescaped and unchanged.
            resposta = EnviaLote("102", inf => { inf.Servico.Discriminacao = "Peças & serviços <urgentes>"; inf.Tomador.Endereco = null; });
            Assert.NotEmpty(Tags(resposta, "Protocolo"));
            Assert.Equal("Peças & serviços <urgentes>", Tags(ConsultaRps("102"), "Discriminacao")[0].InnerText);
        }

        [Fact]
        public void EnviarLoteRpsSincrono_nao_esta_implementado()
        {
            string resposta = "";
            plugin.BeltaroEnviarLoteRpsSincrono(Envio<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps"), URL, certificado, 1, 0, ref resposta);
            // Instead of throwing, the plugin returns a message response whose first Mensagem says
            // the operation is not implemented.
            Assert.Contains("não implementada", Tags(resposta, "Mensagem")[0].InnerText);
        }

        [Fact]
        public void ConsultarLoteRps_devolve_a_nfse_com_o_numero_do_integrador()
        {
            string resposta = ConsultaLote(Tags(EnviaLote("201"), "Protocolo")[0].InnerText);
            Assert.Equal("4", Tags(resposta, "Situacao")[0].InnerText);
            XmlNode inf = Tags(resposta, "InfNfse")[0];
            // The number the integrator sees has 15 characters and starts with the four-digit year
            // of DataEmissao, which is the form that retornaNumeroNfse shortens.
            Assert.Equal(15, inf["Numero"].InnerText.Length);
            Assert.StartsWith(inf["DataEmissao"].InnerText.Substring(0, 4), inf["Numero"].InnerText);
            // The RPS number is read inside InfNfse, so it must be the one sent and not a match
            // elsewhere in the response.
            Assert.Equal("201", Tags(inf.OuterXml, "IdentificacaoRps")[0]["Numero"].InnerText);
        }

        [Fact]
        public void ConsultarNfseRps_devolve_a_nfse_do_rps()
        {
            EnviaLote("301");
            string resposta = ConsultaRps("301");
            Assert.Equal("301", Tags(resposta, "IdentificacaoRps")[0]["Numero"].InnerText);
            Assert.Single(Tags(resposta, "CompNfse"));
        }

        [Fact]
        public void ConsultarNfse_devolve_a_nfse_do_numero()
        {
            EnviaLote("401");
            XmlNode inf = Tags(ConsultaRps("401"), "InfNfse")[0];
            // The full number from the RPS query is used in the number query, and both answers
            // must carry the same verification code, so both name the same note.
            Assert.Equal(inf["CodigoVerificacao"].InnerText, Tags(ConsultaNfse(inf["Numero"].InnerText), "CodigoVerificacao")[0].InnerText);
        }

        [Fact]
        public void CancelarNfse_confirma_uma_vez_e_a_nfse_aparece_cancelada()
        {
            EnviaLote("501");
            string numero = Tags(ConsultaRps("501"), "InfNfse")[0]["Numero"].InnerText;

            string resposta = Cancela(numero);
            // The confirmation carries the short number, so it equals retornaNumeroNfse applied to
            // the full number that was sent.
            Assert.Equal(plugin.retornaNumeroNfse(numero), Tags(resposta, "Confirmacao")[0].SelectSingleNode("descendant::*[local-name()='Numero']").InnerText);
            Assert.NotEmpty(Tags(resposta, "DataHora")[0].InnerText);
            XmlNodeList cancelamento = Tags(ConsultaRps("501"), "NfseCancelamento");
            // After cancelling, the RPS query shows a signed cancellation record inside the note.
            Assert.Single(Tags(cancelamento[0].OuterXml, "Signature"));

            // A second cancellation of the same note must come back as a message list directly
            // under the response, with no RetCancelamento element.
            resposta = Cancela(numero);
            Assert.Equal("CancelarNfseResposta", Tags(resposta, "ListaMensagemRetorno")[0].ParentNode.Name);
            Assert.Empty(Tags(resposta, "RetCancelamento"));
        }

        [Fact]
        public void Mensagens_do_servico_sem_correcao_ao_enviar_rps_repetido_e_ao_consultar_o_que_nao_existe()
        {
            EnviaLote("601");
            // Sending RPS 601 again is rejected, so no protocol comes back, and the message names
            // the repeated number.
            string resposta = EnviaLote("601");
            Assert.Empty(Tags(resposta, "Protocolo"));
            Assert.Contains("601", Tags(resposta, "MensagemRetorno")[0]["Mensagem"].InnerText);

            resposta = ConsultaLote("999999");
            // A protocol that does not exist still gets a batch answer, with Situacao 3 and a
            // message that names the protocol.
            Assert.Equal("3", Tags(resposta, "Situacao")[0].InnerText);
            Assert.Contains("999999", Tags(resposta, "MensagemRetorno")[0]["Mensagem"].InnerText);
            Assert.Equal("E93", Tags(ConsultaRps("999999"), "Codigo")[0].InnerText);
            Assert.Equal("E94", Tags(ConsultaNfse("999999"), "Codigo")[0].InnerText);
        }

        [Fact]
        public void Consulta_que_falha_no_esquema_nao_e_enviada()
        {
            // A null protocol fails schema validation inside the plugin, and the exception ends
            // the call before any request is sent.
            Assert.Throws<XmlSchemaValidationException>(() => ConsultaLote(null));
        }

        [Fact]
        public void Tomador_vai_como_Cpf_ou_Cnpj_pelo_tamanho()
        {
            // The cast reaches the conversion methods, which are not part of IPluginSolucao.
            plugins.plugin_tecnos_novaprata novaprata = (plugins.plugin_tecnos_novaprata)plugin;
            BeltaroEnviarLoteRpsEnvio lote = Envio<BeltaroEnviarLoteRpsEnvio>("EnviarLoteRps");
            tcCpfCnpj tomador = lote.EnviarLoteRpsEnvio.LoteRps.ListaRps[0].InfDeclaracaoPrestacaoServico.Tomador.IdentificacaoTomador.CpfCnpj;
            // The sample's 11-digit document is written as Cpf, and the 14-digit one set next is
            // written as Cnpj, so the tag is chosen by length.
            Assert.Contains("<Cpf>12345678909</Cpf>", novaprata.ConverteEnviarLoteRpsEnvio(lote));
            tomador.Item = "99888777000166";
            Assert.Contains("<Cnpj>99888777000166</Cnpj>", novaprata.ConverteEnviarLoteRpsEnvio(lote));
        }

        [Fact]
        public void ConverteCancelarNfseResposta_mensagens_e_confirmacao()
        {
            plugins.plugin_tecnos_novaprata novaprata = (plugins.plugin_tecnos_novaprata)plugin;
            nfse_tecnos.CancelarNfseResposta mensagens = new nfse_tecnos.CancelarNfseResposta();
            mensagens.Item = new nfse_tecnos.ListaMensagemRetorno
            {
                MensagemRetorno = new[] { new nfse_tecnos.tcMensagemRetorno { Codigo = "E79", Mensagem = "Já cancelada.", Correcao = "Nenhuma." } }
            };
            // A message list on the plugin's side becomes the common ListaMensagemRetorno, keeping
            // Codigo and Correcao.
            ListaMensagemRetorno lista = (ListaMensagemRetorno)novaprata.ConverteCancelarNfseResposta(mensagens).Item;
            Assert.Equal("E79", lista.MensagemRetorno[0].Codigo);
            Assert.Equal("Nenhuma.", lista.MensagemRetorno[0].Correcao);

            nfse_tecnos.tcInfPedidoCancelamento pedido = new nfse_tecnos.tcInfPedidoCancelamento
            {
                Id = "c1",
                CodigoCancelamento = 2,
                IdentificacaoNfse = new nfse_tecnos.tcIdentificacaoNfse { Numero = "7", CpfCnpj = new nfse_tecnos.tcCpfCnpj { Item = "11222333000181" }, CodigoMunicipio = 4313300 }
            };
            nfse_tecnos.CancelarNfseResposta confirmacao = new nfse_tecnos.CancelarNfseResposta();
            confirmacao.Item = new nfse_tecnos.tcRetCancelamento
            {
                NfseCancelamento = new nfse_tecnos.tcCancelamentoNfse
                {
                    Confirmacao = new nfse_tecnos.tcConfirmacaoCancelamento
                    {
                        Pedido = new nfse_tecnos.tcPedidoCancelamento { InfPedidoCancelamento = pedido },
                        DataHora = new DateTime(2026, 12, 15, 10, 0, 0)
                    }
                }
            };
            // A confirmation becomes a RetCancelamento whose first NfseCancelamento keeps the
            // number, CpfCnpj, cancellation code and time from the request.
            tcConfirmacaoCancelamento destino = ((RetCancelamento)novaprata.ConverteCancelarNfseResposta(confirmacao).Item).NfseCancelamento[0].Confirmacao;
            Assert.Equal("7", destino.Pedido.InfPedidoCancelamento.IdentificacaoNfse.Numero);
            Assert.Equal("11222333000181", destino.Pedido.InfPedidoCancelamento.IdentificacaoNfse.CpfCnpj.Item);
            Assert.Equal(2, destino.Pedido.InfPedidoCancelamento.CodigoCancelamento);
            Assert.Equal(new DateTime(2026, 12, 15, 10, 0, 0), destino.DataHora);
        }
    }
}
