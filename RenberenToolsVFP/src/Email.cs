/*
 * Sends one email over SMTP using settings that a COM client puts into properties before calling
 * Enviar. Enviar first validates those settings and records a numeric code and message in
 * ErroCodigo and ErroMensagem. It then builds a MIME message with recipients, body, attachments,
 * inline images, a receipt request and a priority, and connects, authenticates and sends with
 * MailKit. Every failure is reported both by an exception and by the two error properties, which
 * each call resets when it starts.
 */
using MimeKit;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Renberen.Tools.VFP
{
    /// <summary>
    /// AutoDual exposes the public properties and Enviar to COM callers. Settings persist between
    /// calls, but Enviar writes back a normalized Destinatario and a filled-in Tempo_Limite.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("RenberenToolsVFP.Email")]
    [ComVisible(true)]
    [Description("Classe para envio de email")]
    public class Email
    {
        private string vconta;
        private string vremetente;
        private string vremetentenome;
        private string vdestinatario;
        private string vdestinatarionome;
        private string vassunto;
        private string vcorpo;
        private bool vcorpohtml;
        private bool vhabilitassl;
        private string vsmtp;
        private int vporta;
        private string vsenha;
        private bool vconfirmarecebimento;
        private string vanexo;
        private int vprioridade;
        private string vimagem;
        private string vimagemid;
        /// <summary>
        /// Set by the validation steps and by the catch block; each Enviar starts it again at zero.
        /// </summary>
        private int verrocodigo;
        private string verromensagem = "";
        private int vtempo_limite;
        private int vsoquete_seguranca;
        private string varquivohtmlcorpo = "";

        public string Conta { [Description("Nome da conta para Autenticação")] get => vconta; set => vconta = value; }

        public string Remetente { [Description("Email do Remetente")] get => vremetente; set => vremetente = value; }

        public string RemetenteNome { [Description("Nome do Remetente")] get => vremetentenome; set => vremetentenome = value; }

        public string Destinatario { [Description("Email do Destinatário(s) (Separado com ; para mais de um destinatário)")] get => vdestinatario; set => vdestinatario = value; }

        public string DestinatarioNome { [Description("Nome do Destinatario")] get => vdestinatarionome; set => vdestinatarionome = value; }

        public string Assunto { [Description("Assunto do Email")] get => vassunto; set => vassunto = value; }

        public string Corpo { [Description("Mensagem do Email (corpo)")] get => vcorpo; set => vcorpo = value; }

        public bool CorpoHTML { [Description("Específica se o corpo do email é em HTML (.T. ou .F.)")] get => vcorpohtml; set => vcorpohtml = value; }

        public bool HabilitaSSL { [Description("Habilita protocolo de segurança SSL")] get => vhabilitassl; set => vhabilitassl = value; }

        public string SMTP { [Description("Servidor SMTP")] get => vsmtp; set => vsmtp = value; }

        public int Porta { [Description("Número da porta SMTP")] get => vporta; set => vporta = value; }

        public string Senha { [Description("Senha para autenticação")] get => vsenha; set => vsenha = value; }

        public bool ConfirmaRecebimento { [Description("Confirma recebimento do email (.T. ou .F.)")] get => vconfirmarecebimento; set => vconfirmarecebimento = value; }

        public string Anexo { [Description("Arquivos anexos (Separado com ; para mais de um arquivo)")] get => vanexo; set => vanexo = value; }

        public int Prioridade { [Description("Prioridade do email (0-normal, 1-baixa, 2-alta)")] get => vprioridade; set => vprioridade = value; }

        public string Imagem { [Description("Imagen(s) do email (Separado com ; para mais de um arquivo)")] get => vimagem; set => vimagem = value; }

        public string ImagemId { [Description("ID(s) de Imagen(s) (Separado com ; para mais de um arquivo de imagem)")] get => vimagemid; set => vimagemid = value; }

        [DefaultValue(0)]
        public int ErroCodigo { [Description("Código do erro de envio do e-mail")] get => verrocodigo; set => verrocodigo = value; }

        [DefaultValue("")]
        public string ErroMensagem { [Description("Mensagem do erro de envio do e-mail")] get => verromensagem; set => verromensagem = value; }

        [DefaultValue("")]
        public string ArquivoHtmlCorpo { [Description("Arquivo HTML do Corpo do e-mail")] get => varquivohtmlcorpo; set => varquivohtmlcorpo = value; }

        [DefaultValue(120000)]
        public int Tempo_Limite { [Description("Tempo Limite para enviar o email em milisegundos")] get => vtempo_limite; set => vtempo_limite = value; }


        [Description("Envia o Email Versão Anterior")]
        public int Enviar()
        {
            // These are cleared first so that a failure left from an earlier call can't make this
            // call throw at the check below.
            verrocodigo = 0;
            verromensagem = "";

            // The checks don't stop at the first failure. Each failing check overwrites the code
            // and message, so the last one wins: an empty Conta with Porta 0 leaves 400 and "Porta
            // SMTP inválida". SMTP and Senha are not checked.
            if (string.IsNullOrEmpty(vconta))
            {
                verrocodigo = 100;
                verromensagem = "Conta inválida";
            }

            if (string.IsNullOrEmpty(vremetente))
            {
                verrocodigo = 200;
                verromensagem = "Remetente inválido";
            }

            if (string.IsNullOrEmpty(vdestinatario))
            {
                verrocodigo = 300;
                verromensagem = "Destinatário inválido";
            }

            if (vporta <= 0)
            {
                verrocodigo = 400;
                verromensagem = "Porta SMTP inválida";
            }

            // This is checked only when a path is given, since an empty ArquivoHtmlCorpo means the
            // body comes from Corpo alone.
            if (!string.IsNullOrEmpty(varquivohtmlcorpo))
                if (!File.Exists(varquivohtmlcorpo))
                {
                    verrocodigo = 500;
                    verromensagem = "Arquivo HTML do corpo do e-mail não encontrado";
                }

            // This throw is outside the try below, so it carries the plain validation text without
            // the code suffix that the catch adds.
            if (verrocodigo > 0)
            {
                throw new Exception(verromensagem);
            }

            // DefaultValue(120000) on Tempo_Limite initializes nothing, and the field starts at 0.
            // This line supplies the 120-second value, which stays in the property afterwards.
            if (vtempo_limite <= 0)
            {
                vtempo_limite = 120000;
            }

            vdestinatario = vdestinatario.Replace(" ", "").Replace(";", "; ");

            try
            {
                using (var message = new MimeMessage())
                {
                    message.From.Add(new MailboxAddress(vremetentenome, vremetente));

                    bool destino_multiplo = false;
                    List<InternetAddress> destinos = new List<InternetAddress>();
                    if (vdestinatario.Contains(";"))
                    {
                        string[] dest = vdestinatario.Split(';');
                        if (dest.Length > 0)
                        {
                            destino_multiplo = true;

                            foreach (var dest_unico in dest)
                            {
                                if (!string.IsNullOrEmpty(dest_unico.Trim()))
                                {
                                    // A malformed piece makes Parse throw, and the catch then
                                    // reports it under that exception's HResult.
                                    destinos.Add(InternetAddress.Parse(dest_unico.Trim()));
                                }
                            }
                        }
                    }

                    if (destino_multiplo)
                    {
                        message.To.AddRange(destinos);
                    }
                    else
                    {
                        // For a single address, a set DestinatarioNome is paired with the address.
                        // Without a name, the raw text is parsed as an address.
                        message.To.Add(string.IsNullOrEmpty(vdestinatarionome) ? InternetAddress.Parse(Destinatario) : new MailboxAddress(DestinatarioNome, Destinatario));
                    }

                    message.Subject = Assunto;

                    var builder = new BodyBuilder();

                    if (vcorpohtml)
                    {
                        builder.HtmlBody = Corpo;
                    }
                    else
                    {
                        builder.TextBody = Corpo;
                    }

                    // A body file replaces any HtmlBody taken from Corpo. If CorpoHTML is false,
                    // Corpo stays as the text part and the message carries both text and HTML
                    // alternatives.
                    if (!string.IsNullOrEmpty(varquivohtmlcorpo))
                    {
                        builder.HtmlBody = File.ReadAllText(varquivohtmlcorpo);
                    }

                    if (!string.IsNullOrEmpty(vanexo))
                    {
                        // Each path is trimmed, and empty pieces, such as the one after a trailing
                        // ";", are skipped.
                        foreach (var anexo_unico in vanexo.Split(';'))
                        {
                            if (!string.IsNullOrEmpty(anexo_unico.Trim()))
                            {
                                // Attachments.Add reads the file at once, so a missing path throws
                                // here and surfaces through the catch.
                                builder.Attachments.Add(anexo_unico.Trim());
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(vimagem))
                    {
                        string[] arquivos = vimagem.Split(';');
                        // ImagemId must be set whenever Imagem is; the two lists are paired by
                        // position, and the i-th id becomes the Content-ID the HTML body refers
                        // to. An unset ImagemId counts as no ids at all.
                        string[] arquivos_ids = vimagemid?.Split(';') ?? new string[0];

                        // Empty pieces count too. "a.png;b.png;" splits into 3 entries against 2
                        // for "x;y", so this check fails. With equal counts, an empty image entry
                        // is skipped along with its id.
                        if (arquivos.Length != arquivos_ids.Length)
                        {
                            verrocodigo = 1000;
                            verromensagem = "A propriedade [Imagem] tem um número diferente de elementos da propriedade [ImagemId]";
                            throw new Exception(verromensagem);
                        }

                        for (int i = 0; i < arquivos.Length; i++)
                        {
                            var arquivo_img = arquivos[i].Trim();
                            var arquivo_img_id = arquivos_ids[i].Trim();

                            if (!string.IsNullOrEmpty(arquivo_img))
                            {
                                // LinkedResources.Add also reads the file now, so a missing image
                                // throws the same way a missing attachment does.
                                var img = builder.LinkedResources.Add(arquivo_img);
                                img.ContentId = arquivo_img_id;
                            }
                        }
                    }

                    // Confirm Receipt
                    if (vconfirmarecebimento)
                    {
                        // The header asks the receiving client for a read receipt sent to the
                        // sender address; whether one is sent depends on that client.
                        message.Headers.Add("Disposition-Notification-To", Remetente);
                    }

                    // Priority: 0-normal, 1-baixa, 2-alta
                    message.Priority = vprioridade == 1 ? MessagePriority.NonUrgent : vprioridade == 2 ? MessagePriority.Urgent : MessagePriority.Normal;

                    // This runs after every builder change because the body parts are built at
                    // this moment; later builder edits would not reach the message.
                    message.Body = builder.ToMessageBody();

                    using (var client = new MailKit.Net.Smtp.SmtpClient())
                    {
                        // Skips the certificate revocation lookup during the TLS handshake, so
                        // connecting doesn't depend on reaching revocation servers.
                        client.CheckCertificateRevocation = false;
                        // With MailKit's bool overload, true starts TLS right on connect, and
                        // false uses STARTTLS only if the server offers it.
                        client.Connect(SMTP, Porta, vhabilitassl);
                        client.Authenticate(Conta, Senha);
                        // The timeout is set after Connect and Authenticate, so those two run
                        // under the client's earlier timeout and Tempo_Limite governs Send and
                        // Disconnect.
                        client.Timeout = Tempo_Limite;
                        client.Send(message);

                        client.Disconnect(true);
                    }
                }

                // Every failure throws, so 1 is the only value Enviar returns.
                return 1;
            }
            catch (Exception exc)
            {
                // A validation code such as 1000 is kept; any other failure stores the HResult of
                // the caught exception.
                verrocodigo = verrocodigo > 0 ? verrocodigo : exc.HResult;
                verromensagem = exc.Message;

                // The rethrown text appends the code. A count mismatch, for example, gives its
                // message followed by "\n Geral Código Erro: 1000".
                throw new Exception(exc.Message + "\n Geral Código Erro: " + verrocodigo.ToString());
            }
        }
    }

}
