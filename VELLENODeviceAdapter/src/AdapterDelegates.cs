namespace VELLENODeviceAdapter
{
    /// <summary>
    /// Asks the receiver to write data (a packet or an XML file) to the given path.
    /// </summary>
    public delegate void WriteDataEvent(string DataFilePath, byte[] DataBytes);

    /// <summary>
    /// Asks the receiver to delete the data stored under the given batch folder.
    /// </summary>
    public delegate void DeleteDataEvent(string DataFilePath);

    /// <summary>
    /// Passes a message on to the application that holds the device.
    /// </summary>
    public delegate void ApplicationMessage(CAControlComms.CAMessage msg);

    /// <summary>
    /// Asks the receiver whether a new batch may start.
    /// </summary>
    public delegate BatchRejection BatchStartHandler();

    /// <summary>
    /// Why a batch may not start. The number goes to the device in NAK,STARTBATCH,n; and OK (none)
    /// lets the batch start.
    /// </summary>
    public enum BatchRejection
    {
        OK = 0,
        none = OK,
        ALREADYINBATCH = 1,
        BADMESSAGE = 2,
        INVALIDBATCHINFO = 3,
        XCONNECTIONLOST = 4,
        unlicensed = 5,
        no_application = 6
    }
}
