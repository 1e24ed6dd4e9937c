/*
 * Tests UTalk against the local API, which keeps one open chat per organization and destination
 * phone. Each send is checked through Retorno (1 or 0), RetornoMensagem and ChatId: sends to one
 * phone share a chat, failures empty ChatId and report the server's detail or status, and closing
 * a chat makes the next send open a new one.
 */
using Renberen.Tools.VFP;
using System;
using System.IO;
using Xunit;

namespace Renberen.Testes
{
    /// <summary>
    /// Falam com o substituto da API do uTalk de stubs/Servidores, que tests/run sobe com este token e aponta por UTALK_URL.
    /// </summary>
    public class UTalkTestes
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test usually gets its own number and
        /// therefore its own chat.
        /// </summary>
        private readonly string _telefone = DateTime.Now.Ticks.ToString();

        private UTalk NovoUTalk(string token = "token-teste") => new UTalk
        {
            Token = token,
            DoTelefone = "5511900000000",
            ParaTelefone = _telefone,
            OrganizacaoId = "org-teste",
            Mensagem = "Seu pedido saiu para entrega."
        };

        [Fact]
        public void TextoEArquivoParaOMesmoTelefoneFicamNoMesmoChat()
        {
            var utalk = NovoUTalk();
            utalk.EnviarMensagem();
            Assert.Equal(1, utalk.Retorno);
            Assert.Equal("Mensagem Enviada com Sucesso", utalk.RetornoMensagem);
            // Later sends to the same phone must reuse this id while the chat stays open.
            var chatId = utalk.ChatId;
            Assert.False(string.IsNullOrEmpty(chatId));

            // Same chat for a file while Mensagem still holds the text.
            utalk.Arquivo = Path.GetTempFileName();
            File.WriteAllText(utalk.Arquivo, "boleto");
            utalk.EnviarMensagem();
            Assert.Equal(1, utalk.Retorno);
            Assert.Equal(chatId, utalk.ChatId);

            // With Arquivo still set, a file with no text must also be accepted.
            utalk.Mensagem = null;
            utalk.EnviarMensagem();
            Assert.Equal(1, utalk.Retorno);
        }

        [Fact]
        public void TokenErradoMostraODetalheDoErro()
        {
            var utalk = NovoUTalk("token-errado");
            utalk.EnviarMensagem();

            // On failure ChatId is emptied and RetornoMensagem carries the server's detail text.
            Assert.Equal(0, utalk.Retorno);
            Assert.Equal("Token de acesso inválido.", utalk.RetornoMensagem);
            Assert.Equal("", utalk.ChatId);
        }

        [Fact]
        public void ErroSemCorpoJsonMostraOStatus()
        {
            var urlBase = Environment.GetEnvironmentVariable("UTALK_URL");
            // No route answers the changed path, so the 404 has no JSON and the status line itself
            // becomes the message; the finally restores this process-wide variable for the other
            // tests.
            Environment.SetEnvironmentVariable("UTALK_URL", urlBase + "/inexistente");
            try
            {
                var utalk = NovoUTalk();
                utalk.EnviarMensagem();

                Assert.Equal(0, utalk.Retorno);
                Assert.Equal("404 Not Found", utalk.RetornoMensagem);
                Assert.Equal("", utalk.ChatId);
            }
            finally
            {
                Environment.SetEnvironmentVariable("UTALK_URL", urlBase);
            }
        }

        [Fact]
        public void EncerrarChatFechaSoOChatConhecido()
        {
            var utalk = NovoUTalk();
            utalk.EnviarMensagem();
            var chatId = utalk.ChatId;

            // The server answers 404 for an id it does not know in that organization.
            utalk.EncerrarChatMensagem("chat-desconhecido");
            Assert.Equal(0, utalk.Retorno);
            Assert.Equal("Falha ao Encerrar o Chat.", utalk.RetornoMensagem);

            utalk.EncerrarChatMensagem(chatId);
            Assert.Equal(1, utalk.Retorno);
            Assert.Equal("Chat Encerrado com Sucesso.", utalk.RetornoMensagem);

            // Closing removed the chat, so the same phone now gets a new id.
            utalk.EnviarMensagem();
            Assert.NotEqual(chatId, utalk.ChatId);
        }
    }
}
