using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Challenger.Tests.Driver
{
    // The app started as the README says (the launcher with HOME as its personal folder), driven through the text
    // screen: items are found by the text they show.
    partial class Phone : IDisposable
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
        public int Item(string text, bool settled = false)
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
            if (!settled)
            {
                Wait(0);
                return Item(text, true);
            }
            throw new Xunit.Sdk.XunitException("no item [" + text + "] on the screen:\n" + screen + "\n\nwhole output:\n" + _program.Output);
        }

        public void Do(string command)
        {
            _program.Mark();
            _program.Send(command);
        }

        // The number of the item whose whole line is the text ("button: Log in", not "button: Log in with Facebook").
        // A screen not yet printed whole is read again once it is.
        public int Number(string line, bool settled = false)
        {
            var match = Regex.Match(Screen, @"^(\d+)\. " + Regex.Escape(line) + "$", RegexOptions.Multiline);
            if (!match.Success && !settled)
            {
                Wait(0);
                return Number(line, true);
            }
            Assert.True(match.Success, "no [" + line + "] on\n" + Screen);
            return int.Parse(match.Groups[1].Value);
        }

        // The entry, picker or switch printed right below a label.
        public int Below(string label) => Number("label: " + label) + 1;

        static int _Waits;

        // Lets the app run. Each change reprints the screen before the next command runs, so the echo of a short
        // wait of its own (a number no other wait has) marks everything printed before it as whole.
        public void Wait(int seconds)
        {
            string mark = "wait 0.000" + (++_Waits).ToString("D6");
            if (seconds > 0)
            {
                Do("wait " + seconds);
            }
            Do(mark);
            WaitFor(seconds + 20, "> " + mark);
        }

        public void Tap(string text) => Do("tap " + Item(text));

        public void TapLine(string line) => Do("tap " + Number(line));

        // Type and pick return once the screen they change is printed again.
        void Change(string verb, int item, object value)
        {
            Do(verb + " " + item + " " + value);
            Wait(0);
        }

        public void Type(string text, string value) => Change("type", Item(text), value);

        public void Pick(string text, int index) => Change("pick", Item(text), index);

        public void TypeBelow(string label, string value) => Change("type", Below(label), value);

        public void PickBelow(string label, int index) => Change("pick", Below(label), index);

        // Waits for an alert, answers it with the button and returns the alert.
        public string Answer(int button = 1)
        {
            string alert = WaitScreen("alert");
            Do("tap " + button);
            return alert;
        }

        // The app's SQLite file.
        public SQLite.SQLiteConnection Database() => new SQLite.SQLiteConnection(System.IO.Path.Combine(Home, "Challenger.db3"));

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
