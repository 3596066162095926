// Stand-in for FairyGUI's events: EventDispatcher, EventListener, EventContext, InputEvent and the callback delegates.
using System;
using System.Collections.Generic;

namespace FairyGUI
{
    public delegate void EventCallback0();
    public delegate void EventCallback1(EventContext context);
    public delegate void ListItemRenderer(int index, GObject item);
    public delegate void TimerCallback(object param);

    /// <summary>
    /// Empty here. FairyGUI's EventDispatcher keeps listeners by type and dispatches to them, while
    /// each listener here keeps its own callbacks.
    /// </summary>
    public class EventDispatcher
    {
    }

    public class InputEvent
    {
        public float x;
        public float y;
    }

    public class EventContext
    {
        public object sender;
        public object data;
        public InputEvent inputEvent;
    }

    public class EventListener
    {
        private readonly EventDispatcher _owner;
        private readonly List<Delegate> _callbacks = new List<Delegate>();

        public EventListener(EventDispatcher owner, string type)
        {
            _owner = owner;
        }

        public void Add(EventCallback0 callback)
        {
            _callbacks.Remove(callback);
            _callbacks.Add(callback);
        }

        public void Add(EventCallback1 callback)
        {
            _callbacks.Remove(callback);
            _callbacks.Add(callback);
        }

        /// <summary>
        /// Only the no-argument overload exists here; FairyGUI can also remove EventCallback1
        /// callbacks.
        /// </summary>
        public void Remove(EventCallback0 callback)
        {
            _callbacks.Remove(callback);
        }

        public void Clear()
        {
            _callbacks.Clear();
        }

        public void Call(object data = null)
        {
            Fire(data, null);
        }

        // Runs every callback added before the call, with the owner as sender.
        internal void Fire(object data, InputEvent inputEvent)
        {
            if (_callbacks.Count == 0)
                return;
            var context = new EventContext { sender = _owner, data = data, inputEvent = inputEvent ?? new InputEvent() };
            foreach (Delegate d in _callbacks.ToArray())
            {
                if (d is EventCallback1 c1)
                    c1(context);
                else
                    ((EventCallback0)d)();
            }
        }
    }
}
