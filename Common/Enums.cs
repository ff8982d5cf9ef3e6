namespace Common
{
    /// <summary>
    /// The files name one value under two spellings; the second is an alias of the first, so an
    /// order made under either name is the same order (a write carries its value).
    /// </summary>
    public enum CommOperType
    {
        READ,
        WRITE,
        Read = READ,
        Write = WRITE,
        RegularPolling = READ,
        ExternalControl = WRITE
    }

    /// <summary>How a Modbus order ended.</summary>
    public enum CommOperResult
    {
        Done,
        Timeout,
        Error,
        OK = Done
    }

    /// <summary>Answer of ExecSingleOperation: whether the order was queued.</summary>
    public enum TransmissionResult
    {
        SUCCESS,
        QueueFull,
        PortClosed,
        UnknownDevice,
        OK = SUCCESS,
        Successful = SUCCESS
    }

    public enum NotifType
    {
        INFO,
        WARNING,
        ERROR,
        Info = INFO,
        Warning = WARNING,
        Error = ERROR
    }

    public enum AccessType
    {
        ReadWrite,
        ReadOnly
    }

    public enum PortType
    {
        Serial,
        TCP
    }

    public enum DeviceFamily
    {
        Avant,
        AvantK00,
        Orion,
        OrionK00,
        Sirius,
        A03K_W
    }
}
