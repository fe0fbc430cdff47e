using System.Reflection;
using System.ServiceModel;
using Autofac;
using MelriTia.AppPoolInterface;
using MelriTia.ES_Interface;
using MelriTia.Service_Base;
using Xunit;

namespace MelriTia.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void TheContainerBuildsTheServiceWhichStartsServesAndStops()
        {
            using (new TestFiles())
            {
                var container = (IContainer)typeof(Program).GetMethod("BuildContainer", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                Assert.NotNull(container.Resolve<MelriTiaBase>());
                var service = container.Resolve<MelriTia>();

                Invoke(service, "OnStart", new object[] { new string[0] });
                var factory = new ChannelFactory<IESUtilities>(new BasicHttpBinding(), "http://localhost:8733/MelriTia/ESUtilities");
                Assert.True(factory.CreateChannel().PingService());
                Invoke(service, "OnStop", null);

                Assert.Throws<EndpointNotFoundException>(() => factory.CreateChannel().PingService());
            }
        }

        [Fact]
        public void AppPoolClientsOtherThanTheReloaderNeedReloadOnce()
        {
            var service = new AppPoolService();
            service.RegisterClient("a");
            service.RegisterClient("b");
            service.ReloadRouteTable("a");

            Assert.True(service.NeedsReload("b"));
            Assert.False(service.NeedsReload("b"));
            Assert.False(service.NeedsReload("a"));

            service.RemoveClient("b");
            Assert.False(service.NeedsReload("b"));
        }

        private static void Invoke(MelriTia service, string method, object[] arguments)
        {
            typeof(MelriTia).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, arguments);
        }
    }
}
