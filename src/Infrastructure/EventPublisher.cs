/*
 * Routes events by their static type to handlers that presenters register. Register wraps each
 * handler so it runs on the dispatcher of the thread that registered it, remembers the owning
 * presenter, and removes the wrapper when that presenter raises Disposed. Publish copies the list
 * under the lock and then calls every wrapper outside it, skipping those owned by the publishing
 * presenter, so a presenter does not receive its own events.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Windows.Threading;

namespace CobraMote.Infrastructure
{
    public class EventPublisher
    {
        private static readonly IDictionary<Type, List<Action<object>>> Subscribers =
            new ConcurrentDictionary<Type, List<Action<object>>>();

        /// <summary>
        /// The presenter that registered each stored delegate, since the stored delegate wraps the
        /// handler and its own Target is never the presenter.
        /// </summary>
        private static readonly IDictionary<Action<object>, object> Owners =
            new ConcurrentDictionary<Action<object>, object>();

        public static void Publish<T>(T eventToPublish, IPresenter publishedBy)
        {
            List<Action<object>> subscriberList;

            lock (Subscribers)
            {
                // The lookup uses the compile-time T exactly, so handlers registered for a base
                // type are not called; with no list, nothing happens.
                if (!Subscribers.TryGetValue(typeof (T), out subscriberList)) return;
                // The copy lets handlers register or unregister while delivery runs without
                // changing the list being walked.
                subscriberList = new List<Action<object>>(subscriberList);
            }
            foreach (Action<object> action in subscriberList)
            {
                object owner;
                if (!Owners.TryGetValue(action, out owner) || owner != publishedBy)
                    action(eventToPublish);
            }
        }
        /// <summary>
        /// The handler's target must be an IPresenter, since its Disposed event is what removes the
        /// wrapper.
        /// </summary>
        public static void Register<T>(Action<T> action)
        {
            List<Action<object>> subscriberList;
            
            lock (Subscribers)
            {
                if (!Subscribers.TryGetValue(typeof (T), out subscriberList))
                {
                    subscriberList = new List<Action<object>>();
                    Subscribers[typeof (T)] = subscriberList;
                }

                var dispatcher = Dispatcher.CurrentDispatcher;
                Action<object> item = delegate(object o)
                                          {
                                              if (dispatcher != Dispatcher.CurrentDispatcher)
                                              {
                                                  // Invoke blocks the publishing thread until the
                                                  // handler finishes on the registering thread.
                                                  dispatcher.Invoke((Action) (() => action((T) o)));
                                              }
                                              else action((T) o);
                                          };


                ((IPresenter) action.Target).Disposed += () => Unregister<T>(item);


                Owners[item] = action.Target;
                subscriberList.Add(item);
            }
        }

        private static void Unregister<T>(Action<object> action)
        {
            List<Action<object>> subscriberList;

            lock (Subscribers)
            {
                if (!Subscribers.TryGetValue(typeof (T), out subscriberList)) return;
                subscriberList.Remove(action);
                Owners.Remove(action);
            }
        }
    }
}
