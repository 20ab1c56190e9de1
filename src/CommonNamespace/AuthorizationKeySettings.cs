using System;

namespace CommonNamespace
{
    /// <summary>
    /// Where the authorization server is and whether a server key may be used
    /// (Settings\Params\AuthorizationServerKey.txt). UseServerKey above 0 enables the server key;
    /// the default is 0, so only USB access keys are tried until the file is edited.
    /// </summary>
    public class AuthorizationKeySettings
    {
        private string _ipAddress;
        private int _ipPort;
        private int _useServerKey;

        public string IpAddress { get { return _ipAddress; } set { _ipAddress = value; } }
        public int IpPort { get { return _ipPort; } set { _ipPort = value; } }
        public int UseServerKey { get { return _useServerKey; } set { _useServerKey = value; } }

        public AuthorizationKeySettings()
        {
            // default values
            _ipAddress = AutorizationClass.AnonimousAuthIPAddr;
            _ipPort = AutorizationClass.AnonimousAuthIPPortCommon;
            _useServerKey = 0;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be read.
        /// </summary>
        public static AuthorizationKeySettings Load(string filename)
        {
            return Serializer.Load(typeof(AuthorizationKeySettings), filename) as AuthorizationKeySettings;
        }

        public bool Save(string filename)
        {
            return Serializer.Save(this, filename);
        }
    }
}
