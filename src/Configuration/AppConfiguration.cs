/*
 * Loads the ini file, picks a session, and reads every setting from that session's section inside
 * the constructor. A missing required value, a non-number or an unknown log level therefore stops
 * construction with AppConfigurationException. A setting given a default falls back to it when it
 * is absent or blank, while a setting read with a null default is required. One object serves all
 * six configuration interfaces. The two connection strings are built last, from the database paths
 * and credentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WelleVia.Configuration
{
    /// <summary>
    /// The settings of one session. The registry says where CRS_App_Server.ini lives (ConfigPath,
    /// else the program's folder) and which session is the default (Session, else "Default");
    /// /session=NAME picks another. Every setting is read from that session's ini section.
    /// </summary>
    public class AppConfiguration : IDatabaseConfiguration, IBlobFileConfiguration, ILoggingConfiguration,
        IHTTPConfig, IGatewayServers, IClientConfiguration
    {
        private const string CSessionArgument = "/session=";
        private const string CDefaultSession = "Default";

        private readonly IniFile iniFile;

        public AppConfiguration(RegistryAccess registryAccess, IniFile iniFile)
            : this(registryAccess, iniFile, null)
        {
        }

        public AppConfiguration(RegistryAccess registryAccess, IniFile iniFile, string session)
        {
            this.iniFile = iniFile;
            // The registry's ConfigPath names the folder that holds the ini file, and the
            // program's base directory is used when it is missing; Load throws if the file is not
            // there.
            iniFile.Load(registryAccess.GetValue("ConfigPath") ?? AppDomain.CurrentDomain.BaseDirectory);

            // The session may arrive as the raw command-line argument, so /session=Test becomes
            // Test; a value without the prefix is used as it stands.
            if (session != null && session.StartsWith(CSessionArgument))
            {
                session = session.Substring(CSessionArgument.Length);
            }
            // A blank session, including a bare /session= with nothing after it, falls back to the
            // registry's Session value and then to Default.
            Session = string.IsNullOrWhiteSpace(session) ? registryAccess.GetValue("Session") ?? CDefaultSession : session;
            // IniFile matches section names without regard to case, so test finds a [Test]
            // section.
            if (!iniFile.HasSection(Session))
            {
                throw new AppConfigurationException($"Session {Session} has no section in {IniFile.CFileName}");
            }

            // Port has no default, so it must be present and numeric.
            Port = ReadInt("Port", null);
            // Any value starting with y or Y, such as Yes or y, turns HTTPS on; anything else,
            // including the default N, leaves it off.
            UseHttps = Read("UseHttps", "N").ToUpper().StartsWith("Y");
            LogLevel = ReadLogLevel();
            TokenTimeout = ReadInt("TokenTimeout", 8);
            BlobsPath = Read("BlobsPath", "");
            // The text "a, b,,c" becomes a, b and c. Empty entries are dropped before trimming, so
            // a blank entry such as " " survives as an empty string.
            GatewayServers = Read("GatewayServers", "")
                .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => g.Trim())
                .ToList();

            // These four keys have no default and are required; a missing or blank one throws with
            // the key's name.
            SuperplusDbPath = Read("SuperplusDbPath", null);
            ClinplusDbPath = Read("ClinplusDbPath", null);
            DatabaseUser = Read("DatabaseUser", null);
            DatabasePassword = Read("DatabasePassword", null);
            // The three service ports default to 0 when absent, but a present value that is not a
            // number still throws.
            ClinicalServicePort = ReadInt("ClinicalServicePort", 0);
            CrsServicePort = ReadInt("CrsServicePort", 0);
            HiServicePort = ReadInt("HiServicePort", 0);

            // These are built last because ConnectionString reads DatabaseUser and
            // DatabasePassword, which must already be set.
            SuperplusConnectionString = ConnectionString(SuperplusDbPath);
            ClinplusConnectionString = ConnectionString(ClinplusDbPath);
        }

        public string Session { get; }
        public NLog.LogLevel LogLevel { get; }
        public int TokenTimeout { get; }
        public bool UseHttps { get; }
        public int Port { get; }
        public string BlobsPath { get; }
        public List<string> GatewayServers { get; }
        public string SuperplusConnectionString { get; }
        public string ClinplusConnectionString { get; }
        public string SuperplusDbPath { get; }
        public string ClinplusDbPath { get; }
        public string DatabaseUser { get; }
        public string DatabasePassword { get; }
        public int ClinicalServicePort { get; }
        public int CrsServicePort { get; }
        public int HiServicePort { get; }

        /// <summary>
        /// A database path names its server as Firebird does, for example
        /// localhost:/var/lib/wellevia/superplus.fdb.
        /// </summary>
        private string ConnectionString(string dbPath)
        {
            // With path P, user U and password W this yields
            // Database=P;User=U;Password=W;Dialect=3, with each value inserted as it stands.
            return $"Database={dbPath};User={DatabaseUser};Password={DatabasePassword};Dialect=3";
        }

        /// <summary>
        /// A setting without a default is required: missing or empty, it throws.
        /// </summary>
        private string Read(string key, string defaultValue)
        {
            // Whitespace-only values count as missing, so a line such as "Port=" falls back to the
            // default, or throws when there is none.
            string value = iniFile.GetValue(Session, key);
            if (string.IsNullOrWhiteSpace(value))
            {
                return defaultValue ?? throw new AppConfigurationException($"Setting {key} is missing from session {Session}");
            }
            return value;
        }

        private int ReadInt(string key, int? defaultValue)
        {
            // The int default travels as text through Read, so a missing key yields it; a null
            // default makes the key required.
            string value = Read(key, defaultValue?.ToString());
            // TryParse rejects text such as 8.5 or 80x, and the error message shows the text that
            // was found.
            if (!int.TryParse(value, out int result))
            {
                throw new AppConfigurationException($"Setting {key} of session {Session} is not a number: {value}");
            }
            return result;
        }

        private NLog.LogLevel ReadLogLevel()
        {
            try
            {
                // Info is used when LogLevel is absent. An ArgumentException from FromString is
                // rewrapped, so every configuration error reaches callers as
                // AppConfigurationException.
                return NLog.LogLevel.FromString(Read("LogLevel", "Info"));
            }
            catch (ArgumentException e)
            {
                throw new AppConfigurationException($"Setting LogLevel of session {Session} is not a log level: {e.Message}");
            }
        }
    }
}
