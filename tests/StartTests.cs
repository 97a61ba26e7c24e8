using System.IO;
using Com.HP.App.Alerts;
using Xunit;

namespace StatusAlerts.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartInitializesSavesSubscribesAndListsEachPrinter()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                Assert.Equal(2, sm.GetPrinterList.Count);
                foreach (string port in new[] { "USB001", "USB002" })
                {
                    StateDevice device = sm.GetStateDevice(port);
                    Assert.True(device.Initialized);
                    Assert.True(device.RegisteredWithService);
                    Assert.True(File.Exists(Path.Combine(sandbox.Folder, "data", device.ClientDevice.ModelName, port, "LEDMXMLStateDevice")));
                }
                Assert.Equal(2, sm.IsAlertSystemOn);
            }
        }
    }
}
