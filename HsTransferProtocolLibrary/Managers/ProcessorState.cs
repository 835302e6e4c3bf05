/*
 * Keeps the upload progress of one processor, identified by IP, with one ProcessorStateEnum value
 * per transfer phase, such as smarthub, variables, scripts, fastload, clock and backup. Callers
 * report progress through SetState. SetState maps a ProjectUploadManager.TransferUpdateStateEnum
 * phase to its property and passes the new value through CheckIfInError, so a phase that has
 * failed stays failed. The static using lets the file name the nested ProcessorStateEnum without
 * qualifying it.
 */
using static HsTransferProtocolLibrary.Managers.ProcessorState;

namespace HsTransferProtocolLibrary.Managers
{
    public class ProcessorState
    {
        public ProcessorState() { }

        public ProcessorState(string ip) : this()
        {
            IP = ip;
        }

        public string IP { get; set; }
        /// <summary>
        /// Each phase property starts as NOT_STARTED, because that member has the value 0, which is
        /// the enum default.
        /// </summary>
        public ProcessorStateEnum Smarthub { get; set; }
        public ProcessorStateEnum Variables { get; set; }
        public ProcessorStateEnum StringVariables { get; set; }

        public ProcessorStateEnum Scripts { get; set; }

        public ProcessorStateEnum FastLoad { get; set; }

        public ProcessorStateEnum FastLoadHVAC { get; set; }

        public ProcessorStateEnum Clock { get; set; }

        public ProcessorStateEnum Backup { get; set; }

        /// <summary>
        /// Phase values with no case fall to default and change nothing. The setters are public, so
        /// assigning a property directly skips the error check below.
        /// </summary>
        public void SetState(ProjectUploadManager.TransferUpdateStateEnum updateState, ProcessorStateEnum state)
        {
            switch (updateState)
            {
                default:
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.SMARTHUB:
                    Smarthub = CheckIfInError(Smarthub, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.SCRIPTS:
                    Scripts = CheckIfInError(Scripts, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.FASTLOAD:
                    FastLoad = CheckIfInError(FastLoad, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.VARIABLES:
                    Variables = CheckIfInError(Variables, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.STRING_VARIABLES:
                    StringVariables = CheckIfInError(StringVariables, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.FASTLOAD_HVAC:
                    FastLoadHVAC = CheckIfInError(FastLoadHVAC, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.CLOCK:
                    Clock = CheckIfInError(Clock, state);
                    break;
                case ProjectUploadManager.TransferUpdateStateEnum.BACKUP:
                    Backup = CheckIfInError(Backup, state);
                    break;
            }
        }

        /// <summary>
        /// An ERROR never gets overwritten. For example, current ERROR with new COMPLETED returns
        /// ERROR. Current RUNNING with new ERROR returns ERROR, which then sticks.
        /// </summary>
        private ProcessorStateEnum CheckIfInError(ProcessorStateEnum currentState, ProcessorStateEnum newState)
        {
            //if one of the files fails, the processor cannot be recovered
            if (currentState == ProcessorStateEnum.ERROR)
                return ProcessorStateEnum.ERROR;

            return newState;

        }
        /// <summary>
        /// The values are explicit: the progress states count up from 0, and the failed and skipped
        /// states are negative.
        /// </summary>
        public enum ProcessorStateEnum
        {
            NOT_STARTED = 0,
            RUNNING = 1,
            COMPLETED = 2,
            ERROR = -1,
            WILL_NOT_BE_TRANSFERED = -2
        }
    }
}
