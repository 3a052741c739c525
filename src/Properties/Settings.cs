/*
 * Stores the plug-in's connection details and two numbers, X and Y, per user through
 * ApplicationSettingsBase. Each property reads and writes the setting named like itself.
 */
using System.Configuration;

namespace Resto.Front.Api.MiveVia.Properties
{
    /// <summary>
    /// The plug-in's user-scoped settings; Save writes them to the user's config file.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so that access to its values is locked, and every caller
        /// shares this one Default.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("")]
        public string Department { get => (string)this[nameof(Department)]; set => this[nameof(Department)] = value; }

        /// <summary>
        /// The default address has no trailing slash; NewOlap appends paths that begin with '/' to
        /// it.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("http://localhost:8080/resto")]
        public string Server { get => (string)this[nameof(Server)]; set => this[nameof(Server)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Login { get => (string)this[nameof(Login)]; set => this[nameof(Login)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PasswordHash { get => (string)this[nameof(PasswordHash)]; set => this[nameof(PasswordHash)] = value; }

        /// <summary>
        /// The default texts "0" are converted to double by the settings infrastructure when first
        /// read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")]
        public double X { get => (double)this[nameof(X)]; set => this[nameof(X)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public double Y { get => (double)this[nameof(Y)]; set => this[nameof(Y)] = value; }
    }
}
