/*
 * Runs an executable under mono with standard input, output and error redirected, and collects
 * both output streams line by line into one shared buffer. Append, running on the reader threads,
 * adds each line under a lock on that buffer and pulses any waiting thread; WaitFor and Settle
 * hold the same lock and sleep on it, so they wake as soon as a line arrives. Mark sets where
 * WaitFor starts looking, so calling Mark before an action makes WaitFor match only what that
 * action printed. Dispose kills a process that is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;

namespace Challenger.Tests.Driver
{
    // A program run under Mono with its output collected, so a test can wait for what it prints.
    class Program : IDisposable
    {
        readonly Process _process;
        readonly StringBuilder _output = new StringBuilder();
        /// <summary>
        /// Offset in _output where WaitFor's search starts; 0 until Mark is first called.
        /// </summary>
        int _mark;

        public Program(string exe, string arguments, IDictionary<string, string> environment)
        {
            // The executable path is quoted so a path with spaces stays one argument; the
            // arguments are passed as given.
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var pair in environment)
            {
                info.EnvironmentVariables[pair.Key] = pair.Value;
            }
            _process = Process.Start(info);
            // Output and error lines go into the same buffer in the order they arrive; reading
            // starts only with the Begin calls after the handlers are attached.
            _process.OutputDataReceived += (s, e) => Append(e.Data);
            _process.ErrorDataReceived += (s, e) => Append(e.Data);
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();
        }

        void Append(string line)
        {
            // A null line marks the end of that stream and adds nothing.
            if (line == null)
            {
                return;
            }
            lock (_output)
            {
                _output.AppendLine(line);
                // Wakes every thread sleeping in WaitFor or Settle so it can check the new output.
                Monitor.PulseAll(_output);
            }
        }

        public string Output
        {
            get { lock (_output) { return _output.ToString(); } }
        }

        public void Mark()
        {
            lock (_output) { _mark = _output.Length; }
        }

        public bool HasExited => _process.HasExited;

        public void Send(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
        }

        // Waits until the output since the last mark holds every text, and returns it.
        public string WaitFor(params string[] texts)
        {
            return WaitFor(TimeSpan.FromSeconds(30), texts);
        }

        public string WaitFor(TimeSpan timeout, params string[] texts)
        {
            DateTime end = DateTime.UtcNow + timeout;
            lock (_output)
            {
                while (true)
                {
                    // Only the text from the mark on is searched, so a match printed before Mark
                    // does not count.
                    string recent = _output.ToString(_mark, _output.Length - _mark);
                    if (texts.All(recent.Contains))
                    {
                        return recent;
                    }
                    TimeSpan left = end - DateTime.UtcNow;
                    // The wait ends with a timeout once the deadline has passed, or, when the
                    // process has exited, as soon as 200 ms go by with no new line, instead of
                    // waiting out the full 30 seconds.
                    if (left <= TimeSpan.Zero || _process.HasExited && !Monitor.Wait(_output, 200))
                    {
                        throw new TimeoutException("Waited for [" + string.Join("], [", texts) + "]; output:\n" + _output);
                    }
                    // Wait releases the lock while sleeping, which lets Append add lines; it
                    // returns on a pulse or when the time left runs out.
                    Monitor.Wait(_output, left);
                }
            }
        }

        // Waits until nothing more is printed for a moment, so a screen that is being printed is whole.
        public void Settle()
        {
            lock (_output)
            {
                int length;
                do
                {
                    length = _output.Length;
                    // A line arriving ends this wait early and changes the length, so the loop
                    // repeats; it ends only after 300 ms pass with no new output.
                    Monitor.Wait(_output, 300);
                }
                while (_output.Length != length);
            }
        }

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    // Kill or WaitForExit can throw InvalidOperationException when no process is
                    // associated; it is ignored so the handle is still disposed below.
                    _process.Kill();
                }
                _process.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            _process.Dispose();
        }
    }
}
