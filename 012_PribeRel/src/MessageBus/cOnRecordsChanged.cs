/*
 * Carries a message-bus notification: a MessageFor text naming its recipient and an optional Data
 * payload, both fixed at construction because the setters are private.
 */
namespace PribeRel.MessageBus
{
    public class cOnRecordsChanged
    {
        public string? MessageFor { get; private set; }

        public object? Data { get; private set; }

        public cOnRecordsChanged(string messagefor)
        {
            MessageFor = messagefor;
        }

        public cOnRecordsChanged(string messagefor, object? data)
        {
            MessageFor = messagefor;
            Data = data;
        }
    }
}
