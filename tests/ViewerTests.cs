using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Windows.Forms;
using CAControlComms;
using DalvoRia;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The viewer (DalvoRia) as its user runs it: its window on a thread of its own, its buttons clicked.
    /// </summary>
    public class ViewerTests
    {
        /// <summary>The local ends of the established connections to the receiver's API port.</summary>
        static string[] ApiConnections()
        {
            return IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpConnections()
                .Where(c => c.State == TcpState.Established && c.RemoteEndPoint.Port == 5156).Select(c => c.LocalEndPoint.ToString()).ToArray();
        }

        [Fact]
        public void ConnectReservesTheDeviceAndDisconnectReleasesIt()
        {
            using (new ReceiverProcess())
            using (FramedSocket.SignOn("DEV07"))
            using (var app = new AppClient())
            {
                ViewerForm viewer = null;
                var shown = new ManualResetEvent(false);
                var ui = new Thread(() => { viewer = new ViewerForm(); viewer.Shown += (s, e) => shown.Set(); Application.Run(viewer); });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Assert.True(shown.WaitOne(15000));
                Button connect = (Button)viewer.Controls.Find("btnConDis", true).Single();
                string[] before = ApiConnections();

                viewer.Invoke((MethodInvoker)connect.PerformClick);
                Assert.Equal("Disconnect", connect.Text);
                string[] viewers = ApiConnections().Except(before).ToArray();
                Assert.NotEmpty(viewers);
                Assert.Empty(app.Request<AvailDevList>(new ListAvailDev(OperationMode.Client)).DeviceList);

                // Disconnect releases the device and closes the viewer's connection to the receiver
                viewer.Invoke((MethodInvoker)connect.PerformClick);
                Assert.Equal(new[] { "DEV07" }, app.Request<AvailDevList>(new ListAvailDev(OperationMode.Client)).DeviceList);
                for (int i = 0; i < 50 && ApiConnections().Intersect(viewers).Any(); i++) Thread.Sleep(100);
                Assert.Empty(ApiConnections().Intersect(viewers));
                viewer.Invoke((MethodInvoker)viewer.Close);
                ui.Join(10000);
            }
        }
    }
}
