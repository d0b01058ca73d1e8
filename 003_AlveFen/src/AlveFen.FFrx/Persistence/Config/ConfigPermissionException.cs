using System;

namespace AlveFen.FFrx.Persistence.Config
{
    /// <summary>
    /// Die Konfiguration darf mit der verlangten Berechtigung nicht gelesen oder geschrieben werden
    /// </summary>
    public class ConfigPermissionException : Exception
    {
        /// <summary>
        /// XmlConfig throws this when writing or deleting without ReadWrite permission.
        /// </summary>
        public ConfigPermissionException(string message)
            : base(message)
        {
        }
    }
}
