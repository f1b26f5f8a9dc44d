using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VelroLor.Edm.Tests.Support
{
    /// <summary>
    /// The test's UI thread: one thread, with a SynchronizationContext that brings every
    /// continuation back to it and the dispatcher helper bound to it, as WPF's dispatcher would.
    /// </summary>
    public static class UiThread
    {
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        private static readonly Thread Thread;

        static UiThread()
        {
            Thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new Context());
                DispatcherHelper.Initialize();
                foreach (var action in Queue.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            Thread.Start();
        }

        private class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Add(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
        }

        private static void Invoke(Action action)
        {
            if (Thread.CurrentThread == Thread) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() => { try { action(); } finally { done.Set(); } });
                done.Wait();
            }
        }

        /// <summary>
        /// Runs the test's body on the UI thread and waits for it.
        /// </summary>
        public static void Run(Func<Task> body, int timeoutSeconds = 120)
        {
            var done = new TaskCompletionSource<bool>();
            Queue.Add(async () =>
            {
                try { await body(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            });
            if (Task.WhenAny(done.Task, Task.Delay(TimeSpan.FromSeconds(timeoutSeconds))).Result != done.Task)
                throw new TimeoutException("the test did not end in time");
            done.Task.GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits, letting the UI thread work, until the condition holds.
        /// </summary>
        public static async Task WaitFor(Func<bool> condition, int timeoutSeconds = 60)
        {
            var end = DateTime.Now.AddSeconds(timeoutSeconds);
            while (!condition())
            {
                if (DateTime.Now > end) throw new TimeoutException("the condition did not come true in time");
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// WPF's dispatcher part for messages sent from worker threads: they are delivered on the UI
        /// thread, as DispatcherHelper would marshal them.
        /// </summary>
        public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger
        {
            public override void Send<TMessage>(TMessage message)
            {
                if (Thread.CurrentThread == UiThread.Thread) base.Send(message);
                else Queue.Add(() => base.Send(message));
            }
        }
    }
}
