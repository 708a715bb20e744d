/*
 * Each Write goes to log4net, is appended to an in-memory list, and a full copy of that list is
 * pushed to every message listener. Status changes go only to the status listeners and are not
 * stored. Listeners join through Register and leave only when a push to them throws. Each list is
 * locked on its own.
 */
using log4net;
using PELDERIX.PrintAgent3.Models;
using PELDERIX.PrintAgent3.Models.Interfaces;
using System;
using System.Collections.Generic;

namespace PELDERIX.ServerConnection
{
    /// <summary>
    /// The event log that the desktop UI shows: every message is logged, kept, and pushed to the
    /// UIs registered through the events pipe service.
    /// </summary>
    public static class EventLogging
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(EventLogging));
        /// <summary>
        /// Only appended to in this code, so it holds every message since the process started.
        /// </summary>
        private static readonly List<EventMessage> events = new List<EventMessage>();
        /// <summary>
        /// Internal, so the events service and the tests can pass these lists to Register.
        /// </summary>
        internal static readonly List<INamedPipeServiceEventsCallback> MessageListeners = new List<INamedPipeServiceEventsCallback>();
        internal static readonly List<INamedPipeServiceEventsCallback> StatusListeners = new List<INamedPipeServiceEventsCallback>();

        public static void Write(string text)
        {
            log.Info(text);
            lock (events)
            {
                events.Add(new EventMessage() { EventDT = DateTime.Now, Message = text });
            }
            // The snapshot is taken after the add: the third Write sends a list of three messages.
            var list = EventLog();
            Push(MessageListeners, listener => listener.LogMessageReceived(list));
        }

        public static List<EventMessage> EventLog()
        {
            lock (events)
            {
                // A copy, so callers can enumerate it while other threads write.
                return new List<EventMessage>(events);
            }
        }

        internal static void StatusChanged(string newStatus)
        {
            Push(StatusListeners, listener => listener.StatusChanged(newStatus));
        }

        /// <summary>
        /// Duplicates are not checked, so a listener registered twice gets each push twice.
        /// </summary>
        internal static void Register(List<INamedPipeServiceEventsCallback> listeners, INamedPipeServiceEventsCallback listener)
        {
            lock (listeners)
            {
                listeners.Add(listener);
            }
        }

        /// <summary>
        /// A UI that has gone away fails its push: it is dropped, and the others still get theirs.
        /// </summary>
        private static void Push(List<INamedPipeServiceEventsCallback> listeners, Action<INamedPipeServiceEventsCallback> send)
        {
            List<INamedPipeServiceEventsCallback> current;
            lock (listeners)
            {
                // The sends run on a snapshot outside the lock, so a slow listener doesn't block
                // Register or other pushes.
                current = new List<INamedPipeServiceEventsCallback>(listeners);
            }
            foreach (var listener in current)
            {
                try
                {
                    send(listener);
                }
                catch (Exception ex)
                {
                    log.Debug("Dropped an events listener: " + ex.Message);
                    lock (listeners)
                    {
                        // List.Remove drops only the first occurrence, so a listener registered
                        // twice keeps one entry.
                        listeners.Remove(listener);
                    }
                }
            }
        }
    }
}
