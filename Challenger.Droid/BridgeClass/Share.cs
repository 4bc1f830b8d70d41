using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Challenger.Interface;

namespace Challenger.Droid.BridgeClass
{
    /// <summary>
    /// Hands the text to the apps that share plain text.
    /// </summary>
    public class Share : IShare
    {
        public Task Show(string text, bool reopen = false)
        {
            Application.Context.StartActivity(new Intent(Intent.ActionSend).SetType("text/plain").PutExtra(Intent.ExtraText, text));
            return Task.CompletedTask;
        }

        public bool IsThereTrainingToShare()
        {
            throw new NotImplementedException();
        }
    }
}
