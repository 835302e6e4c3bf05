using BootloaderLibrary.Network;
using BootloaderLibrary.Network.Message;
using BootloaderLibrary.Network.Response;
using System;
using System.Net;
using System.Threading;
using BootloaderLibrary.File;
using System.Collections.Concurrent;

namespace BootloaderLibrary.Manager {
    /// <summary>
    /// This class manages the bootloader and performs the update process.
    /// </summary>
    public class BootloaderManager {
        /// <summary>
        /// IProgress reporter object invoked when the state of the bootloader needs
        /// to change.  Useful for UI updates.
        /// </summary>
        private IProgress<BootloaderStatus> _progress;

        /// <summary>
        /// Bootloader manager constructor.
        /// </summary>
        public BootloaderManager() {
            _progress = new Progress<BootloaderStatus>(StatusMessageHandler);
        }

        /// <summary>
        /// Set delegate to call with updates to status.  Used for UI updates.
        /// </summary>
        public StatusUpdate StatusUpdateDelegate { get; set; }

        /// <summary>
        /// Update the processor firmware agent at the specified IP address with the 
        /// file specified.
        /// </summary>
        /// <param name="ipAddress">IP Address of the instrument agent.  Must be a valid IP address and no port should be in the string.</param>
        /// <param name="filePath">Path to the firmware file to upload.</param>
        public void UpdateProcessorFirmware(string ipAddress, string filePath) {
            IPAddress target = ValidateIPAddress(ipAddress);
            FirmwareFile file = ValidateExecutableFile(filePath);
            UDPSession networkSession = new UDPSession();
            UDPSession bootloaderSession = new UDPSession();
            networkSession.OpenSession(new IPEndPoint(target, UDPSession.SMARTHUB_PORT));
            bootloaderSession.OpenSession(new IPEndPoint(target, UDPSession.BOOTLOADER_PORT));

            Thread t = new Thread(() => { UpdateProcessorFirmwareProcess(networkSession, bootloaderSession, ref file); networkSession.CloseSession(); bootloaderSession.CloseSession(); });
            t.Start();
        }

        public void UpdateProcessorFirmwareWithPackage(string ipAddress, string packageFilePath, Guid driverGuid) {
            IPAddress target = ValidateIPAddress(ipAddress);
            UDPSession networkSession = new UDPSession();
            UDPSession bootloaderSession = new UDPSession();
            networkSession.OpenSession(new IPEndPoint(target, UDPSession.SMARTHUB_PORT));
            bootloaderSession.OpenSession(new IPEndPoint(target, UDPSession.BOOTLOADER_PORT));

            Thread t = new Thread(() => { UpdateProcessorFirmwareWithPackageProcess(networkSession, bootloaderSession, packageFilePath, driverGuid); networkSession.CloseSession(); bootloaderSession.CloseSession(); });
            t.Start();
        }

        /// <summary>
        /// Perform a processor firmware update using a package that has the specified bootloader
        /// code.
        /// 
        /// If the bootlodaer code is 5 and the guid is all zeros or empty - fail
        /// If the bootlodaer code is 14 and the guid is all zeros or empty - fail
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="packageFilePath"></param>
        /// <param name="bootloaderCode"></param>
        /// <param name="hardwareGuid"></param>
        public void UpdateProcessorFirmwareWithPackageForcedMode(string ipAddress, string packageFilePath, int bootloaderCode, Guid hardwareGuid) {
            IPAddress target = ValidateIPAddress(ipAddress);
            FirmwareFile file = ValidateExecutableFileFromPackage(packageFilePath, bootloaderCode, hardwareGuid);
            if(file == null) {
                return;
            }

            UDPSession networkSession = new UDPSession();
            UDPSession bootloaderSession = new UDPSession();
            networkSession.OpenSession(new IPEndPoint(target, UDPSession.SMARTHUB_PORT));
            bootloaderSession.OpenSession(new IPEndPoint(target, UDPSession.BOOTLOADER_PORT));

            Thread t = new Thread(() => { UpdateProcessorFirmwareProcess(networkSession, bootloaderSession, ref file); networkSession.CloseSession(); bootloaderSession.CloseSession(); });
            t.Start();
        }
        
        /// <summary>
        /// Perform the firmware update process.
        /// </summary>
        /// <param name="networkSession"></param>
        /// <param name="bootloaderSession"></param>
        /// <param name="file"></param>
        private void UpdateProcessorFirmwareProcess(UDPSession networkSession, UDPSession bootloaderSession, ref FirmwareFile file) {
            // Boot to the bootloader
            if(EnterBootUpdateMode(networkSession, bootloaderSession) == null)
                return;

            // Erase the flash memory space used for firmware
            if(SendEraseFlash(bootloaderSession) == null)
                return;

            // Transfer the firmware data file
            if(SendFirmwareData(bootloaderSession, ref file) == null)
                return;

            // Verify the firmware data
            if(SendVerifyFlash(bootloaderSession, ref file) == null)
                return;

            // Exit the bootloader and reboot the processor...
            SendExitBootloaderMessage(bootloaderSession);
        }

        /// <summary>
        /// Start a processor firmware update.
        /// </summary>
        /// <param name="networkSession"></param>
        /// <param name="bootloaderSession"></param>
        /// <param name="packageFilePath"></param>
        /// <param name="driverGuid"></param>
        private void UpdateProcessorFirmwareWithPackageProcess(UDPSession networkSession, UDPSession bootloaderSession, string packageFilePath, Guid driverGuid) {
            // Boot to the bootloader
            if(EnterBootUpdateMode(networkSession, bootloaderSession) == null)
                return;

            // Make sure that we are in the bootloader
            UDPResponseBootReadDeviceModel bootReadResponse = SendBootReadDeviceModel(bootloaderSession);
            if(bootReadResponse == null)
                return;

            // Attempt to use the processor type to find a firmware file
            FirmwareFile file;
            try {
                file = ValidateExecutableFileFromPackage(packageFilePath, bootReadResponse.BootloaderCode, driverGuid);
            } catch(Exception ex) {
                _progress.Report(new BootloaderStatus(BootloaderStatus.BootloaderStatusEnum.ERROR, ex.Message));
                return;
            }

            if(file == null)
                return;

            //Notify the status handler that a file was opened...
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.OPENED_FILE,
                file.Guid, file.bootloaderCode));

            // Erase the flash memory space used for firmware
            if(SendEraseFlash(bootloaderSession) == null)
                return;

            // Transfer the firmware data file
            if(SendFirmwareData(bootloaderSession, ref file) == null)
                return;

            // Verify the firmware data
            if(SendVerifyFlash(bootloaderSession, ref file) == null)
                return;

            // Exit the bootloader and reboot the processor...
            SendExitBootloaderMessage(bootloaderSession);
        }

        /// <summary>
        /// Issue a reboot to the processor and stop the application, placing the processor
        /// into the bootloader.
        /// </summary>
        /// <param name="networkSession">Network UDP session for sending network based messages (port 2006).</param>
        /// <param name="bootloaderSession">Network UDP session for sending bridge based messages (port 6234).</param>
        /// <returns>BootInfo response from the bootloader upon entering the bootloader.</returns>
        private UDPResponseQueryBootInfo? EnterBootUpdateMode(UDPSession networkSession, UDPSession bootloaderSession) {
            UDPMessageRebootSmarthub rebootMessage = new UDPMessageRebootSmarthub();

            UDPMessageQueryBootInfo queryBootInfo = new UDPMessageQueryBootInfo();

            //Notify the status change handler that the bootloader is rebooting the smarthub.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.REBOOTING_PROCESSOR));

            // Send a reboot command - does not expect a response
            networkSession.SendMessage(rebootMessage, true);

            //Notify the status change handler that the bootloader is entering the bootloader.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.ENTERING_BOOTLOADER));

            UDPResponseQueryBootInfo queryBootResponse = (UDPResponseQueryBootInfo?) bootloaderSession.SendMessage(queryBootInfo, false);
            if(queryBootResponse == null) {

                _progress.Report(new BootloaderStatus(
                    BootloaderStatus.BootloaderStatusEnum.ERROR,
                    "Error entering bootloader mode.  Response message not received."));
                return queryBootResponse;
            }

            //Notify the status change handler that the bootloader is entering the bootloader.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.BOOTLOADER_MODE));

            return queryBootResponse;
        }

        /// <summary>
        /// Send a Read Device Model message to the bootloader.  Returns the processor type as
        /// a response.
        /// </summary>
        /// <param name="udpSession"></param>
        /// <returns>UDPResponseBootReadDeviceModel</returns>
        private UDPResponseBootReadDeviceModel? SendBootReadDeviceModel(UDPSession udpSession) {
            UDPMessageBootReadDeviceModel udpMessageBootReadDeviceModel = new UDPMessageBootReadDeviceModel();

            //Notify the status change handler that the bootloader is reading the device model from the bootloader.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.READING_MODEL));

            UDPResponseBootReadDeviceModel? udpResponseBootReadDeviceModel = (UDPResponseBootReadDeviceModel?) udpSession.SendMessage(udpMessageBootReadDeviceModel, false);
            if(udpResponseBootReadDeviceModel == null) {
                _progress.Report(new BootloaderStatus(
                    BootloaderStatus.BootloaderStatusEnum.ERROR,
                    "Error reading device model from the bootloader.  Response message not received."));

                return udpResponseBootReadDeviceModel;
            }

            //Notify the status change handler that the bootloader is done reading the
            //device model from the bootloader.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.MODEL_READ));

            return udpResponseBootReadDeviceModel;
        }

        /// <summary>
        /// Erase the firmware storage flash memory space.
        /// </summary>
        /// <param name="udpSession"></param>
        /// <returns>UDPResponseBootEraseFlash</returns>
        private UDPResponseBootEraseFlash? SendEraseFlash(UDPSession udpSession) {
            UDPMessageBootEraseFlash udpMessageBootEraseFlash = new UDPMessageBootEraseFlash();

            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.ERASING_FLASH));

            UDPResponseBootEraseFlash? udpResponseBootEraseFlash = (UDPResponseBootEraseFlash?) udpSession.SendMessage(udpMessageBootEraseFlash, false);
            if(udpResponseBootEraseFlash == null) {
                _progress.Report(new BootloaderStatus(
                    BootloaderStatus.BootloaderStatusEnum.ERROR,
                    "Error erasing flash.  Response message not received."));

                return udpResponseBootEraseFlash;
            }

            //Notify the status change handler that the bootloader is done erasing the flash.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.FLASH_ERASED));

            return udpResponseBootEraseFlash;
        }

        /// <summary>
        /// Send firmware data to the bootloader to be stored in new erased flash.
        /// </summary>
        /// <param name="udpSession"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private UDPResponseBootSendFirmwareData? SendFirmwareData(UDPSession udpSession, ref FirmwareFile file) {
            UDPMessageBootSendFirmwareData udpMessageBootSendFirmwareData = new UDPMessageBootSendFirmwareData();
            udpMessageBootSendFirmwareData.File = file;
            udpMessageBootSendFirmwareData.Progress = _progress;

            //Notify the status change handler that the bootloader is transfering the firmware.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.TRANSFERING_FIRMWARE));

            UDPResponseBootSendFirmwareData? udpResponseBootSendFirmwareData = (UDPResponseBootSendFirmwareData?) udpSession.SendMessage(udpMessageBootSendFirmwareData, false);
            if(udpResponseBootSendFirmwareData == null) {
                _progress.Report(new BootloaderStatus(
                    BootloaderStatus.BootloaderStatusEnum.ERROR,
                    "Error transferring firmware to flash.  Response message not received."));

                return udpResponseBootSendFirmwareData;
            }

            //Notify the status change handler that the bootloader is done transfering firmware
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.TRANSFER_COMPLETE));

            return udpResponseBootSendFirmwareData;
        }

        /// <summary>
        /// Verify the firmware stored in flash memory.
        /// </summary>
        /// <param name="udpSession"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        private UDPResponseBootVerifyFlash? SendVerifyFlash(UDPSession udpSession, ref FirmwareFile file) {
            //Notify the status change handler that the bootloader is verifying the firmware.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.VERIFYING_FIRMWARE));

            UDPMessageBootVerifyFlash udpMessageBootVerifyFlash = new UDPMessageBootVerifyFlash();
            udpMessageBootVerifyFlash.FileStartAddress = file.StartAddress;
            udpMessageBootVerifyFlash.FileLenght = file.Lenght;
            udpMessageBootVerifyFlash.FileCRC = file.FileCrc;

            //Send the verify request, expecting a response
            UDPResponseBootVerifyFlash? udpResponseBootVerifyFlash = (UDPResponseBootVerifyFlash?) udpSession.SendMessage(udpMessageBootVerifyFlash, false);
            if(udpResponseBootVerifyFlash == null) {
                _progress.Report(new BootloaderStatus(
                    BootloaderStatus.BootloaderStatusEnum.ERROR,
                    "Error verifying firmware flash.  Response message not received."));
                return null;
            }

            if(udpResponseBootVerifyFlash.CRC != file.FileCrc) {
                _progress.Report(new BootloaderStatus(
                   BootloaderStatus.BootloaderStatusEnum.ERROR,
                   "Calculated CRC of the downloaded and file CRC do not match."));
                return null;
            }

            //Notify the status change handler that the bootloader is done verifying the firmware.
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.FIRMWARE_VERIFIED));

            return udpResponseBootVerifyFlash;
        }

        /// <summary>
        /// Exits the bootloader and issues a reboot.
        /// </summary>
        /// <param name="udpSession"></param>
        private void SendExitBootloaderMessage(UDPSession udpSession) {
            //Notify the status change handler that the bootloader is exiting and rebooting
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.EXITING_BOOTLOADER_REBOOTING));

            UDPMessageBootExitBootloader bootloaderExit = new UDPMessageBootExitBootloader();
            udpSession.SendMessage(bootloaderExit, false);

            //Notify the status change handler that the bootloader has completed its task
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.COMPLETE));
        }

        /// <summary>
        /// Validate and convert the string to an IP address or throw an exception
        /// if the string is invalid.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns>IP Address</returns>
        private IPAddress ValidateIPAddress(string ipAddress) {
            if(ipAddress.CheckIfValidIPAddress()) {
                return IPAddress.Parse(ipAddress);
            } else {
              throw new Exception("Specified IP address is invalid.");
            }
        }

        /// <summary>
        /// Validate and convert the string to a firmware file or throw an exception
        /// if the string is invalid.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        private FirmwareFile ValidateExecutableFile(string filePath) {
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.VALIDATING_FIRMWARE_FILE));

            HexFileLoader loader = new HexFileLoader();

            FirmwareFile file = loader.OpenFile(filePath);
            if(file == null) {
                throw new Exception("Failed to validate firmware file.");
            }

            return file;
        }

        /// <summary>
        /// Validate and convert the string to a firmware file or throw an exception
        /// if the file path is invalid or no firmware matches the bootloader code.
        /// </summary>
        /// <param name="filePath">The file path to the firmware release package.</param>
        /// <param name="bootloaderCode">The bootloader code to search for in the package.</param>
        /// <param name="guid">The hardware guid to search for in the package.</param>
        /// <returns>FirmwareFile of the package filtered by the bootloader code and guid.</returns>
        private FirmwareFile ValidateExecutableFileFromPackage(string filePath, int bootloaderCode, Guid guid) {
            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.VALIDATING_FIRMWARE_FILE));

            HexFileLoader loader = new HexFileLoader();
            if(bootloaderCode == 14 && guid == System.Guid.Empty) {
                _progress.Report(new BootloaderStatus(BootloaderStatus.BootloaderStatusEnum.ERROR, $"Update firmware: Invalid configuration for bootloader code {bootloaderCode}"));
                return null;
            }
            if(bootloaderCode == 5 && guid == System.Guid.Empty) {
                _progress.Report(new BootloaderStatus(BootloaderStatus.BootloaderStatusEnum.ERROR, $"Update firmware: Invalid configuration for bootloader code {bootloaderCode}"));
                return null;
            }

            if(bootloaderCode == 5 && guid.Equals(System.Guid.Parse("BFA2C288-9FA7-42ED-904F-C9535991D07B"))) {
                bootloaderCode = 12;
            }
            if(bootloaderCode == 5 && guid.Equals(System.Guid.Parse("88A3C3A8-909E-407B-AED7-3F0C93FD51EB"))) {
                bootloaderCode = 14;
            }
            if(bootloaderCode == 5 && guid.Equals(System.Guid.Parse("6F320318-B798-462D-A417-B4F35DB117E2"))) {
                bootloaderCode = 14;
            }

            FirmwareFile file = loader.OpenFileFromPackage(filePath, bootloaderCode, guid);
            if(file == null) {
                throw new Exception($"The release package does not contain a valid firmware update for {bootloaderCode}.");
            }

            _progress.Report(new BootloaderStatus(
                BootloaderStatus.BootloaderStatusEnum.OPENED_FILE,
                file.Guid, file.bootloaderCode));

            return file;
        }

        /// <summary>
        /// Invoke the delegate with the specified status message string.
        /// </summary>
        /// <param name="status">BootloaderStatus object to deliver with the message.</param>
        private void StatusMessageHandler(BootloaderStatus status) {
            if(StatusUpdateDelegate != null) {
                StatusUpdateDelegate(status);
            }
        }

        /// <summary>
        /// Delegate defination to invoke when the status changes.
        /// </summary>
        /// <param name="status"></param>
        public delegate void StatusUpdate(BootloaderStatus status);
    }
}
