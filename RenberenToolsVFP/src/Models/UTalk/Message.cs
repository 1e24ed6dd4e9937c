/*
 * Response body of a successful send, filled by Newtonsoft.Json matching property names to JSON
 * keys. EnviarMensagem reads only chat.id from it. Members typed object take whatever JSON value
 * arrives, and keys with no matching property are ignored. The DateTime members must receive text
 * that parses as a date, or deserialization throws.
 */
using System;
using System.Collections.Generic;

namespace Renberen.Tools.VFP.Models.UTalk
{
    public class Message
    {
        public object prefix { get; set; }
        public string content { get; set; }
        public object file { get; set; }
        public object thumbnail { get; set; }
        public List<object> contacts { get; set; }
        public string messageType { get; set; }
        public SentByOrganizationMember sentByOrganizationMember { get; set; }
        public bool isPrivate { get; set; }
        public object location { get; set; }
        public object question { get; set; }
        public string source { get; set; }
        public object inReplyTo { get; set; }
        public string messageState { get; set; }
        public DateTime eventAtUTC { get; set; }
        public Chat chat { get; set; }
        public object fromContact { get; set; }
        public object templateId { get; set; }
        public List<object> buttons { get; set; }
        public string id { get; set; }
        public DateTime createdAtUTC { get; set; }
    }
}
