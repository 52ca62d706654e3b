// Stand-in for the hosts' VideoOS.Platform SDK: logging and the message bus.
using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public class EnvironmentManager
    {
        private readonly object _lock = new object();
        private readonly List<Tuple<object, MessageReceiver, MessageFilter>> _receivers =
            new List<Tuple<object, MessageReceiver, MessageFilter>>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public bool EnableConfigurationChangedService { get; set; }

        /// <summary>The site the user logged in to.</summary>
        public Item MasterSite => new Item(Configuration.Instance.ServerFQID, "Master site");

        /// <summary>Log lines go to standard error, so a host's own output stays apart.</summary>
        public void Log(bool isError, string source, string text)
        {
            Console.Error.WriteLine($"{(isError ? "ERROR" : "INFO")} {source}: {text}");
        }

        public void ExceptionHandler(string source, Exception exception)
        {
            Log(true, source, exception.ToString());
        }

        /// <summary>Returns the token that UnRegisterReceiver takes.</summary>
        public object RegisterReceiver(MessageReceiver receiver, MessageFilter filter)
        {
            object token = new object();
            lock (_lock)
            {
                _receivers.Add(Tuple.Create(token, receiver, filter));
            }

            return token;
        }

        public void UnRegisterReceiver(object token)
        {
            lock (_lock)
            {
                _receivers.RemoveAll(entry => entry.Item1 == token);
            }
        }

        /// <summary>Calls every registered receiver whose filter matches, in registration order.</summary>
        public void SendMessage(Message message)
        {
            List<Tuple<object, MessageReceiver, MessageFilter>> matching;
            lock (_lock)
            {
                matching = _receivers.Where(entry => entry.Item3.Matches(message)).ToList();
            }

            foreach (Tuple<object, MessageReceiver, MessageFilter> entry in matching)
            {
                entry.Item2(message, null, null);
            }
        }
    }
}
