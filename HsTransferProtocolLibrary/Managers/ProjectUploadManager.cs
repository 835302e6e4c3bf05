namespace HsTransferProtocolLibrary.Managers
{
    public class ProjectUploadManager
    {
        /// <summary>
        /// The content types of a project upload, each tracked by ProcessorState.
        /// </summary>
        public enum TransferUpdateStateEnum
        {
            SMARTHUB,
            SCRIPTS,
            FASTLOAD,
            VARIABLES,
            STRING_VARIABLES,
            FASTLOAD_HVAC,
            CLOCK,
            BACKUP
        }
    }
}
