/*
 * Keeps one handler list per message name in a static dictionary, and locks that dictionary for
 * every change or lookup. NotifySubscribers copies the list under the lock and calls the handlers
 * after releasing it. A handler may therefore register or unregister, even itself, without
 * blocking and without changing the list being walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telbezo.Palplus.Integration.Controls.Base
{
    /// <summary>
    /// Passes messages by name from whoever sends them to every handler registered for that name.
    /// </summary>
    public static class EventMediator
    {
        #region Fields

        private static readonly Dictionary<string, List<Action<object>>> subscribers = new Dictionary<string, List<Action<object>>>();

        #endregion

        #region Methods

        public static void Register(string message, Action<object> callback)
        {
            lock (subscribers)
            {
                List<Action<object>> callbacks;
                if (!subscribers.TryGetValue(message, out callbacks))
                {
                    callbacks = new List<Action<object>>();
                    subscribers.Add(message, callbacks);
                }

                // The same callback added twice is called twice per notification, and Unregister
                // removes only one of the two, since List.Remove drops the first match.
                callbacks.Add(callback);
            }
        }

        public static void Unregister(string message, Action<object> callback)
        {
            lock (subscribers)
            {
                List<Action<object>> callbacks;
                if (subscribers.TryGetValue(message, out callbacks))
                {
                    callbacks.Remove(callback);
                }
            }
        }

        /// <summary>
        /// Calls every handler registered for the message, on the calling thread.
        /// </summary>
        public static void NotifySubscribers(string message, object args)
        {
            List<Action<object>> callbacks;
            lock (subscribers)
            {
                if (!subscribers.TryGetValue(message, out callbacks))
                {
                    // A name that was never registered does nothing, while a name whose list was
                    // emptied by Unregister stays in the dictionary and calls nothing.
                    return;
                }

                callbacks = callbacks.ToList();
            }

            foreach (var callback in callbacks)
            {
                callback(args);
            }
        }

        #endregion
    }
}
