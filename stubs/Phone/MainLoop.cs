// Stand-in for the phone's main (UI) thread: one thread running a queue. It is the MAUI
// dispatcher, MainThread and the SynchronizationContext of the app's async code, and it counts
// the app's pending async void handlers so that the phone can tell when the app is idle.
using System.Collections.Concurrent;
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace QuaroVio.Phone;

public sealed class MainLoop : SynchronizationContext, IDispatcher, IDispatcherProvider, IDisposable
{
    private readonly BlockingCollection<Action> _queue = new();
    private readonly Thread _thread;
    private readonly Action<Exception> _onCrash;
    private int _running;
    private int _operations;

    public MainLoop(Action<Exception> onCrash)
    {
        _onCrash = onCrash;
        _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        _thread.Start();
    }

    /// <summary>async void handlers that stay pending for the whole run (App.OnStart's task).</summary>
    public int LongRunningOperations { get; set; }

    public bool IsMainThread => Thread.CurrentThread == _thread;

    private void Loop()
    {
        SetSynchronizationContext(this);
        foreach (var action in _queue.GetConsumingEnumerable())
        {
            Interlocked.Exchange(ref _running, 1);
            try { action(); }
            catch (Exception ex) { _onCrash(ex); }
            finally { Interlocked.Exchange(ref _running, 0); }
        }
    }

    public void Enqueue(Action action)
    {
        if (!_queue.IsAddingCompleted)
            _queue.Add(action);
    }

    /// <summary>Runs the work on the main thread and waits for the task it starts.</summary>
    public void Invoke(Func<Task> work)
    {
        var done = new TaskCompletionSource();
        Enqueue(async () =>
        {
            try { await work(); done.SetResult(); }
            catch (Exception ex) { done.SetException(ex); }
        });
        done.Task.Wait(TimeSpan.FromSeconds(30));
        if (done.Task.IsFaulted)
            throw done.Task.Exception!.InnerException!;
    }

    public void Invoke(Action work) => Invoke(() => { work(); return Task.CompletedTask; });

    /// <summary>
    /// Waits until nothing is queued, nothing runs and no async void handler of the app is pending,
    /// and it stays so for a moment; gives up after the timeout.
    /// </summary>
    public void WaitIdle(int timeoutMs = 15000)
    {
        var limit = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        int quiet = 0;
        while (quiet < 5 && DateTime.UtcNow < limit)
        {
            Thread.Sleep(20);
            bool idle = _queue.Count == 0 && Volatile.Read(ref _running) == 0 && Volatile.Read(ref _operations) <= LongRunningOperations;
            quiet = idle ? quiet + 1 : 0;
        }
    }

    public int PendingOperations => Volatile.Read(ref _operations);

    // SynchronizationContext: where the app's awaits on the main thread come back.
    public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object state)
    {
        if (IsMainThread) d(state);
        else Invoke(() => d(state));
    }

    public override void OperationStarted() => Interlocked.Increment(ref _operations);

    public override void OperationCompleted() => Interlocked.Decrement(ref _operations);

    public override SynchronizationContext CreateCopy() => this;

    // IDispatcher and IDispatcherProvider: what pages and bindings dispatch on.
    public bool IsDispatchRequired => !IsMainThread;

    public bool Dispatch(Action action)
    {
        Enqueue(action);
        return true;
    }

    public bool DispatchDelayed(TimeSpan delay, Action action)
    {
        Task.Delay(delay).ContinueWith(_ => Enqueue(action));
        return true;
    }

    public IDispatcherTimer CreateTimer() => new LoopTimer(this);

    public IDispatcher GetForCurrentThread() => this;

    /// <summary>Makes this loop the main thread of MainThread and the dispatcher of every page.</summary>
    public void Install()
    {
        DispatcherProvider.SetCurrent(this);
        typeof(Microsoft.Maui.ApplicationModel.MainThread)
            .GetMethod("SetCustomImplementation", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)!
            .Invoke(null, new object[] { (Func<bool>)(() => IsMainThread), (Action<Action>)Enqueue });
    }

    public void Dispose()
    {
        _queue.CompleteAdding();
    }

    private sealed class LoopTimer : IDispatcherTimer
    {
        private readonly MainLoop _loop;
        private Timer _timer;

        public LoopTimer(MainLoop loop) => _loop = loop;

        public TimeSpan Interval { get; set; }
        public bool IsRepeating { get; set; } = true;
        public bool IsRunning => _timer != null;
        public event EventHandler Tick;

        public void Start()
        {
            _timer?.Dispose();
            _timer = new Timer(_ => _loop.Enqueue(() =>
            {
                if (!IsRepeating) Stop();
                Tick?.Invoke(this, EventArgs.Empty);
            }), null, Interval, IsRepeating ? Interval : Timeout.InfiniteTimeSpan);
        }

        public void Stop()
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
