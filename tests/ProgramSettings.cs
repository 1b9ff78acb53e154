using System.Configuration;

using MelvaVik.Properties;

namespace MelvaVik.Tests
{
    /// <summary>
    /// Mono's settings provider reads the entry assembly's .config, and in the test's AppDomain
    /// there is no entry assembly, so the program's settings are copied from this assembly's
    /// .config, which is src/App.config.
    /// </summary>
    internal static class ProgramSettings
    {
        public static void Load()
        {
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/MelvaVik.Properties.Settings");
            foreach (SettingElement setting in section.Settings)
                Settings.Default[setting.Name] = setting.Value.ValueXml.InnerText;
        }
    }
}
