/*
 * Handles the reply to the erase-flash packet by running the base handling and reading the first
 * byte only when the reply holds at least three bytes.
 */
using BootloaderLibrary.Manager;

namespace BootloaderLibrary.Network.Response
{
    public class UDPResponseBootEraseFlash : UDPResponse
    {
        public UDPResponseBootEraseFlash() : base()
        {
        }

        public override void ProcessData(byte[] data)
        {
            base.ProcessData(data);

            // A null data array throws here, because Length is read without a null check.
            if (data.Length >= 3)
            {
                byte status = data[0];
            }
        }
    }
}
