using System;
using System.Threading;
using System.Windows.Threading;

namespace Telbeno.Zalsatia.Common
{
    /// <summary>
    /// Runs work on the thread that first used this class (in the add-in, the UI thread), through
    /// that thread's SynchronizationContext.
    /// </summary>
    public static class UIThreadSynchronization
    {
        private static readonly UIThreadDispatcher _dispatcher;

        // A static constructor, so that the context is taken when the class is first touched.
        static UIThreadSynchronization()
        {
            _dispatcher = new UIThreadDispatcher(SynchronizationContext.Current ?? new SynchronizationContext());
        }

        public static UIThreadDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }
    }

    /// <summary>
    /// Sends or posts delegates to one SynchronizationContext.
    /// </summary>
    public class UIThreadDispatcher
    {
        private readonly SynchronizationContext _context;

        internal UIThreadDispatcher(SynchronizationContext context)
        {
            _context = context;
        }

        /// <summary>
        /// Runs the action on the UI thread and waits for it.
        /// </summary>
        public void Invoke(Action action)
        {
            _context.Send(state => action(), null);
        }

        /// <summary>
        /// Queues the delegate to run on the UI thread. The context keeps its own order, so the
        /// priority is not used.
        /// </summary>
        public void BeginInvoke(Delegate method, DispatcherPriority priority)
        {
            _context.Post(state => method.DynamicInvoke(), null);
        }
    }
}
