/*
 * Declares the fastload recording calls: starting a load, opening device records and recording raw
 * call bytes.
 */
namespace HsTransferProtocolLibrary.Packages
{
    interface IFastLoad
    {

        public void StartFastLoad();

        public void StartDeviceRecord(int addr, int devModel, String name, string extname);

        public void RecordDeviceCall(int addr, byte[] call, int length);
    }
}
