/*
 * Plain data holders with no behaviour: event arguments carrying a session id, user details and
 * options, and a record of application, device and version fields.
 */
using Bravatec.Xamarin.Forms;
using System;

namespace Bravatec.Xamarin.Shell
{
    public class LoginSuccessfulEventArgs : EventArgs
    {
        public string SessionId { get; set; }
        public MultiUserExtended MultiUserInfo { get; set; }

        /// <summary>
        /// Fully qualified because the `System` using brings in `System.Single`, which would
        /// otherwise make the bare name `Single` ambiguous.
        /// </summary>
        public Bravatec.Xamarin.Forms.Single SingleUserInfo { get; set; }
        public Options options { get; set; }
    }

    public class AppSession {
        
        public int ApplicationId { get; set; }
        public string DeviceType { get; set; }
        public string DeviceIdentifier { get; set; }
        public string Version { get; set; }
        public bool App { get; set; }

    }
}
