/*
 * Acts as a static publish/subscribe hub. Code raises events through the Trigger methods without
 * holding any reference to listeners, and listeners attach to the static events. Because the
 * events are static, handlers stay attached after their owners are replaced, so Reset detaches
 * every handler before a restart subscribes again.
 */
using System;
using System.Reflection;

namespace Raycast.Win32
{
    public static class MessageCenter
    {
        #region <= Method fields

        #pragma warning disable 67
        public static event EventHandler EnemyDead;

        public static event EventHandler RestartCommand;

        public static event EventHandler PlayerShoot;

        public static event EventHandler<int> PlayerHurt;
        #pragma warning restore 67

        #endregion

        #region <= Methods

        public static void TriggerEnemyDead(object sender = null, EventArgs e = null)
        {
            // The null-conditional invoke makes a trigger with no subscribers a no-op.
            EnemyDead?.Invoke(sender, e);
        }

        public static void TriggerRestartCommand(object sender = null, EventArgs e = null)
        {
            RestartCommand?.Invoke(sender, e);
        }

        public static void TriggerPlayerShoot(object sender = null, EventArgs e = null)
        {
            PlayerShoot?.Invoke(sender, e);
        }

        /// <summary>
        /// PlayerHurt carries the damage as a plain int, which RenderedScene turns into overlay
        /// opacity.
        /// </summary>
        public static void TriggerPlayerHurt(object sender = null, int damage = 0)
        {
            PlayerHurt?.Invoke(sender, damage);
        }

        public static void Reset()
        {
            Type type = typeof(MessageCenter);

            foreach (var eventInfo in type.GetEvents())
            {
                // Reads the private static delegate field that stores each event's handlers, which
                // has the same name as the event, and gets null when nothing is subscribed.
                var handlers = (MulticastDelegate)type.GetField(eventInfo.Name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

                if (handlers != null)
                {
                    foreach (var handler in handlers.GetInvocationList())
                    {
                        // Each handler is removed through the event's remove accessor, with a null
                        // target because the events are static.
                        eventInfo.RemoveEventHandler(null, handler);
                    }
                }
            }
        }

        #endregion
    }
}
