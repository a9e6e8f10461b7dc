// Stand-in for the game server's live-update connection. There is no network here: Connect answers
// at once, a login is accepted when user name and password are both given, and SendChanges writes
// one console line per entry instead of sending it.
using System;
using System.Collections.Generic;
using System.Net;
using Ixsarix.Pegasus.Interop.EventArgs;

namespace Ixsarix.Pegasus.Interop.Wrapper
{
    public class DynamicUpdater : IDisposable
    {
        private readonly string _userName;
        private readonly string _password;
        private readonly int _version;

        public event EventHandler<DynamicUpdaterHasConnectedEventArgs> HasConnected;
        public event EventHandler<DynamicUpdaterHasLoginResponseReceived> LoginResponseReceived;
        public event EventHandler<DynamicUpdaterHasVersionReceived> LatestVersionReceived;

        public bool IsLoggedIn { get; private set; }
        public bool IsReadyToUse { get; private set; }

        public DynamicUpdater(string userName, string password, int version)
        {
            _userName = userName;
            _password = password;
            _version = version;
        }

        public void Connect(IPAddress endpoint, int port)
        {
            HasConnected?.Invoke(this, new DynamicUpdaterHasConnectedEventArgs());

            IsLoggedIn = !string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password);
            LoginResponseReceived?.Invoke(this, new DynamicUpdaterHasLoginResponseReceived
            {
                AccessLevelInformation = IsLoggedIn ? "Updater" : "None",
                IsLoggedIn = IsLoggedIn
            });
            if (!IsLoggedIn)
            {
                return;
            }

            LatestVersionReceived?.Invoke(this, new DynamicUpdaterHasVersionReceived { Version = _version });
            IsReadyToUse = true;
        }

        public void SendChanges<TMap, TDto>(List<TDto> changes, int version)
        {
            foreach (var change in changes)
            {
                var identifier = change.GetType().GetProperty("Identifier").GetValue(change, null);
                Console.WriteLine("SENT: {0} {1} {2} {3}", typeof(TMap).Name, typeof(TDto).Name, identifier, version);
            }
        }

        public void Dispose()
        {
            IsLoggedIn = false;
            IsReadyToUse = false;
        }
    }
}
