// Stands in for MaterialDesignThemes.Wpf.SnackbarMessageQueue: a queue of messages that the
// Snackbar bound to it shows one after another.
using System;
using System.Collections.Generic;

namespace MaterialDesignThemes.Wpf
{
    public class SnackbarMessageQueue
    {
        private readonly Queue<object> pending = new Queue<object>();

        internal event EventHandler MessageQueued;

        public void Enqueue(object content)
        {
            if (content == null)
            {
                throw new ArgumentNullException(nameof(content));
            }
            lock (pending)
            {
                pending.Enqueue(content);
            }
            MessageQueued?.Invoke(this, EventArgs.Empty);
        }

        internal object TryDequeue()
        {
            lock (pending)
            {
                return pending.Count > 0 ? pending.Dequeue() : null;
            }
        }
    }
}
