/*
 * Request body whose open flag, sent as false, closes a chat.
 */
namespace Renberen.Tools.VFP.Models.UTalk
{
    public class EncerrarChat
    {
        public bool open { get; set; }
    }
}
