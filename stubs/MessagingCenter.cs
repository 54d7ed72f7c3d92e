// Stand-in for Microsoft.Maui.Controls.MessagingCenter, which MAUI 10 made internal.
// Holds only Subscribe and Send, as the app calls them; a subscriber that is collected stops
// receiving, as with the original.
using System.Runtime.CompilerServices;

namespace Microsoft.Maui.Controls
{
    public static class MessagingCenter
    {
        static readonly ConditionalWeakTable<object, List<(string Message, Delegate Callback)>> subscriptions = new();

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback) where TSender : class
        {
            subscriptions.GetOrCreateValue(subscriber).Add((message, callback));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            var callbacks = subscriptions
                .SelectMany(entry => entry.Value)
                .Where(s => s.Message == message && s.Callback is Action<TSender>)
                .Select(s => (Action<TSender>)s.Callback)
                .ToList();
            foreach (var callback in callbacks)
                callback(sender);
        }
    }
}
