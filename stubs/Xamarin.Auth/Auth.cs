// Stand-in for the Xamarin.Auth package: a plain sign-in provider. The account the user signs in
// with is given by the environment variable CHG_SOCIAL_ACCOUNT:
//     email;first name;last name[;gender[;birthday]]
// for example "mario.rossi@example.com;Mario;Rossi;male;05/31/1980" (an empty email stands for a
// Facebook user without one). OAuthLoginPresenter.Login signs that account in ("[sign-in] ..."
// line, then the authenticator's Completed event with an account holding an access_token); with
// the variable unset the sign-in fails (Error event). OAuth2Request answers the profile requests
// the app makes for the signed-in account: Google's userinfo and Facebook's graph "me" (the fields
// asked for) as JSON in the providers' field names, and a Facebook wall post ("[social] ..." line).
// The provider's user id is a number derived from the account text.
// AccountStore.Create() keeps accounts in a JSON file in the personal folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Auth
{
    /// <summary>
    /// Only Properties exists here; the library's Account also carries a Username and cookies.
    /// </summary>
    public class Account
    {
        public Account()
        {
            Properties = new Dictionary<string, string>();
        }

        public Dictionary<string, string> Properties { get; }
    }

    public abstract class AccountStore
    {
        public static AccountStore Create()
        {
            return new FileAccountStore();
        }

        public abstract IEnumerable<Account> FindAccountsForService(string serviceId);
        public abstract void Save(Account account, string serviceId);
        public abstract void Delete(Account account, string serviceId);
    }

    /// <summary>Accounts as a JSON list of { service, properties } in the personal folder.</summary>
    class FileAccountStore : AccountStore
    {
        class Entry
        {
            public string Service;
            public Dictionary<string, string> Properties;
        }

        static string path()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "xamarin-auth-accounts.json");
        }

        static List<Entry> load()
        {
            if (!File.Exists(path()))
            {
                return new List<Entry>();
            }
            return JsonConvert.DeserializeObject<List<Entry>>(File.ReadAllText(path())) ?? new List<Entry>();
        }

        static void store(List<Entry> entries)
        {
            File.WriteAllText(path(), JsonConvert.SerializeObject(entries, Formatting.Indented));
        }

        static bool same(Entry entry, Account account, string serviceId)
        {
            return entry.Service == serviceId &&
                entry.Properties.Count == account.Properties.Count &&
                !entry.Properties.Except(account.Properties).Any();
        }

        public override IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            var accounts = new List<Account>();
            foreach (var entry in load().Where(e => e.Service == serviceId))
            {
                var account = new Account();
                foreach (var property in entry.Properties)
                {
                    account.Properties.Add(property.Key, property.Value);
                }
                accounts.Add(account);
            }
            return accounts;
        }

        public override void Save(Account account, string serviceId)
        {
            var entries = load();
            entries.RemoveAll(e => same(e, account, serviceId));
            entries.Add(new Entry { Service = serviceId, Properties = new Dictionary<string, string>(account.Properties) });
            store(entries);
        }

        public override void Delete(Account account, string serviceId)
        {
            var entries = load();
            entries.RemoveAll(e => same(e, account, serviceId));
            store(entries);
        }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public bool IsAuthenticated
        {
            get { return Account != null; }
        }

        public Account Account { get; }
    }

    /// <summary>
    /// Carries nothing here; the library's error arguments give a Message and the Exception.
    /// </summary>
    public class AuthenticatorErrorEventArgs : EventArgs
    {
    }

    public delegate Task<string> GetUsernameAsyncFunc(IDictionary<string, string> accountProperties);

    public class Authenticator
    {
        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;
        public event EventHandler<AuthenticatorErrorEventArgs> Error;

        internal void OnCompleted(Account account)
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(account));
        }

        internal void OnError()
        {
            Error?.Invoke(this, new AuthenticatorErrorEventArgs());
        }
    }

    public class OAuth2Authenticator : Authenticator
    {
        /// <summary>
        /// The body is empty and every argument is ignored, so client id, scope and URLs have no
        /// effect here, unlike the library, which builds the provider's sign-in and token exchange
        /// from them.
        /// </summary>
        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl,
            Uri accessTokenUrl, GetUsernameAsyncFunc getUsernameAsync = null, bool isUsingNativeUI = false)
        {
        }
    }

    public abstract class Request
    {
        public abstract Task<Response> GetResponseAsync();
    }

    public class OAuth2Request : Request
    {
        readonly string _Method;
        readonly Uri _Url;
        readonly Account _Account;

        /// <summary>
        /// The parameters argument is dropped here; only the query string of the URL is read. The
        /// library's request sends these parameters with the call.
        /// </summary>
        public OAuth2Request(string method, Uri url, IDictionary<string, string> parameters, Account account)
        {
            _Method = method;
            _Url = url;
            _Account = account;
        }

        public override Task<Response> GetResponseAsync()
        {
            string token;
            if (_Account == null || !_Account.Properties.TryGetValue("access_token", out token) || string.IsNullOrEmpty(token))
            {
                throw new InvalidOperationException("401 Unauthorized: no access token");
            }
            var user = SocialAccount.Read();
            if (user == null)
            {
                throw new InvalidOperationException("401 Unauthorized: no account signed in");
            }

            var query = _Url.Query.TrimStart('?').Split('&')
                .Where(p => p.Length > 0)
                .Select(p => p.Split(new[] { '=' }, 2))
                .ToDictionary(p => p[0], p => p.Length > 1 ? Uri.UnescapeDataString(p[1]) : "");
            var path = _Url.AbsolutePath.TrimEnd('/');
            JObject answer;
            if (_Url.Host == "graph.facebook.com" && _Method == "GET" && path.EndsWith("/me"))
            {
                string fields;
                answer = user.Facebook(query.TryGetValue("fields", out fields) ? fields.Split(',') : new string[0]);
            }
            else if (_Url.Host == "graph.facebook.com" && _Method == "POST" && path.EndsWith("/me/feed"))
            {
                string message;
                query.TryGetValue("message", out message);
                Console.WriteLine("[social] " + user.FullName + " posted: " + message);
                answer = new JObject { ["id"] = user.Id + "_" + DateTime.UtcNow.Ticks };
            }
            else if (_Url.Host == "www.googleapis.com" && _Method == "GET" && path.EndsWith("/userinfo"))
            {
                answer = user.Google();
            }
            else
            {
                throw new InvalidOperationException("404 Not Found: " + _Method + " " + _Url);
            }
            return Task.FromResult(new Response(answer.ToString(Formatting.None)));
        }
    }

    /// <summary>
    /// Only the text is held here; the library's Response also gives the status code and headers.
    /// </summary>
    public class Response
    {
        readonly string _Text;

        internal Response(string text)
        {
            _Text = text;
        }

        public string GetResponseText()
        {
            return _Text;
        }

        public Task<string> GetResponseTextAsync()
        {
            return Task.FromResult(_Text);
        }
    }

    /// <summary>The account of CHG_SOCIAL_ACCOUNT as the providers describe it.</summary>
    class SocialAccount
    {
        public string Id;
        public string Email;
        public string FirstName;
        public string LastName;
        public string Gender;
        public string Birthday;

        public string FullName
        {
            get { return (FirstName + " " + LastName).Trim(); }
        }

        public static SocialAccount Read()
        {
            var text = Environment.GetEnvironmentVariable("CHG_SOCIAL_ACCOUNT");
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            var parts = text.Split(';').Select(p => p.Trim()).ToArray();
            Func<int, string> part = i => i < parts.Length && parts[i].Length > 0 ? parts[i] : null;
            // FNV-1a of the account text: the same account always gets the same id.
            ulong hash = 14695981039346656037;
            foreach (char c in text)
            {
                hash = (hash ^ c) * 1099511628211;
            }
            return new SocialAccount
            {
                Id = (hash % 1000000000000000UL).ToString(),
                Email = part(0),
                FirstName = part(1),
                LastName = part(2),
                Gender = part(3),
                Birthday = part(4)
            };
        }

        public JObject Facebook(IEnumerable<string> fields)
        {
            var values = new Dictionary<string, string>
            {
                { "name", FullName },
                { "email", Email },
                { "first_name", FirstName },
                { "last_name", LastName },
                { "gender", Gender },
                { "birthday", Birthday }
            };
            var answer = new JObject();
            foreach (var field in fields)
            {
                string value;
                if (values.TryGetValue(field.Trim(), out value) && value != null)
                {
                    answer[field.Trim()] = value;
                }
            }
            answer["id"] = Id;
            return answer;
        }

        public JObject Google()
        {
            var answer = new JObject
            {
                ["id"] = Id,
                ["email"] = Email,
                ["verified_email"] = Email != null,
                ["name"] = FullName,
                ["given_name"] = FirstName,
                ["family_name"] = LastName
            };
            if (Gender != null)
            {
                answer["gender"] = Gender;
            }
            if (Birthday != null)
            {
                answer["birthday"] = Birthday;
            }
            return answer;
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// Shows the provider's sign-in: the account of CHG_SOCIAL_ACCOUNT signs in (Completed),
        /// or with none the sign-in fails (Error). The event comes after Login returns, on the
        /// caller's context.
        /// </summary>
        public void Login(Authenticator authenticator)
        {
            var user = SocialAccount.Read();
            Action finish;
            if (user != null)
            {
                Console.WriteLine("[sign-in] signed in as " + (user.Email ?? user.FullName));
                var account = new Account();
                account.Properties.Add("access_token", Guid.NewGuid().ToString("N"));
                account.Properties.Add("token_type", "Bearer");
                finish = () => authenticator.OnCompleted(account);
            }
            else
            {
                Console.WriteLine("[sign-in] no account to sign in with (CHG_SOCIAL_ACCOUNT unset)");
                finish = () => authenticator.OnError();
            }
            var context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(s => finish(), null);
            }
            else
            {
                finish();
            }
        }
    }
}
