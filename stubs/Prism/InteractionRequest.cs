// Stand-in for Prism's interaction request notifications (Prism.Interactivity.InteractionRequest).
namespace Prism.Interactivity.InteractionRequest
{
    public class Notification
    {
        public string Title { get; set; }
    }

    public class Confirmation : Notification
    {
        public bool Confirmed { get; set; }
    }
}
