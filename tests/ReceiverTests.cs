using System.IO;
using VELLENOCommon;
using Xunit;

namespace Tests
{
    public class ReceiverTests
    {
        [Fact]
        public void DeviceSignsOnAndTrialLimitRefusesTheSecond()
        {
            using (var receiver = new ReceiverProcess())
            using (var first = new FramedSocket("127.0.0.1"))
            {
                first.Send("CONTROL,DEVINIT,DEV01,LCS,127.0.0.1,127.0.0.1,127.0.0.1;");
                Assert.Equal("ACK;", first.Receive());
                Assert.True(File.Exists(Path.Combine(receiver.Folder, "key.emk")));

                using (var second = new FramedSocket("127.0.0.2"))
                {
                    second.Send("CONTROL,DEVINIT,DEV02,LCS,127.0.0.2,127.0.0.2,127.0.0.2;");
                    Assert.Equal("NAK,CONNECTION_LIMIT_REACHED;", second.Receive());
                }

                // The trial key written at start reads back: one device, demonstration mode.
                using (var control = new FramedSocket("127.0.0.1", ServiceConnection.RECEIVER_PORT))
                {
                    control.Send("Get License");
                    Assert.StartsWith("1,True,", control.Receive());
                }
            }
        }
    }
}
