/*
 * Pairs a MessageType with a query format string and with a display name taken from the enum
 * value's description through EnumAttributes.
 */
using Newtonsoft.Json;

namespace MmSearch
{
    public class MessageClass
    {
        public MessageClass(MessageType msgType, string queryFormat
                          )
        {
            MsgType = msgType;
            DisplayName = EnumAttributes.GetDescription(msgType);
            QueryFormat = queryFormat;
        }

        public MessageType MsgType { get; set; }
        public string DisplayName { get; set; }
        public string QueryFormat { get; set; }
    }
}
