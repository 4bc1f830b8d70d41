// Stand-in for Mono.Android's Java.Lang.Object: the base of the Android types, disposable as 002 uses them.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
