namespace NorviRio
{
    /// <summary>
    /// Type of a column in a query or report result.
    /// </summary>
    public enum FieldType
    {
        ftString,
        ftCharacter,
        ftBoolean,
        ftInteger,
        ftShort,
        ftFloat,
        ftCurrency,
        ftDate,
        ftTime
    }

    /// <summary>
    /// One column of a result: its name, type, size (strings only) and display label.
    /// </summary>
    public class FieldInfo
    {
        public string fieldname = "";
        public FieldType fieldtype = FieldType.ftString;
        public short size;
        public string displaylabel = "";
    }

    /// <summary>
    /// Outcome of CpNetService.TestConnection.
    /// </summary>
    public enum EError
    {
        OK = 0,
        NotSetup,
        NoConnection,
        LoginFailed,
        NoLicense,
        ServerError
    }

    /// <summary>
    /// Whether this device holds the server's mobile licence; Unknown until a test has answered.
    /// </summary>
    public enum LicenseState
    {
        Unknown = 0,
        Licensed,
        NoLicense,
        NoConnection
    }

    /// <summary>
    /// The settings CpNetService connects and logs in with.
    /// </summary>
    public interface ICPConnectSettings
    {
        string AppName { get; }
        string DeviceId { get; }
        string ServerAddress { get; }
        int ServerPort { get; }
        string DatabaseName { get; }
        string Username { get; }
        string Password { get; }
        bool IsSetup { get; }
        LicenseState MobLicenseState { get; set; }
    }
}
