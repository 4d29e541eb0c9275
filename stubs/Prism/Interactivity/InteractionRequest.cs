// Stand-in for Prism 4's interaction requests (Microsoft.Practices.Prism.Interactivity.InteractionRequest):
// a view model raises a request, the view that hosts it answers by handling Raised. Raise returns
// when every handler has returned, so a handler that shows a modal window leaves its answer in the
// context before the view model reads it.
using System;

namespace Microsoft.Practices.Prism.Interactivity.InteractionRequest
{
    /// <summary>
    /// What a request carries: a title and a content.
    /// </summary>
    public class Notification
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 内容
        /// </summary>
        public object Content { get; set; }
    }

    /// <summary>
    /// The arguments of <see cref="InteractionRequest{T}.Raised"/>.
    /// </summary>
    public class InteractionRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Creates the arguments.
        /// </summary>
        public InteractionRequestedEventArgs(Notification context)
        {
            Context = context;
        }

        /// <summary>
        /// The notification raised (may be null).
        /// </summary>
        public Notification Context { get; private set; }
    }

    /// <summary>
    /// A request a view model raises and its view answers.
    /// </summary>
    public class InteractionRequest<T> where T : Notification
    {
        /// <summary>
        /// Raised by <see cref="Raise"/>.
        /// </summary>
        public event EventHandler<InteractionRequestedEventArgs> Raised;

        /// <summary>
        /// Asks the handlers to answer the request; returns when they have.
        /// </summary>
        public void Raise(T context)
        {
            EventHandler<InteractionRequestedEventArgs> handler = Raised;
            if (handler != null)
            {
                handler(this, new InteractionRequestedEventArgs(context));
            }
        }
    }
}
