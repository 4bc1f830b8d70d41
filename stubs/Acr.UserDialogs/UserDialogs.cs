// Stand-in for the Acr.UserDialogs package: the loading indicator. One is shown at a time (a
// second Loading replaces the first); showing prints "[loading] <title>", hiding "[loading] hidden".
using System;

namespace Acr.UserDialogs
{
    public interface IProgressDialog
    {
        void Hide();
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null);
    }

    public static class UserDialogs
    {
        public static IUserDialogs Instance { get; } = new LoadingDialogs();

        class LoadingDialogs : IUserDialogs
        {
            readonly object _Lock = new object();
            ProgressDialog _Shown;

            /// <summary>
            /// onCancel is ignored and nothing is drawn in this stub, whereas Acr.UserDialogs shows
            /// a progress dialog that becomes cancellable with a cancel button when onCancel is
            /// given.
            /// </summary>
            public IProgressDialog Loading(string title = null, Action onCancel = null)
            {
                var dialog = new ProgressDialog(this);
                lock (_Lock)
                {
                    _Shown = dialog;
                    Console.WriteLine("[loading] " + title);
                }
                return dialog;
            }

            internal void Hide(ProgressDialog dialog)
            {
                lock (_Lock)
                {
                    if (_Shown != dialog)
                    {
                        return;
                    }
                    _Shown = null;
                    Console.WriteLine("[loading] hidden");
                }
            }
        }

        class ProgressDialog : IProgressDialog
        {
            readonly LoadingDialogs _Owner;

            internal ProgressDialog(LoadingDialogs owner)
            {
                _Owner = owner;
            }

            public void Hide()
            {
                _Owner.Hide(this);
            }
        }
    }
}
