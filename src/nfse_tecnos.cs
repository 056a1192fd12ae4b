// The city's messages (schema nfse_tecnos.xsd) as XmlSerializer classes in the ABRASF namespace,
// only the members the plug-in uses.
using System;
using System.Xml.Serialization;

namespace nfse_tecnos
{
    /// <summary>
    /// Member names must equal the element names exactly, because XmlSerializer matches them by
    /// name when no XmlEnum is given. Cnpj is 0 and Cpf is 1, the same values nfsetipos gives CNPJ
    /// and CPF. A cast between the two enums therefore keeps the choice, but a conversion by name
    /// would not, because the names differ in case.
    /// </summary>
    public enum ItemChoiceType
    {
        Cnpj,
        Cpf
    }

    public class tcCpfCnpj
    {
        /// <summary>
        /// The element name written for Item comes from ItemElementName: Cnpj gives &lt;Cnpj&gt;
        /// and Cpf gives &lt;Cpf&gt;. On reading, the serializer sets ItemElementName from
        /// whichever of the two elements it found.
        /// </summary>
        [XmlElement("Cnpj", typeof(string))]
        [XmlElement("Cpf", typeof(string))]
        [XmlChoiceIdentifier("ItemElementName")]
        public string Item;
        /// <summary>
        /// XmlIgnore keeps the choice field from being written as an element of its own.
        /// </summary>
        [XmlIgnore]
        public ItemChoiceType ItemElementName;
    }

    public class tcIdentificacaoPrestador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcIdentificacaoRps
    {
        public string Numero;
        public string Serie;
        /// <summary>
        /// An int cannot be null, so Tipo is always written, as 0 when never set. Numero and Serie
        /// are left out when they are null.
        /// </summary>
        public int Tipo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarLoteRpsEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public string Protocolo;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseRpsEnvio
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public tcIdentificacaoPrestador Prestador;
    }

    public class ConsultarNfseFaixaEnvioFaixa
    {
        public string NumeroNfseInicial;
        public string NumeroNfseFinal;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class ConsultarNfseFaixaEnvio
    {
        public tcIdentificacaoPrestador Prestador;
        public ConsultarNfseFaixaEnvioFaixa Faixa;
        /// <summary>
        /// Always written, as 0 when never set.
        /// </summary>
        public int Pagina;
    }

    public class tcIdentificacaoNfse
    {
        public string Numero;
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
        public int CodigoMunicipio;
    }

    public class tcInfPedidoCancelamento
    {
        /// <summary>
        /// Written as an attribute of InfPedidoCancelamento, not as a child element, unlike
        /// tcInfNfse.Id below.
        /// </summary>
        [XmlAttribute]
        public string Id;
        public tcIdentificacaoNfse IdentificacaoNfse;
        public int CodigoCancelamento;
        /// <summary>
        /// By XmlSerializer's Specified convention, CodigoCancelamento is written only when this
        /// field is true, and reading sets it to true when the element is present.
        /// </summary>
        [XmlIgnore]
        public bool CodigoCancelamentoSpecified;
    }

    public class tcPedidoCancelamento
    {
        public tcInfPedidoCancelamento InfPedidoCancelamento;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseEnvio
    {
        public tcPedidoCancelamento Pedido;
    }

    public class tcMensagemRetorno
    {
        public string Codigo;
        public string Mensagem;
        public string Correcao;
    }

    public class ListaMensagemRetorno
    {
        /// <summary>
        /// Repeated MensagemRetorno elements sit directly under ListaMensagemRetorno, with no
        /// wrapper element.
        /// </summary>
        [XmlElement("MensagemRetorno")]
        public tcMensagemRetorno[] MensagemRetorno;
    }

    public class tcMensagemRetornoLote
    {
        public tcIdentificacaoRps IdentificacaoRps;
        public string Codigo;
        public string Mensagem;
    }

    public class ListaMensagemRetornoLote
    {
        /// <summary>
        /// Without an XmlElement attribute, this array takes XmlSerializer's default shape: a
        /// MensagemRetorno wrapper holding elements named tcMensagemRetornoLote.
        /// </summary>
        public tcMensagemRetornoLote[] MensagemRetorno;
    }

    public class tcConfirmacaoCancelamento
    {
        public tcPedidoCancelamento Pedido;
        public DateTime DataHora;
    }

    public class tcCancelamentoNfse
    {
        public tcConfirmacaoCancelamento Confirmacao;
    }

    public class tcRetCancelamento
    {
        public tcCancelamentoNfse NfseCancelamento;
    }

    [XmlRoot(Namespace = "http://www.abrasf.org.br/nfse.xsd")]
    public class CancelarNfseResposta
    {
        /// <summary>
        /// The element written depends on Item's runtime type. On reading, Item becomes a
        /// ListaMensagemRetorno or a tcRetCancelamento according to the element found, so callers
        /// must test its type. Any other type in Item makes serialization throw.
        /// </summary>
        [XmlElement("ListaMensagemRetorno", typeof(ListaMensagemRetorno))]
        [XmlElement("RetCancelamento", typeof(tcRetCancelamento))]
        public object Item;
    }

    public class tcValoresNfse
    {
        public decimal BaseCalculo;
        /// <summary>
        /// The XSpecified pairs here and in the classes below follow the same convention: X is
        /// written only when XSpecified is true, and reading sets XSpecified to true when X is
        /// present.
        /// </summary>
        public bool BaseCalculoSpecified;
        public decimal Aliquota;
        public bool AliquotaSpecified;
        public decimal ValorIss;
        public bool ValorIssSpecified;
        /// <summary>
        /// ValorLiquidoNfse has no Specified pair, so it is always written, as 0 when unset.
        /// </summary>
        public decimal ValorLiquidoNfse;
    }

    public class tcEndereco
    {
        public string Endereco;
        public string Numero;
        public string Complemento;
        public string Bairro;
        public int CodigoMunicipio;
        public bool CodigoMunicipioSpecified;
        public string Uf;
        /// <summary>
        /// Held as text, so leading zeros survive a round trip. nfsetipos holds CodigoPais as an
        /// int, where "0123" would become 123.
        /// </summary>
        public string CodigoPais;
        public string Cep;
    }

    public class tcDadosPrestador
    {
        public tcEndereco Endereco;
    }

    public class tcIdentificacaoOrgaoGerador
    {
        public int CodigoMunicipio;
        public string Uf;
    }

    public class tcInfRps
    {
        public tcIdentificacaoRps IdentificacaoRps;
        /// <summary>
        /// A DateTime that was never set is written as 0001-01-01T00:00:00.
        /// </summary>
        public DateTime DataEmissao;
    }

    public class tcValoresDeclaracaoServico
    {
        public decimal ValorServicos;
        public decimal ValorDeducoes;
        public bool ValorDeducoesSpecified;
        public decimal ValorPis;
        public bool ValorPisSpecified;
        public decimal ValorCofins;
        public bool ValorCofinsSpecified;
        public decimal ValorInss;
        public bool ValorInssSpecified;
        public decimal ValorIr;
        public bool ValorIrSpecified;
        public decimal ValorCsll;
        public bool ValorCsllSpecified;
        public decimal OutrasRetencoes;
        public bool OutrasRetencoesSpecified;
        public decimal ValorIss;
        public bool ValorIssSpecified;
        public decimal Aliquota;
        public bool AliquotaSpecified;
        public decimal DescontoIncondicionado;
        public bool DescontoIncondicionadoSpecified;
        public decimal DescontoCondicionado;
        public bool DescontoCondicionadoSpecified;
    }

    public class tcDadosServico
    {
        public tcValoresDeclaracaoServico Valores;
        public int IssRetido;
        public int ResponsavelRetencao;
        public bool ResponsavelRetencaoSpecified;
        public string ItemListaServico;
        public int CodigoCnae;
        public bool CodigoCnaeSpecified;
        public string CodigoTributacaoMunicipio;
        public string Discriminacao;
        public int CodigoMunicipio;
        public string CodigoPais;
        public int ExigibilidadeISS;
        public int MunicipioIncidencia;
        public bool MunicipioIncidenciaSpecified;
        public string NumeroProcesso;
    }

    public class tcIdentificacaoTomador
    {
        public tcCpfCnpj CpfCnpj;
        public string InscricaoMunicipal;
    }

    public class tcContato
    {
        public string Telefone;
        public string Email;
    }

    public class tcDadosTomador
    {
        public tcIdentificacaoTomador IdentificacaoTomador;
        public string RazaoSocial;
        public tcEndereco Endereco;
        public tcContato Contato;
    }

    public class tcInfDeclaracaoPrestacaoServico
    {
        public tcInfRps Rps;
        public DateTime Competencia;
        public tcDadosServico Servico;
        public tcIdentificacaoPrestador Prestador;
        public tcDadosTomador Tomador;
        public int RegimeEspecialTributacao;
        public bool RegimeEspecialTributacaoSpecified;
        public int OptanteSimplesNacional;
        public int IncentivoFiscal;
    }

    public class tcDeclaracaoPrestacaoServico
    {
        public tcInfDeclaracaoPrestacaoServico InfDeclaracaoPrestacaoServico;
    }

    public class tcInfNfse
    {
        /// <summary>
        /// Without XmlAttribute, this Id maps to a child element named Id.
        /// </summary>
        public string Id;
        public string Numero;
        public string CodigoVerificacao;
        public DateTime DataEmissao;
        public tcValoresNfse ValoresNfse;
        public decimal ValorCredito;
        public bool ValorCreditoSpecified;
        /// <summary>
        /// Holds only the address, whereas nfsetipos.tcInfNfse carries the address directly as
        /// EnderecoPrestadorServico.
        /// </summary>
        public tcDadosPrestador PrestadorServico;
        public tcIdentificacaoOrgaoGerador OrgaoGerador;
        public tcDeclaracaoPrestacaoServico DeclaracaoPrestacaoServico;
    }
}
