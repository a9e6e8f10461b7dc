// Stand-in for the game server's live-update connection: the arguments of its events.
namespace Ixsarix.Pegasus.Interop.EventArgs
{
    public class DynamicUpdaterHasConnectedEventArgs : System.EventArgs
    {
    }

    public class DynamicUpdaterHasLoginResponseReceived : System.EventArgs
    {
        public string AccessLevelInformation { get; set; }
        public bool IsLoggedIn { get; set; }
    }

    public class DynamicUpdaterHasVersionReceived : System.EventArgs
    {
        public int Version { get; set; }
    }
}
