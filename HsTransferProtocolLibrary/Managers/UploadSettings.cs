/*
 * Holds the options and metadata for one upload: the fastload and backup flags, the compiled file
 * path, the machine, user and client it came from, and the project schema version. The string
 * properties never return null; an unset or null value reads back as an empty string.
 */
namespace HsTransferProtocolLibrary.Managers
{
    public class UploadSettings
    {
        private string? compilePath;
        private DateTime? lastUpload;
        private string? machineName;
        private string? userName;
        private string? client;

        public bool FastLoad { get; set; }

        public bool ProjectBackUp { get; set; }

        public string CompiledFilePath
        {
            get { return compilePath == null ? "" : compilePath; }
            set { compilePath = value; }
        }

        public DateTime LastUpload
        {
            // An unset value returns the current time on every read, so two reads can differ.
            get { return lastUpload ?? DateTime.Now; }
            set { lastUpload = value; }
        }

        public string MachineName
        {
            get { return machineName == null ? "" : machineName; }
            set { machineName = value; }
        }

        public string UserName
        {
            get { return userName == null ? "" : userName; }
            set { userName = value; }
        }

        public string Client
        {
            get { return client == null ? "" : client; }
            set { client = value; }
        }

        public int ProjectSchemaVersion { get; set; }
    }
}
