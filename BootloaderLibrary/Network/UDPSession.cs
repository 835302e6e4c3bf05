using BootloaderLibrary.Network.Message;
using BootloaderLibrary.Network.Response;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BootloaderLibrary.Network
{
    /// <summary>
    /// One UDP conversation with a single device endpoint. Each send starts its own receiver thread
    /// and waits for the reply.
    /// </summary>
    public class UDPSession
    {
        private UdpClient _udpClient;
        private bool _sessionOpen;
        private IPEndPoint _ipEndPoint;
        private Thread _sendMessageThread;

        public const int SMARTHUB_PORT = 2006;
        public const int BOOTLOADER_PORT = 6234;

        public UDPSession()
        {
        }

        /// <summary>
        /// Opens a UDP session to the specified IP address
        /// </summary>
        /// <param name="ipEndPoint">The IP end point</param>
        public void OpenSession(IPEndPoint ipEndPoint)
        {
            // Check if session is already open
            if (_sessionOpen)
            {
                // A second open is ignored, so the first endpoint stays in use until the session
                // is closed.
                return;
            }
            _sessionOpen = true;
            _ipEndPoint = ipEndPoint;
            // Create UDP client and settings
            _udpClient = new UdpClient();
            // Sharing is allowed so another socket can bind to the same local address.
            _udpClient.Client.ExclusiveAddressUse = false;
            _udpClient.Client.ReceiveBufferSize = 1024 * 16;
            _udpClient.Client.ReceiveTimeout = 5000;
            _udpClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
            _udpClient.EnableBroadcast = false;
            _udpClient.DontFragment = false;
            _udpClient.Ttl = 5;
            // Connect fixes the remote endpoint, so later Send calls need no address and only
            // datagrams from that endpoint are received.
            _udpClient.Connect(ipEndPoint);
        }

        /// <summary>
        /// Closes the UDP session once a message sent without blocking has ended
        /// </summary>
        public void CloseSession()
        {
            _sendMessageThread?.Join();
            _udpClient.Close();
            _sessionOpen = false;
        }

        /// <summary>
        /// Sends a message to the current end point
        /// If nonBlocking is true it will create a non blocking thread for sending the data
        /// Note that non-blocking is not normally required, and from experience can slow things down, i.e. try blocking first.
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="nonBlocking">Asynchronous or not</param>
        /// <returns>A UDP response object</returns>
        public UDPResponse SendMessage(UDPMessage message, bool nonBlocking = false)
        {
            if (message == null)
            {
                return default(UDPResponse);
            }
            if (nonBlocking)
            {
                // The message is sent on a separate thread, so the caller never gets a reply and
                // always receives null.
                _sendMessageThread = new Thread(() => SendMessageThread(message));
                _sendMessageThread.Start();
                return default(UDPResponse);
            }
            else
            {
                return SendMessageThread(message);
            }
        }

        private UDPResponse SendMessageThread(UDPMessage message)
        {
            UDPResponse udpResponse = null;
            byte[] dataBlock = null;
            byte[] receivedData = null;

            // Create a receive buffer ready to receive data
            SemaphoreSlim receiveDataEvent = new SemaphoreSlim(0, 1);
            SemaphoreSlim sendDataEvent = new SemaphoreSlim(0, 1);
            // Create a receive data thread
            _udpClient.Client.ReceiveTimeout = message.Timeout;
            // The two semaphores, each with a maximum count of one, coordinate with the receiver:
            // receiveDataEvent lets it start receiving, and sendDataEvent tells this loop that a
            // receive has finished or timed out.
            ReceiveDataThread receiveDataThread = new ReceiveDataThread(_ipEndPoint, this, ref receiveDataEvent, ref sendDataEvent);
            receiveDataThread.Start(_udpClient);
            // Loop until data is returned or retry count is reached
            while (message.RetryCount < message.MaxRetries && receivedData == null)
            {
                // Signal receive data thread to start receiving data
                receiveDataEvent.Release();
                // Only get the next data block if one hasn't already been provided, this allows for retries
                if (dataBlock == null)
                {
                    // On a retry the same block is sent again because dataBlock is kept. It is
                    // cleared only when the message moves on to its next query.
                    dataBlock = message.GetNextDataBlock();
                } // Wait in 1ms steps until the receiver thread has started receiving
                while (receiveDataEvent.CurrentCount > 0) Thread.Sleep(1);
                // Update the timeout
                _udpClient.Client.ReceiveTimeout = message.Timeout;
                // Wait for send to complete
                if (sendDataEvent.CurrentCount > 0)
                {
                    sendDataEvent.Wait();
                }
                // Request the data synchronously
                _udpClient.Send(dataBlock, dataBlock.Length);
                // Blocks until the receiver reports either data or an error or timeout.
                sendDataEvent.Wait();
                if (receiveDataThread.Error || receiveDataThread.ResponseBuffer == null)
                {
                    // A failed attempt uses up one retry. When RetryCount reaches MaxRetries, the
                    // loop ends and udpResponse may still be null.
                    message.RetryCount++;
                }
                if (receiveDataThread.ResponseBuffer != null)
                {
                    receivedData = receiveDataThread.ResponseBuffer;
                    // Any successful reply resets the retry budget, so each block gets the full
                    // number of retries.
                    message.RetryCount = 0;
                    if (udpResponse == null)
                    {
                        // The response type is picked once per send from the type of the message,
                        // and later blocks feed into the same response object.
                        udpResponse = GetResponseMessageFromQuery(message);
                    }

                    udpResponse.ProcessData(receivedData);
                    // Both the response and the message may advance to a further query through the
                    // ref argument. The exchange stops only when neither has one left.
                    if (!udpResponse.HasNextQuery(ref message) && !message.HasNextQuery(ref message))
                    {
                        break;
                    }
                    else if (message.HasNextQuery(ref message))
                    {
                        receivedData = null;
                        dataBlock = null;
                    }
                }
            }
            // The receiver thread is stopped on every exit path of the loop, both on success and
            // when retries run out.
            receiveDataThread.Stop();
            return udpResponse;
        }
        /// <summary>
        /// Maps each message type to the reply class that decodes it. A reboot message is answered
        /// with a boot-info reply. A message type not listed here yields null.
        /// </summary>
        private UDPResponse GetResponseMessageFromQuery(UDPMessage queryMessage)
        {
            UDPResponse udpResponse = null;
            if (queryMessage is UDPMessageBootSendFirmwareData)
            {
                udpResponse = new UDPResponseBootSendFirmwareData();
            }
            else if (queryMessage is UDPMessageQuerySmarthubModel)
            {
                udpResponse = new UDPResponseQuerySmarthubModel();
            }
            else if (queryMessage is UDPMessageQueryBootInfo)
            {
                udpResponse = new UDPResponseQueryBootInfo();
            }
            else if (queryMessage is UDPMessageRebootSmarthub)
            {
                udpResponse = new UDPResponseQueryBootInfo();
            }
            else if (queryMessage is UDPMessageBootExitBootloader)
            {
                udpResponse = new UDPResponseBootExitBootloader();
            }
            else if (queryMessage is UDPMessageBootEraseFlash)
            {
                udpResponse = new UDPResponseBootEraseFlash();
            }
            else if (queryMessage is UDPMessageBootVerifyFlash)
            {
                udpResponse = new UDPResponseBootVerifyFlash();
            }
            else if (queryMessage is UDPMessageBootReadDeviceModel)
            {
                udpResponse = new UDPResponseBootReadDeviceModel();
            }
            return udpResponse;

        }
    }
}
