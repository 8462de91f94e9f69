namespace QuariNor.Properties
{
    /// <summary>
    /// The add-in's application settings, in the shape the settings designer generates.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://localhost:8787/")]
        public string lorlerixBaseUrl
        {
            get
            {
                return ((string)(this["lorlerixBaseUrl"]));
            }
            set
            {
                this["lorlerixBaseUrl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool callUpgrade
        {
            get
            {
                return ((bool)(this["callUpgrade"]));
            }
            set
            {
                this["callUpgrade"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool enableLogin
        {
            get
            {
                return ((bool)(this["enableLogin"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{\"lorlerixSettings\":[]}")]
        public string lorlerixConnectionParameters
        {
            get
            {
                return ((string)(this["lorlerixConnectionParameters"]));
            }
            set
            {
                this["lorlerixConnectionParameters"] = value;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("{\"lorlerixSettings\":[]}")]
        public string lorlerixConnectionParametersDefault
        {
            get
            {
                return ((string)(this["lorlerixConnectionParametersDefault"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1.0.0")]
        public string lorlerixVersions
        {
            get
            {
                return ((string)(this["lorlerixVersions"]));
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("[]")]
        public string accountWhiteList
        {
            get
            {
                return ((string)(this["accountWhiteList"]));
            }
            set
            {
                this["accountWhiteList"] = value;
            }
        }
    }
}
