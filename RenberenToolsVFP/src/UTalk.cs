/*
 * Sends a text or file message through the messaging service's HTTP API and can later close a
 * chat. A COM client sets Token, DoTelefone, ParaTelefone, OrganizacaoId, Mensagem and optionally
 * Arquivo, then calls EnviarMensagem. That method posts JSON or multipart form data and fills
 * Retorno, RetornoMensagem and ChatId from the response. EncerrarChatMensagem takes a chat id,
 * such as ChatId from a send, and marks that chat as no longer open. Both calls block on the async
 * methods of one HttpClient kept per instance.
 */
using Renberen.Tools.VFP.Models.UTalk;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;


namespace Renberen.Tools.VFP
{
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("RenberenToolsVFP.UTalk")]
    [ComVisible(true)]
    [Description("Classe para envio de mensagens pelo WhatsApp - UTalk")]
    public class UTalk
    {
        /// <summary>
        /// The client is created once per instance and reused. Each call rewrites its default
        /// Authorization header from Token, so changing Token between calls takes effect.
        /// </summary>
        private readonly HttpClient _httpClient;
        private string _token { get; set; }

        public string Token
        {
            [Description("Token para Autenticação com o UTalk")]
            get
            {
                return _token;
            }

            set
            {
                _token = value;
            }
        }

        private string _doTelefone { get; set; }

        public string DoTelefone
        {
            [Description("Número do telefone que vai enviar a mensagem")]
            get
            {
                return _doTelefone;
            }

            set
            {
                _doTelefone = value;
            }
        }

        private string _paraTelefone { get; set; }

        public string ParaTelefone
        {
            [Description("Número do telefone que vai receber a mensagem")]
            get
            {
                return _paraTelefone;
            }

            set
            {
                _paraTelefone = value;
            }
        }

        private string _mensagem { get; set; }

        public string Mensagem
        {
            [Description("Mensagem")]
            get
            {
                return _mensagem;
            }

            set
            {
                _mensagem = value;
            }
        }

        private string _organizacaoId { get; set; }

        public string OrganizacaoId
        {
            [Description("ID da Organização junto a UTalk")]
            get
            {
                return _organizacaoId;
            }

            set
            {
                _organizacaoId = value;
            }
        }

        private string _arquivo { get; set; }

        public string Arquivo
        {
            [Description("Arquivo para Enviar")]
            get
            {
                return _arquivo;
            }

            set
            {
                _arquivo = value;
            }
        }

        /// <summary>
        /// Retorno, RetornoMensagem and ChatId are read-only outputs holding the last call's
        /// result. Retorno reads 0 before any call, and only EnviarMensagem sets ChatId.
        /// </summary>
        private int _retorno { get; set; }

        public int Retorno
        {
            [Description("Retorno do envio")]
            get
            {
                return _retorno;
            }
        }

        private string _retornoMensagem { get; set; }

        public string RetornoMensagem
        {
            [Description("Retorno do envio")]
            get
            {
                return _retornoMensagem;
            }
        }

        private string _chatId { get; set; }

        public string ChatId
        {
            [Description("Retorna o Id do Chat")]
            get
            {
                return _chatId;
            }
        }


        /// <summary>
        /// Base address of the API; the UTALK_URL environment variable replaces it when set.
        /// </summary>
        private static string UrlBase => Environment.GetEnvironmentVariable("UTALK_URL") ?? "https://app-utalk.umbler.com";

        public UTalk()
        {
            _httpClient = new HttpClient();
        }

        public void EnviarMensagem()
        {
            // Both branches post to this same endpoint; only the body format differs.
            var url = $"{UrlBase}/api/v1/messages/simplified/";

            // This object is serialized only when no Arquivo is set. Its file field stays null,
            // and the multipart branch sends the same fields as form parts.
            var mensagem = new MensagemUTalk
            {
                file = null,
                fromPhone = _doTelefone,
                toPhone = _paraTelefone,
                organizationId = OrganizacaoId,
                message = _mensagem,
                skipReassign = false
            };

            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);

            HttpResponseMessage response;

            if (string.IsNullOrEmpty(_arquivo))
            {
                var content = new StringContent(JsonConvert.SerializeObject(mensagem), Encoding.UTF8, "application/json");
                // .Result blocks until the request finishes. A network failure arrives as an
                // AggregateException wrapping the underlying error, not through Retorno.
                response = _httpClient.PostAsync(url, content).Result;
            }
            else
            {
                // The whole file is read into memory, so a missing path throws before any request
                // is made.
                var contentRequest = new MultipartFormDataContent();
                var arquivoRequest = new ByteArrayContent(File.ReadAllBytes(_arquivo));
                contentRequest.Add(arquivoRequest, "file", Path.GetFileName(_arquivo));
                // Null fields become empty strings, and skipReassign is sent as the literal
                // "false" to match the JSON body.
                contentRequest.Add(new StringContent(_doTelefone ?? ""), "fromPhone");
                contentRequest.Add(new StringContent(_paraTelefone ?? ""), "toPhone");
                contentRequest.Add(new StringContent(_organizacaoId ?? ""), "organizationId");
                contentRequest.Add(new StringContent(_mensagem ?? ""), "message");
                contentRequest.Add(new StringContent("false"), "skipReassign");

                response = _httpClient.PostAsync(url, contentRequest).Result;
            }

            // The body is read on both outcomes, since the error branch parses it too.
            var responseContent = response.Content.ReadAsStringAsync().Result;

            if (response.IsSuccessStatusCode)
            {
                var result = JsonConvert.DeserializeObject<Message>(responseContent);
                // This id is what EncerrarChatMensagem takes to close the chat the message went
                // to.
                _chatId = result.chat.id;
                _retorno = 1;
                _retornoMensagem = "Mensagem Enviada com Sucesso";
            }
            else
            {
                // The error body is expected to be a problem-details object; its detail text
                // becomes RetornoMensagem. An empty or non-JSON body gives the HTTP status instead.
                Error result = null;
                try
                {
                    result = JsonConvert.DeserializeObject<Error>(responseContent);
                }
                catch (JsonException)
                {
                }
                _chatId = "";
                _retorno = 0;
                // A JSON body without a detail field also falls back. A 404 answering
                // {"title":"x"} gives "404" followed by the reason phrase.
                _retornoMensagem = result?.detail ?? $"{(int)response.StatusCode} {response.ReasonPhrase}";
            }
        }

        public void EncerrarChatMensagem(string chatId)
        {
            // organizationId goes in the query string here, while a send puts it in the body.
            var url = $"{UrlBase}/api/v1/chats/{chatId}/?organizationId={_organizacaoId}";

            var statusChat = new EncerrarChat
            {
                open = false
            };

            // The header is set again from Token, so this call works even without a prior send.
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
            var content = new StringContent(JsonConvert.SerializeObject(statusChat), Encoding.UTF8, "application/json");
            var response = _httpClient.PutAsync(url, content).Result;

            // Only the status code decides the outcome. The response body is never read, so
            // RetornoMensagem is one of two fixed texts.
            if (response.IsSuccessStatusCode == true)
            {
                _retorno = 1;
                _retornoMensagem = "Chat Encerrado com Sucesso.";
            }
            else
            {
                _retorno = 0;
                _retornoMensagem = "Falha ao Encerrar o Chat.";
            }
        }
    }
}
