/*
 * Exposes user-scoped settings for posting events through the shared Default instance: a target
 * URL defaulting to a local port-3000 address, and a user name and password defaulting to empty.
 */
using System.Configuration;

namespace NodeEventLogReader.Properties
{
    class Settings : ApplicationSettingsBase
    {
        public static readonly Settings Default = new Settings();

        [UserScopedSetting, DefaultSettingValue("http://localhost:3000/")]
        public string NodeURL
        {
            get { return (string)this["NodeURL"]; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NodeUser
        {
            get { return (string)this["NodeUser"]; }
        }

        [UserScopedSetting, DefaultSettingValue("")]
        public string NodePassword
        {
            get { return (string)this["NodePassword"]; }
        }
    }
}
