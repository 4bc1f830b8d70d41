using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Challenger.Droid.BridgeClass;
using Challenger.Droid.ChgService;

namespace Challenger.Tests.Driver
{
    // The server stand-in started on a free loopback port, with the app's own proxy pointed at it.
    class Server : IDisposable
    {
        readonly Program _program;

        public readonly string Url;

        public Server()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/ChgService.asmx";
            _program = new Program(Paths.Server, port.ToString(), new Dictionary<string, string>());
            _program.WaitFor(TimeSpan.FromSeconds(60), "listening on");
        }

        // What the server printed: the users, trainings and logs it stored, the mail and push it would send.
        public string Output => _program.Output;

        public string WaitFor(params string[] texts) => _program.WaitFor(texts);

        public ChgService Proxy() => new ChgService { Url = Url };

        // The password hash the app sends.
        public static string Hash(string password) => new Security().MD5Hash(password);

        // A user stored as the app registers one, with the password "secret1" (a social one has none); returns its id.
        public int Seed(string email, string nickname, string activity = "Race", string info = "A friend", int completedTrainings = 0, string token = null, bool social = false)
        {
            return Proxy().SaveUser(new UserInfo
            {
                Email = email,
                Nickname = nickname,
                FirstName = char.ToUpper(nickname[0]) + nickname.Substring(1),
                LastName = "Rossi",
                Password = social ? "" : Hash("secret1"),
                License = "Trial",
                Gender = "Female",
                DateOfBirth = "04-20-1985",
                Activity = activity,
                Info = info,
                Weight = 60,
                CompletedTrainings = completedTrainings,
                Token = token
            }, "Android");
        }

        public void Dispose()
        {
            _program.Dispose();
        }
    }
}
