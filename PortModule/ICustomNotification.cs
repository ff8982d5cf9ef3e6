namespace PortModule
{
    /// <summary>
    /// What the add-port dialog gives back: the page (serial or TCP) and the values on it.
    /// </summary>
    public interface ICustomNotification
    {
        string Title { get; set; }
        bool Confirmed { get; set; }
        string SelectedPage { get; set; }
        string SelectedPortItem { get; set; }
        string SelectedSpeedItem { get; set; }
        string UserPortName { get; set; }
        string IPAddress { get; set; }
        int TCPPort { get; set; }
    }
}
