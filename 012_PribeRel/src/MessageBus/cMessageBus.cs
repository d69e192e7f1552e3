using System;
using System.Collections.Generic;

namespace PribeRel.MessageBus
{
    /// <summary>
    /// One bus for the whole program: PostEvent hands a message to every subscriber of its type.
    /// </summary>
    public sealed class cMessageBus
    {
        private static readonly cMessageBus instance = new cMessageBus();

        private readonly object sync = new object();
        private readonly Dictionary<Type, List<Delegate>> subscribers = new Dictionary<Type, List<Delegate>>();

        private cMessageBus()
        {
        }

        public static cMessageBus Instance
        {
            get { return instance; }
        }

        public void Subscribe<T>(Action<T> handler)
        {
            lock (sync)
            {
                if (!subscribers.TryGetValue(typeof(T), out List<Delegate> list))
                {
                    list = new List<Delegate>();
                    subscribers.Add(typeof(T), list);
                }
                list.Add(handler);
            }
        }

        public void PostEvent<T>(T message)
        {
            List<Delegate> handlers;
            lock (sync)
            {
                if (!subscribers.TryGetValue(typeof(T), out List<Delegate> list))
                    return;
                handlers = new List<Delegate>(list);
            }
            foreach (Action<T> handler in handlers)
                handler(message);
        }
    }
}
