// Stand-in for Android.OS of Mono.Android: the main thread's message loop (Looper/Handler) with its
// SynchronizationContext, Bundle and IBinder. The host program prepares and runs the main looper.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Android.OS
{
    public sealed class Bundle : Java.Lang.Object { }

    public interface IBinder { }

    public sealed class Looper
    {
        readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        [ThreadStatic] static Looper current;

        public static Looper MainLooper { get; private set; }
        public MessageQueue Queue { get; } = new MessageQueue();

        public static Looper MyLooper() => current;

        public static void PrepareMainLooper()
        {
            MainLooper = current = new Looper();
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext(new Handler(MainLooper)));
        }

        /// <summary>Runs the calling thread's queue until Quit; an exception no one caught ends the app, as on Android.</summary>
        public static void Loop()
        {
            var looper = current;
            foreach (var action in looper.queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                    if (looper.queue.Count == 0)
                        looper.Queue.RunIdleHandlers();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("FATAL EXCEPTION: main\n" + ex);
                    Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Actions already queued still run after Quit here, while Android's quit drops pending
        /// messages.
        /// </summary>
        public void Quit() => queue.CompleteAdding();

        internal bool Enqueue(Action action)
        {
            try { queue.Add(action); return true; }
            catch (InvalidOperationException) { return false; }
        }
    }

    public sealed class MessageQueue
    {
        public interface IIdleHandler { bool QueueIdle(); }

        readonly List<IIdleHandler> idleHandlers = new List<IIdleHandler>();

        public void AddIdleHandler(IIdleHandler handler) => idleHandlers.Add(handler);

        internal void RunIdleHandlers()
        {
            foreach (var handler in idleHandlers.ToArray())
                if (!handler.QueueIdle())
                    idleHandlers.Remove(handler);
        }
    }

    public class Handler
    {
        readonly Looper looper;

        public Handler(Looper looper) { this.looper = looper; }

        public bool Post(Action action) => looper.Enqueue(action);

        /// <summary>
        /// This always returns true, even after the looper has quit. Android returns false when the
        /// message cannot be queued.
        /// </summary>
        public bool PostDelayed(Action action, long delayMillis)
        {
            Task.Delay(TimeSpan.FromMilliseconds(delayMillis)).ContinueWith(t => Post(action));
            return true;
        }
    }

    sealed class LooperSynchronizationContext : SynchronizationContext
    {
        readonly Handler handler;

        public LooperSynchronizationContext(Handler handler) { this.handler = handler; }

        public override void Post(SendOrPostCallback d, object state) => handler.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (Looper.MyLooper() == Looper.MainLooper) { d(state); return; }
            using (var done = new ManualResetEventSlim())
            {
                handler.Post(() => { try { d(state); } finally { done.Set(); } });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }
}
