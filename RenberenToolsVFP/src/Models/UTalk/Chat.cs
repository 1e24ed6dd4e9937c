/*
 * Holds the chat id that EnviarMensagem copies into UTalk.ChatId.
 */
namespace Renberen.Tools.VFP.Models.UTalk
{
    public class Chat
    {
        public string id { get; set; }
    }
}
