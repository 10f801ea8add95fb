/*
 * Starts a receiver, signs one device on, and checks the receiver's replies to further DEVINIT
 * sign-ons. A second device hits the connection limit, and an ID of ".." and a type of XYZ are
 * each refused. The control port then reports the license. Each extra client connects from its own
 * loopback address.
 */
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
            using (FramedSocket first = FramedSocket.SignOn("DEV01"))
            {
                Assert.True(File.Exists(Path.Combine(ReceiverProcess.Folder, "key.emk")));

                using (var second = new FramedSocket("127.0.0.2"))
                {
                    // The sign-on message gives the device ID, its type and three addresses, and
                    // ends in a semicolon.
                    second.Send("CONTROL,DEVINIT,DEV02,LCS,127.0.0.2,127.0.0.2,127.0.0.2;");
                    Assert.Equal("NAK,CONNECTION_LIMIT_REACHED;", second.Receive());
                }
                // The first device is closed here so that the later refusals show the ID and type
                // checks rather than the connection limit.
                first.Dispose();
                System.Threading.Thread.Sleep(1500);
                using (var badId = new FramedSocket("127.0.0.3"))
                {
                    badId.Send("CONTROL,DEVINIT,..,LCS,127.0.0.3,127.0.0.3,127.0.0.3;");
                    Assert.StartsWith("NAK,DEVINIT : Bad Device ID", badId.Receive());
                }
                System.Threading.Thread.Sleep(1500);
                using (var badType = new FramedSocket("127.0.0.4"))
                {
                    badType.Send("CONTROL,DEVINIT,DEV04,XYZ,127.0.0.4,127.0.0.4,127.0.0.4;");
                    Assert.Equal("NAK,Invalid Device Type;", badType.Receive());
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
