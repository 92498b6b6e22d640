/*
 * Persisted state of the signed-in user, written to JSON by Tools.Save and restored by
 * Tools.GetToken. The serializer skips isOffline and RenewID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace MyDaltenia
{
    public class SessionInfo
    {
        public Guid Token = Guid.Empty;
        public long UserName = 0;
        public string Password = "";
        public UserInfo CurrentUser = new UserInfo();
        public List<Message> Messages = new List<Message>();
        public int NavPage = 0;
        public int PrevPage = 0;
        public bool FirstUsage = true;
        public int StateID = 0;
        public double Lat = 0;
        public double Lng = 0;
        public LiveZillaV7.LiveZillav7Client ChatClient = null;

        [JsonIgnore]
        public bool isOffline = false;

        [JsonIgnore]
        public long RenewID
        {
            // Derived from the current time, so each read can return a different value.
            get { return DateTime.Now.Ticks; }
        }
    }
}
