// Stand-in for the hosts' VideoOS.Platform SDK: messages, their ids and filters.
using System;

namespace VideoOS.Platform.Messaging
{
    public delegate object MessageReceiver(Message message, FQID sender, FQID related);

    public class Message
    {
        public Message(string messageId)
        {
            MessageId = messageId;
        }

        public string MessageId { get; }

        public object Data { get; set; }
    }

    public abstract class MessageFilter
    {
        internal abstract bool Matches(Message message);
    }

    public class MessageIdFilter : MessageFilter
    {
        private readonly string _messageId;

        public MessageIdFilter(string messageId)
        {
            _messageId = messageId;
        }

        internal override bool Matches(Message message) => string.Equals(message.MessageId, _messageId, StringComparison.Ordinal);
    }

    public static class MessageId
    {
        public static class SmartClient
        {
            /// <summary>Data is the Item of the workspace now shown.</summary>
            public const string ShownWorkSpaceChangedIndication = "SmartClient.ShownWorkSpaceChangedIndication";

            /// <summary>Data is the shown workspace's new WorkSpaceState.</summary>
            public const string WorkSpaceStateChangedIndication = "SmartClient.WorkSpaceStateChangedIndication";
        }

        public static class System
        {
            /// <summary>Data is the kind whose tree nodes the Management Client reloads.</summary>
            public const string ApplicationRefreshTreeViewCommand = "System.ApplicationRefreshTreeViewCommand";
        }
    }
}
