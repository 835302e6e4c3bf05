/*
 * Describes one progress report from the bootloader process as a status, a message, a number and a
 * Guid. Every value is set only by the constructors, so an instance does not change after it is
 * built. The base constructor stores the status, which also fixes the step number, and then loads
 * a default message by using the status name as a resource key. The other constructors chain to it
 * and then replace the message or add a Guid and value. For example, TRANSFERING_PERCENTAGE gives
 * step 4 of the 6 in TotalSteps.
 */
using BootloaderLibrary.Network.Response;
using System;
using System.Text;

namespace BootloaderLibrary.Manager
{
    public class BootloaderStatus
    {
        /// <summary>
        /// The numbers are spaced apart and do not follow step order. READING_MODEL (75) maps to
        /// step 2 while ERASING_FLASH (60) maps to step 3, so step ordering must come from
        /// CurrentStep and not from comparing these values.
        /// </summary>
        public enum BootloaderStatusEnum
        {
            ERROR = -1,
            NOT_SET = 0,
            COMPLETE = 10,
            VALIDATING_FIRMWARE_FILE = 20,
            REBOOTING_PROCESSOR = 30,
            ENTERING_BOOTLOADER = 40,
            BOOTLOADER_MODE = 50,
            ERASING_FLASH = 60,
            FLASH_ERASED = 70,
            READING_MODEL = 75,
            MODEL_READ = 76,
            OPENED_FILE = 78,
            TRANSFERING_FIRMWARE = 80,
            TRANSFERING_PERCENTAGE = 85,
            TRANSFER_COMPLETE = 90,
            VERIFYING_FIRMWARE = 100,
            FIRMWARE_VERIFIED = 110,
            EXITING_BOOTLOADER_REBOOTING = 120,
            WAITING_REBOOT = 130,
        }

        /// <summary>
        /// NOT_SET with step 0 is the state until SetStatus runs in the constructor.
        /// </summary>
        private BootloaderStatusEnum mStatus = BootloaderStatusEnum.NOT_SET;
        private int mValue = 0;
        private int mCurrentStep = 0;
        private string mMessage = String.Empty;
        /// <summary>
        /// Fixed at 6 because SetTotalSteps is never called. This matches the highest step that
        /// SetStatus assigns.
        /// </summary>
        private int mTotalSteps = 6;
        private Guid mGuid = Guid.Empty;

        public BootloaderStatus(BootloaderStatusEnum status)
        {
            SetStatus(status);

            //sett en default message
            string message = ResourceStrings.GetResourceManager().GetString(status.ToString());
            // A missing key falls back to an empty string, so Message is never left null by this
            // constructor.
            if (message != null)
            {
                SetMessage(message);
            }
            else
            {
                SetMessage(String.Empty);
            }
        }
        /// <summary>
        /// This runs after the default-message constructor, so the given message replaces the
        /// resource text. A null here makes Message null.
        /// </summary>
        public BootloaderStatus(BootloaderStatusEnum status, string message) : this(status)
        {
            SetMessage(message);
        }

        /// <summary>
        /// The message stays the default resource text. Only the Guid and value are added.
        /// </summary>
        public BootloaderStatus(BootloaderStatusEnum status, Guid guid, int value) : this(status)
        {
            SetGuid(guid);
            SetValue(value);
        }

        public BootloaderStatus(BootloaderStatusEnum status, string message, int value) : this(status, message)
        {
            SetValue(value);
        }

        public BootloaderStatusEnum Status { get => mStatus; }

        /// <summary>
        /// Statuses with no case, such as VALIDATING_FIRMWARE_FILE, leave mCurrentStep at its
        /// starting 0.
        /// </summary>
        private void SetStatus(BootloaderStatusEnum value)
        {
            mStatus = value;
            switch (mStatus)
            {
                case BootloaderStatusEnum.ERROR:
                case BootloaderStatusEnum.NOT_SET:
                    SetCurrentStep(0);
                    break;

                // COMPLETE shares step 5 with verification and is lower than the exit and reboot
                // statuses at step 6, so a finished process does not show the highest step.
                case BootloaderStatusEnum.COMPLETE:
                    SetCurrentStep(5);
                    break;

                case BootloaderStatusEnum.REBOOTING_PROCESSOR:
                case BootloaderStatusEnum.ENTERING_BOOTLOADER:
                case BootloaderStatusEnum.BOOTLOADER_MODE:
                    SetCurrentStep(1);
                    break;

                case BootloaderStatusEnum.ERASING_FLASH:
                case BootloaderStatusEnum.FLASH_ERASED:
                    SetCurrentStep(3);
                    break;

                case BootloaderStatusEnum.READING_MODEL:
                case BootloaderStatusEnum.MODEL_READ:
                case BootloaderStatusEnum.OPENED_FILE:
                    SetCurrentStep(2);
                    break;

                case BootloaderStatusEnum.TRANSFERING_FIRMWARE:
                case BootloaderStatusEnum.TRANSFERING_PERCENTAGE:
                case BootloaderStatusEnum.TRANSFER_COMPLETE:
                    SetCurrentStep(4);
                    break;

                case BootloaderStatusEnum.VERIFYING_FIRMWARE:
                case BootloaderStatusEnum.FIRMWARE_VERIFIED:
                    SetCurrentStep(5);
                    break;

                case BootloaderStatusEnum.EXITING_BOOTLOADER_REBOOTING:
                case BootloaderStatusEnum.WAITING_REBOOT:
                    SetCurrentStep(6);
                    break;
            }
        }

        public string Message { get => mMessage; }

        private void SetMessage(string value)
        {
            mMessage = value;
        }
        public int Value { get => mValue; }

        private void SetValue(int value)
        {
            mValue = value;
        }
        public int TotalSteps { get => mTotalSteps; }

        private void SetTotalSteps(int value)
        {
            mTotalSteps = value;
        }

        public int CurrentStep { get => mCurrentStep; }

        private void SetCurrentStep(int value)
        {
            mCurrentStep = value;
        }

        public Guid Guid { get => mGuid; }

        private void SetGuid(Guid value)
        {
            mGuid = value;
        }        
    }
}
