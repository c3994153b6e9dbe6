namespace ProFit.Host.PatientBase.Properties
{
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.10.0.0")]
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
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLoggedCloudEmailAddress
        {
            get
            {
                return ((string)(this["LastLoggedCloudEmailAddress"]));
            }
            set
            {
                this["LastLoggedCloudEmailAddress"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("false")]
        public bool IsAutomaticTelehearLoginEnabled
        {
            get
            {
                return ((bool)(this["IsAutomaticTelehearLoginEnabled"]));
            }
            set
            {
                this["IsAutomaticTelehearLoginEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool IsCloudRemoteCareViewExpanded
        {
            get
            {
                return ((bool)(this["IsCloudRemoteCareViewExpanded"]));
            }
            set
            {
                this["IsCloudRemoteCareViewExpanded"] = value;
            }
        }
    }
}
