/*
 * A publish/subscribe hub keyed by message name. Subscribe stores handlers in a list per name, and
 * Send calls every handler for that name in subscription order with one SceneMessage. Subscribe
 * and Unsubscribe calls made while any send is running, nested sends included, are queued in
 * _lateOperations. They are applied in order when the outermost send ends, so a handler list is
 * never changed while it is being enumerated. One shared instance is created lazily through
 * Instance.
 */
using System.Collections.Generic;

/// <summary>
/// Handlers may receive null instead of a SceneMessage when Send is called with only a name.
/// </summary>
public class SceneMessage
{
    public object Sender;
    public object Data;
}

public class SceneMessenger
{
    public delegate void SceneMessageHandler(SceneMessage message);

    private static SceneMessenger _instance;

    private Dictionary<string, List<SceneMessageHandler>> _handlers;
    /// <summary>
    /// Depth of sends in progress. A handler that sends again raises it to 2 or more.
    /// </summary>
    private int _sending;

    /// <summary>
    /// Key true means subscribe and false means unsubscribe. The value holds the message name and
    /// the handler.
    /// </summary>
    private List<KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>> _lateOperations;

    public SceneMessenger()
    {
        _handlers = new Dictionary<string, List<SceneMessageHandler>>();
        _lateOperations = new List<KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>>();
    }

    private static UnityEngine.Object _lockObject = new UnityEngine.Object();

    public static SceneMessenger Instance
    {
        get
        {
            // Guards the lazy creation, so concurrent first calls create only one instance.
            lock (_lockObject)
            {
                if (_instance == null)
                    _instance = new SceneMessenger();
            }

            return _instance;
        }
    }

    public void Subscribe(string messageName, SceneMessageHandler handler)
    {
        if (_sending > 0)
        {
            _lateOperations.Add(new KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>(true, new KeyValuePair<string, SceneMessageHandler>(messageName, handler)));
            return;
        }

        if (!_handlers.ContainsKey(messageName))
            _handlers[messageName] = new List<SceneMessageHandler>();
        // Duplicates are not checked. A handler subscribed twice runs twice per send.
        _handlers[messageName].Add(handler);
    }

    public void Unsubscribe(string messageName, SceneMessageHandler handler)
    {
        if (_sending > 0)
        {
            _lateOperations.Add(new KeyValuePair<bool, KeyValuePair<string, SceneMessageHandler>>(false, new KeyValuePair<string, SceneMessageHandler>(messageName, handler)));
            return;
        }

        if (_handlers.ContainsKey(messageName))
        {
            // List.Remove takes out only the first matching handler. Dropping empty lists means
            // any name that is present has at least one handler.
            _handlers[messageName].Remove(handler);
            if (_handlers[messageName].Count <= 0)
            {
                _handlers.Remove(messageName);
            }
        }
    }

    /// <summary>
    /// Finds every handler, under any name, whose delegate target is obj, and removes each one.
    /// Matches are collected first because removing them inside the foreach would change the
    /// collection being enumerated. During a send, each removal is queued instead.
    /// </summary>
    public void Unsubscribe(object obj)
    {
        List<KeyValuePair<string, SceneMessageHandler>> unsubscribes = new List<KeyValuePair<string, SceneMessageHandler>>();
        foreach (var handlerList in _handlers)
        {
            foreach (var handler in handlerList.Value)
            {
                // Reference comparison. Handlers that are static methods have a null Target.
                if (handler.Target == obj)
                    unsubscribes.Add(new KeyValuePair<string, SceneMessageHandler>(handlerList.Key, handler));
            }
        }
        foreach (var unsubscribe in unsubscribes)
            this.Unsubscribe(unsubscribe.Key, unsubscribe.Value);
    }

    public void Send(string messageName, SceneMessage message = null)
    {
        SendMessage(messageName, message);
    }

    public void Send(string messageName, object sender, object data = null)
    {
        SceneMessage msg = new SceneMessage();
        msg.Sender = sender;
        msg.Data = data;
        SendMessage(messageName, msg);
    }

    private void SendMessage(string messageName, SceneMessage message = null)
    {
        _sending++;

        // A handler that throws still ends this send, so later changes are not queued for ever.
        try
        {
            if (_handlers.ContainsKey(messageName))
            {
                foreach (var handler in _handlers[messageName])
                    handler(message);
            }
        }
        finally
        {
            _sending--;
        }

        // A nested send returns here, so queued changes wait for the outermost send.
        if (_sending > 0)
            return;

        // _sending is 0 here, so these calls apply directly instead of queuing again. Example: a
        // handler for "A" that unsubscribes itself is queued during the loop and removed at this
        // point.
        foreach (var op in _lateOperations)
        {
            if (op.Key)
                Subscribe(op.Value.Key, op.Value.Value);
            else
                Unsubscribe(op.Value.Key, op.Value.Value);
        }
        _lateOperations.Clear();
    }
}
