using System;
using System.Collections.Concurrent;
using System.Linq;
using CAControlComms;
using iFX_SimpleDocAPI;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The client library (ApiDefs) as the viewer uses it, against the receiver and a device.
    /// </summary>
    public class IfxApiTests
    {
        /// <summary>
        /// One Api is created per test; disposing it disposes the IfxApi.
        /// </summary>
        sealed class Api : IDisposable
        {
            public readonly IfxApi Ifx = new IfxApi();
            public readonly BlockingCollection<CAMessage> Events = new BlockingCollection<CAMessage>();

            public Api()
            {
                // The handler is attached before API_ClientInit, so messages raised during or
                // right after init still reach the collection.
                Ifx.apiMsgEvent += Events.Add;
                Assert.Equal(ApiResultCode.Success, Ifx.API_ClientInit("127.0.0.1", 5156));
            }

            /// <summary>
            /// Waits 15 s by default for the next message of type T.
            /// </summary>
            public T Next<T>(int milliseconds = 15000) where T : CAMessage { return AppClient.Next<T>(Events, milliseconds); }

            public string[] Available()
            {
                string[] names = null;
                Assert.Equal(ApiResultCode.Success, Ifx.API_ListAvailDev(ref names));
                return names;
            }

            /// <summary>Waits until the device has signed on and no application holds it.</summary>
            public void WaitUntilAvailable(string device)
            {
                // Polls up to 50 times at 200 ms, about ten seconds, and returns quietly if the
                // device never shows up.
                for (int i = 0; i < 50 && !Available().Contains(device); i++) System.Threading.Thread.Sleep(200);
            }

            public void Dispose() { Ifx.Dispose(); }
        }

        [Fact]
        public void ApiReservesScansStopsAndReleasesTheDevice()
        {
            var device = new BlockingCollection<string>();
            using (var receiver = new ReceiverProcess())
            {
                var standIn = DeviceJobTests.StandIn(receiver, "DEV01", "127.0.0.1", 40, device);
                try
                {
                    using (var api = new Api())
                    {
                        api.WaitUntilAvailable("DEV01");
                        string[] all = null;
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_ListAllDev(ref all));
                        Assert.Equal(new[] { "DEV01" }, all);
                        Assert.Equal(new[] { "DEV01" }, api.Available());
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_ConnectDev("DEV01"));
                        // Once reserved, the device drops out of the available list while
                        // ListAllDev still reports it.
                        Assert.Empty(api.Available());

                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_StartScanning("DEV01"));
                        Document first = api.Next<Document>();
                        Assert.NotNull(first.FrontImage);
                        Assert.NotNull(first.BackImage);
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_StopScanning("DEV01"));
                        Assert.NotNull(api.Next<CountingStopped>());
                        Assert.Contains(device, l => l.Contains("iFX, STOPCOUNTING;"));

                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_DisconnectDev("DEV01"));
                        // Releasing the device makes it available again.
                        Assert.Equal(new[] { "DEV01" }, api.Available());
                    }
                }
                finally { standIn.Kill(); }
            }
        }

        [Fact]
        public void ApiReadsAndChangesTheDeviceConfiguration()
        {
            using (var receiver = new ReceiverProcess())
            {
                var standIn = DeviceJobTests.StandIn(receiver, "DEV02", "127.0.0.1", 1, null);
                try
                {
                    using (var api = new Api())
                    {
                        api.WaitUntilAvailable("DEV02");
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_ConnectDev("DEV02"));
                        API_DevCfg cfg = null;
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_GetDevCfg("DEV02", ref cfg));
                        Assert.Equal(new object[] { "800", true, false }, new object[] { cfg.Speed, cfg.CurrencyEnabled, cfg.CheckEnabled });
                        cfg.Speed = "1200";
                        cfg.CurrencyEnabled = false;
                        cfg.CheckEnabled = true;
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_SetDevCfg("DEV02", cfg));
                        API_DevCfg back = null;
                        Assert.Equal(ApiResultCode.Success, api.Ifx.API_GetDevCfg("DEV02", ref back));
                        Assert.Equal(new object[] { "1200", false, true }, new object[] { back.Speed, back.CurrencyEnabled, back.CheckEnabled });
                    }
                }
                finally { standIn.Kill(); }
            }
        }

        [Fact]
        public void ReconciliationHoldsDocumentsUntilValidated()
        {
            using (new ReceiverProcess())
            using (FramedSocket device = FramedSocket.SignOn("DEV03"))
            {
                using (var api = new Api())
                using (FramedSocket data = FramedSocket.Data("127.0.0.1"))
                {
                    // Reconciliation is enabled before the device is reserved.
                    Assert.Equal(ApiResultCode.Success, api.Ifx.API_EnableBatchReconciliation());
                    Assert.Equal(ApiResultCode.Success, api.Ifx.API_ConnectDev("DEV03"));
                    foreach (string m in new[] { "STARTBATCH,,12/01/2026 10:00:00,1", "STARTSUB,,12/01/2026 10:00:01,1,1" })
                        Assert.Equal("ACK;", device.Control(m));
                    byte[] image = DatabaseTests.PngImage(System.Drawing.Color.White).ToArray();
                    // Two documents, each sent as a front and a back packet with the same image.
                    for (uint seq = 1; seq <= 2; seq++)
                        for (int side = 0; side < 2; side++)
                            data.Write(AdapterTests.Packet(seq, side, 0, "USD", "20", "SN" + seq, "Note", image));
                    // Nothing may reach the application within 2 s before validation.
                    Assert.Null(api.Next<Document>(2000));
                    // a stop held back for the documents is dropped when counting starts again
                    foreach (string m in new[] { "COUNTINGSTARTED", "COUNTINGSTOPPED", "COUNTINGSTARTED" })
                        Assert.Equal("ACK;", device.Control(m));
                    // Validating sequence 2 releases only that document; sequence 1 stays held.
                    device.Send("CONTROL,VALDOC,,2;");
                    Assert.Equal(2u, api.Next<Document>().SequenceNumber);
                    Assert.Null(api.Next<Document>(1000));
                    device.Send("CONTROL,VALDOC,,1;");
                    Assert.Equal(1u, api.Next<Document>().SequenceNumber);
                    // The stop held back before the restart was dropped, so no CountingStopped
                    // arrives within 1.5 s.
                    Assert.Null(api.Next<CountingStopped>(1500));
                }
            }
        }
    }
}
