using HsTransferProtocolLibrary.Parsers;
using HsTransferProtocolLibrary.Resources.Localization;
using System;
using System.Net;
using System.Net.Sockets;
using System.Resources;

namespace HsTransferProtocolLibrary.Packages
{
	public class FastLoadHVACPackge : Protocols.Upload
	{
        private static ResourceManager resourceManager = FastLoadPackgeStrings.ResourceManager;
        private HVACFastLoaderParser hvac;
        int ImageIdx = 0;
        int stateTx = 0;
        /// <summary>
        /// With no input, a placeholder parser is built with an empty buffer and one block. The
        /// buffer is then replaced by 4096 zero bytes, which is exactly one block.
        /// </summary>
        public FastLoadHVACPackge(string hvacFastLoader, ref UdpClient udpSocket, IPAddress ipAddress, bool writeToFile)
            : base(ref udpSocket, ipAddress, writeToFile)
        {
            if (hvacFastLoader == null)
            {
                hvac = new HVACFastLoaderParser("{\"FileDataBuff\": \"\",\"TotalBlocos\": 1,\"IpAddress\": \"0.0.0.0\",\"Port\": 2006,\"DriverGuid\": null}");

                hvac.FileDataBuff = new byte[4096];
                for (int i = 0; i < hvac.FileDataBuff.Length; i++)
                {
                    hvac.FileDataBuff[i] = 0;
                }
            }
            else
                hvac = new HVACFastLoaderParser(hvacFastLoader);

            // The HVAC image is sent with the SMARTHUB data type.
            DataType = SendDataType.SMARTHUB;                        
        }

        public override void Start(int blockIdx)
        {
            BlockIdx = blockIdx;

            // The range of blocks sent is the starting block plus the block count from the JSON.
            // LoadNextDataBlockId uses this range to decide when to stop.
            ucHSBlocoInicio = BlockIdx;
            ucHSBlocosEnvio = hvac.TotalBlocos;

            ImageIdx = 0;

            StartUpload();
        }

        /// <summary>
        /// This fills the first 4096-byte block. ImageIdx never reads past FASTLOAD_IMAGE_SIZE bytes
        /// or past the end of the buffer. Slots left unfilled keep their old contents, unlike in
        /// LoadNextDataBlockId, which pads with 0xFF.
        /// </summary>
        public void StartUpload()
        {
            /* Update the buffer with the current block */
            for (int i = 0; i < 4096; i++)
            {
                if (ImageIdx < Defines.FASTLOAD_IMAGE_SIZE && ImageIdx < hvac.FileDataBuff.Length)
                {
                    TxDataBlock[i] = hvac.FileDataBuff[ImageIdx++];
                }
            }

            DataPos = 0;
            stateTx = 1;
            // A block goes out as eight 512-byte chunks. This sends chunk 0, and stateTx tracks
            // the next chunk to send.
            SendSmartData(0, 512);
        }

        public override void SendNextUploadData()
        {
            // Chunks 1 through 7 are sent here, at offsets 512 to 3584. Once all 4096 bytes have
            // gone out, command 1 follows for the block.
            if (stateTx < 8)
            {
                SendSmartData(stateTx * 512, 512);
                stateTx++;
            }
            else
            {
                SendCommand(1, BlockIdx);
                stateTx = 0;
            }
        }

        public override void LoadNextDataBlockId()
        {
            // The block index advances while the next block is below the starting block plus the
            // count. Otherwise command 4 is sent.
            if (BlockIdx + 1 < ucHSBlocoInicio + ucHSBlocosEnvio)
            {
                BlockIdx++;
                
                /* Update the Buffer with the correct data */
                for (int i = 0; i < 4096; i++)
                {

                    if (ImageIdx < Defines.FASTLOAD_IMAGE_SIZE && ImageIdx < hvac.FileDataBuff.Length)
                    {
                        TxDataBlock[i] = hvac.FileDataBuff[ImageIdx++];
                    }
                    else
                    {
                        // Bytes past the end of the image are padded with 0xFF.
                        TxDataBlock[i] = 0xFF;
                    }
                }

                DataPos = 0;
                stateTx = 1;
                SendSmartData(0, 512);
            }
            else
            {
                SendCommand(4, BlockIdx);
            }
        }

        public override void ReSendBlock()
        {
            // This sets the flag before the base resend.
            blcrcv = true;
            base.ReSendBlock();
        }
    }
}
