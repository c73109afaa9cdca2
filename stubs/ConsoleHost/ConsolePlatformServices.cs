// Stand-in for the Xamarin.Forms platform services that the Android and iOS heads supply: the least
// that new Application() needs on a console. Any other member throws.
using System;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CymeTro.ConsoleHost
{
    public class ConsolePlatformServices : DispatchProxy
    {
        public static void Init()
        {
            Device.PlatformServices = Create<IPlatformServices, ConsolePlatformServices>();
            DependencyService.RegisterSingleton(Create<ISystemResourcesProvider, ConsolePlatformServices>());
        }

        protected override object Invoke(MethodInfo method, object[] args) => method.Name switch
        {
            nameof(IPlatformServices.GetAssemblies) => AppDomain.CurrentDomain.GetAssemblies(),
            "get_" + nameof(IPlatformServices.RequestedTheme) => OSAppTheme.Unspecified,
            nameof(ISystemResourcesProvider.GetSystemResources) => new ResourceDictionary(),
            _ => throw new NotSupportedException(method.Name),
        };
    }
}
