using System.Threading;

namespace DataReceiver
{
    /// <summary>
    /// Console start of the receiver: starts the listener and keeps running.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            new DeviceListener().StartListening();
            // The licence is established at start: a first start writes the trial key.
            new Licensing();
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
