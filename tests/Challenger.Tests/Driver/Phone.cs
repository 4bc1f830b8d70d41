using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Challenger.Tests.Driver
{
    // The app started as the README says (the launcher with HOME as its personal folder), driven through the text
    // screen: items are found by the text they show.
    class Phone : IDisposable
    {
        public readonly string Home;
        readonly Program _program;

        public Phone(string home = null, string serviceUrl = null, IDictionary<string, string> environment = null)
        {
            Home = home ?? Paths.NewHome();
            var env = new Dictionary<string, string> { ["HOME"] = Home, ["CHG_SERVICE_URL"] = serviceUrl ?? "http://127.0.0.1:9/ChgService.asmx" };
            foreach (var pair in environment ?? new Dictionary<string, string>())
            {
                env[pair.Key] = pair.Value;
            }
            _program = new Program(Paths.Launcher, "", env);
        }

        public string Output => _program.Output;

        // Waits until the page (or alert) whose heading holds the title is printed, and returns that screen.
        public string WaitScreen(string title, int seconds = 30)
        {
            _program.WaitFor(TimeSpan.FromSeconds(seconds), "--- " + title);
            _program.Settle();
            return Screen;
        }

        public string WaitFor(params string[] texts) => _program.WaitFor(texts);

        public string WaitFor(int seconds, params string[] texts) => _program.WaitFor(TimeSpan.FromSeconds(seconds), texts);

        // The screen printed last: from its heading to the next command or outside line.
        public string Screen
        {
            get
            {
                string output = _program.Output;
                int start = output.LastIndexOf("--- ", StringComparison.Ordinal);
                Assert.True(start >= 0, "no screen yet:\n" + output);
                var lines = output.Substring(start).Split('\n').Select(l => l.TrimEnd('\r'));
                return string.Join("\n", lines.TakeWhile((l, i) => i == 0 || !(l.StartsWith("> ") || l.StartsWith("[") || l.StartsWith("--- "))));
            }
        }

        // The number of the first item on the screen whose line holds the text.
        public int Item(string text)
        {
            string screen = Screen;
            foreach (string line in screen.Split('\n'))
            {
                var match = Regex.Match(line, @"^(\d+)\. (.*)$");
                if (match.Success && match.Groups[2].Value.Contains(text))
                {
                    return int.Parse(match.Groups[1].Value);
                }
            }
            throw new Xunit.Sdk.XunitException("no item [" + text + "] on the screen:\n" + screen + "\n\nwhole output:\n" + _program.Output);
        }

        public void Do(string command)
        {
            _program.Mark();
            _program.Send(command);
        }

        public void Tap(string text) => Do("tap " + Item(text));

        public void Type(string text, string value) => Do("type " + Item(text) + " " + value);

        public void Pick(string text, int index) => Do("pick " + Item(text) + " " + index);

        public void Quit()
        {
            _program.Send("quit");
            for (int i = 0; i < 100 && !_program.HasExited; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            _program.Dispose();
        }
    }
}
