// Stand-in for the Xamarin.Forms part of Xamarin.Forms.Platform.Android: ExportRendererAttribute and Forms.Init,
// which sets up the platform services on the main loop and scans the app's assemblies for renderers and
// [assembly: Dependency] registrations.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            MainLoop.Init();
            Device.PlatformServices = new PlatformServices(AppAssemblies(activity.GetType().Assembly));
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
        }

        // The activity's assembly, this one and the app assemblies they reference (not the framework's).
        static Assembly[] AppAssemblies(Assembly activityAssembly)
        {
            var found = new List<Assembly> { typeof(Forms).Assembly };
            var pending = new Queue<Assembly>();
            pending.Enqueue(activityAssembly);
            while (pending.Count > 0)
            {
                var assembly = pending.Dequeue();
                if (found.Contains(assembly))
                {
                    continue;
                }
                found.Add(assembly);
                foreach (var name in assembly.GetReferencedAssemblies())
                {
                    if (name.Name == "mscorlib" || name.Name == "netstandard" || name.Name.StartsWith("System") || name.Name.StartsWith("Microsoft"))
                    {
                        continue;
                    }
                    try
                    {
                        pending.Enqueue(Assembly.Load(name));
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return found.ToArray();
        }
    }
}
