// Stand-in for Android's main looper: one main thread whose loop runs posted work, Device.StartTimer callbacks
// and the text screen's commands. A SynchronizationContext on that thread posts back to the loop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    static class MainLoop
    {
        class Timer
        {
            public DateTime Due;
            public TimeSpan Interval;
            public Func<bool> Callback;
        }

        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                MainLoop.Post(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == MainThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    MainLoop.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static readonly object Gate = new object();
        static readonly Queue<Action> Work = new Queue<Action>();
        static readonly List<Timer> Timers = new List<Timer>();
        static readonly Queue<string> Commands = new Queue<string>();
        static bool _inputClosed;
        static bool _quit;

        public static Thread MainThread { get; private set; }

        // Makes the calling thread the main thread (once).
        public static void Init()
        {
            if (MainThread != null)
            {
                return;
            }
            MainThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
        }

        public static void Post(Action action)
        {
            lock (Gate)
            {
                Work.Enqueue(action);
                Monitor.PulseAll(Gate);
            }
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            lock (Gate)
            {
                // The due time comes from the wall clock, which can jump; Android's Handler times
                // delayed messages by uptime.
                Timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
                Monitor.PulseAll(Gate);
            }
        }

        public static void Quit()
        {
            lock (Gate)
            {
                _quit = true;
                Monitor.PulseAll(Gate);
            }
        }

        // Reads the commands from the input on a thread of its own; the loop takes them one at a time.
        static void ReadInput(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                lock (Gate)
                {
                    Commands.Enqueue(line);
                    Monitor.PulseAll(Gate);
                }
            }
            lock (Gate)
            {
                _inputClosed = true;
                Monitor.PulseAll(Gate);
            }
        }

        // Runs until `quit`, the end of the input or QuitApplication. `wait` holds the next command back while
        // work and timers go on running.
        public static void Run(TextReader input, TextScreen screen)
        {
            new Thread(() => ReadInput(input)) { IsBackground = true }.Start();
            DateTime waitUntil = DateTime.MinValue;
            screen.Refresh(true);
            while (true)
            {
                Action next = null;
                string command = null;
                bool force = false;
                lock (Gate)
                {
                    while (next == null && command == null)
                    {
                        if (_quit)
                        {
                            return;
                        }
                        DateTime now = DateTime.UtcNow;
                        Timer timer = null;
                        foreach (var t in Timers)
                        {
                            if (timer == null || t.Due < timer.Due)
                            {
                                timer = t;
                            }
                        }
                        DateTime wake = timer == null ? screen.PrintDue : Earliest(timer.Due, screen.PrintDue);
                        // Queued work always runs before a timer that is already due, however long
                        // ago it fell due; Android's looper takes messages in the order of their
                        // due times.
                        if (Work.Count > 0)
                        {
                            next = Work.Dequeue();
                        }
                        else if (timer != null && timer.Due <= now)
                        {
                            Timers.Remove(timer);
                            next = () =>
                            {
                                if (timer.Callback())
                                {
                                    StartTimer(timer.Interval, timer.Callback);
                                }
                            };
                        }
                        else if (screen.PrintDue <= now)
                        {
                            next = () => { };
                            force = true;
                        }
                        else if (waitUntil > now)
                        {
                            Sleep(Earliest(wake, waitUntil));
                        }
                        else if (waitUntil != DateTime.MinValue)
                        {
                            waitUntil = DateTime.MinValue;
                            next = () => { };
                            force = true;
                        }
                        else if (Commands.Count > 0)
                        {
                            command = Commands.Dequeue();
                        }
                        else if (_inputClosed)
                        {
                            return;
                        }
                        else
                        {
                            Sleep(wake);
                        }
                    }
                }
                if (next != null)
                {
                    next();
                    screen.Refresh(force);
                }
                else
                {
                    double seconds;
                    if (screen.Execute(command, out seconds))
                    {
                        waitUntil = DateTime.UtcNow + TimeSpan.FromSeconds(seconds);
                    }
                    screen.Refresh(true);
                }
            }
        }

        static DateTime Earliest(DateTime a, DateTime b)
        {
            return a < b ? a : b;
        }

        // Waits on the gate (held) until the given time or a pulse.
        static void Sleep(DateTime until)
        {
            if (until == DateTime.MaxValue)
            {
                Monitor.Wait(Gate);
                return;
            }
            TimeSpan left = until - DateTime.UtcNow;
            if (left > TimeSpan.Zero)
            {
                Monitor.Wait(Gate, left);
            }
        }
    }
}
