using MimeKit;
using Renberen.Tools.VFP;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Renberen.Testes
{
    /// <summary>
    /// Enviam pelo substituto do servidor SMTP de stubs/Servidores, que tests/run sobe com esta conta e a pasta SMTP_PASTA.
    /// </summary>
    public class EmailTestes
    {
        /// <summary>
        /// Account, password and port must match what the server was started with; the GUID Assunto
        /// keeps every sent message identifiable.
        /// </summary>
        private static Email NovoEmail() => new Email
        {
            Conta = "teste@renberen.local",
            Senha = "segredo",
            SMTP = "127.0.0.1",
            Porta = 2525,
            Remetente = "loja@renberen.local",
            RemetenteNome = "Loja",
            Destinatario = "cliente@exemplo.com",
            Assunto = Guid.NewGuid().ToString("N"),
            Corpo = "Pedido separado."
        };

        /// <summary>
        /// Unique names in the temp folder; the files are not removed afterwards.
        /// </summary>
        private static string Arquivo(string extensao, string conteudo)
        {
            var arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extensao);
            File.WriteAllText(arquivo, conteudo);
            return arquivo;
        }

        /// <summary>
        /// Single fails the test if no file, or more than one, has the subject. Reading right after
        /// Enviar relies on the server having written the file before accepting the message.
        /// </summary>
        private static MimeMessage Recebida(string assunto) =>
            Directory.GetFiles(Environment.GetEnvironmentVariable("SMTP_PASTA"), "*.eml").Select(f => MimeMessage.Load(f)).Single(m => m.Subject == assunto);

        [Fact]
        public void EnviarEntregaMensagemCompleta()
        {
            var anexo = Arquivo(".txt", "nota fiscal");
            var imagem = Arquivo(".png", "imagem");
            var email = NovoEmail();
            // Two addresses separated by "; " must come out as two mailboxes in that order.
            email.Destinatario = "ana@exemplo.com; bia@exemplo.com";
            email.CorpoHTML = true;
            email.Corpo = "<p>Seu pedido</p><img src=\"cid:logo\">";
            email.Anexo = anexo;
            email.Imagem = imagem;
            email.ImagemId = "logo";
            email.ConfirmaRecebimento = true;
            // Together with the theory below, this checks the mapping 0 to Normal, 1 to NonUrgent
            // and 2 to Urgent.
            email.Prioridade = 2;

            Assert.Equal(1, email.Enviar());

            var mensagem = Recebida(email.Assunto);
            Assert.Equal(new[] { "ana@exemplo.com", "bia@exemplo.com" }, mensagem.To.Mailboxes.Select(m => m.Address));
            Assert.Equal("Loja", mensagem.From.Mailboxes.Single().Name);
            Assert.Equal(email.Corpo, mensagem.HtmlBody.Trim());
            Assert.Equal(Path.GetFileName(anexo), mensagem.Attachments.Single().ContentDisposition.FileName);
            Assert.Contains(mensagem.BodyParts, p => p.ContentId == "logo");
            // ConfirmaRecebimento must produce a read-receipt request addressed to Remetente.
            Assert.Equal("loja@renberen.local", mensagem.Headers["Disposition-Notification-To"]);
            Assert.Equal(MessagePriority.Urgent, mensagem.Priority);
        }

        [Fact]
        public void EnviarDeNovoDepoisDeCorrigirOErro()
        {
            var email = NovoEmail();
            email.Conta = "";
            // The same object is then corrected and reused, so a failed call must not leave state
            // that blocks the next send; ErroCodigo must return to 0.
            Assert.Throws<Exception>(() => email.Enviar());

            email.Conta = "teste@renberen.local";
            // Builds "a; b;", two paths with a trailing separator, which must yield exactly two
            // attachments and no empty third one.
            email.Anexo = Arquivo(".txt", "boleto") + "; " + Arquivo(".txt", "nota fiscal") + ";";
            Assert.Equal(1, email.Enviar());
            Assert.Equal(0, email.ErroCodigo);
            Assert.Equal(2, Recebida(email.Assunto).Attachments.Count());
        }

        [Theory]
        [InlineData(0, MessagePriority.Normal)]
        [InlineData(1, MessagePriority.NonUrgent)]
        public void ArquivoHtmlCorpoEPrioridadeEntramNaMensagem(int prioridade, MessagePriority esperada)
        {
            var email = NovoEmail();
            email.ArquivoHtmlCorpo = Arquivo(".html", "<h1>Promoção</h1>");
            email.Prioridade = prioridade;

            Assert.Equal(1, email.Enviar());

            var mensagem = Recebida(email.Assunto);
            Assert.Equal("<h1>Promoção</h1>", mensagem.HtmlBody.Trim());
            Assert.Equal(esperada, mensagem.Priority);
        }

        [Theory]
        [InlineData("", 2525, "", 100, "Conta inválida")]
        [InlineData("", 0, "", 400, "Porta SMTP inválida")]
        [InlineData("teste@renberen.local", 2525, "/nao/existe.html", 500, "Arquivo HTML do corpo do e-mail não encontrado")]
        public void EnviarValidaAntesDeConectar(string conta, int porta, string arquivoHtmlCorpo, int codigo, string mensagem)
        {
            var email = NovoEmail();
            email.Conta = conta;
            email.Porta = porta;
            email.ArquivoHtmlCorpo = arquivoHtmlCorpo;

            // The exception message and ErroMensagem must be the same text.
            Assert.Equal(mensagem, Assert.Throws<Exception>(() => email.Enviar()).Message);
            Assert.Equal(codigo, email.ErroCodigo);
            Assert.Equal(mensagem, email.ErroMensagem);
        }
    }
}
