using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BootloaderLibrary.Network
{
    public class ReceiveDataThread
    {
        private UdpClient mUDPSocket;
        private IPEndPoint mIPEndpoint;
        private UDPSession mSession;
        private SemaphoreSlim mSendSemaphore;
        private SemaphoreSlim mReceiveSemaphore;
        private bool mRunning = false;
        private bool mError = false;
        private byte[] mResponseBuffer;

        /// <summary>
        /// The two semaphores are shared with the sender: sendSemaphore allows one receive, and
        /// receiveSemaphore signals that a response or an error is ready.
        /// </summary>
        public ReceiveDataThread(IPEndPoint ipEndPoint, UDPSession session, ref SemaphoreSlim sendSemaphore, ref SemaphoreSlim receiveSemaphore)
        {
            mIPEndpoint = ipEndPoint;
            mSession = session;
            mSendSemaphore = sendSemaphore;
            mReceiveSemaphore = receiveSemaphore;
        }


        public bool Error { get => mError; }

        private void SetError(bool value)
        {
            mError = value;
        }
        public byte[] ResponseBuffer { get => mResponseBuffer; }

        private void SetResponseBuffer(byte[] value)
        {
            mResponseBuffer = value;
        }

        /// <summary>
        /// Error is cleared on each start; the socket must be set before the thread runs, since
        /// RunThread uses it with no null check.
        /// </summary>
        public Thread Start(UdpClient udpSocket)
        {
            mUDPSocket = udpSocket;
            SetError(false);
            mRunning = true;
            Thread thread = new Thread(RunThread);
            thread.Start();

            return thread;
        }

        public void Stop()
        {
            mRunning = false;
            try
            {
                //make sure we close down on last UDP read loop
                if (mSendSemaphore != null)
                {
                    // Wakes a loop blocked on Wait so it can see mRunning is false and end.
                    mSendSemaphore.Release();
                }
            }
            catch (Exception ex)
            {
                SetError(true);
                System.Console.WriteLine("RecEx:" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void RunThread()
        {
            while(mRunning)
            {
                try
                {
                    //Block until Semaphore release from send thread
                    //when send message is completed
                    mSendSemaphore.Wait();
                    // Released by Stop: end here, so that no reply meant for the next message
                    // on this socket is received by this thread.
                    if (!mRunning)
                    {
                        break;
                    }
                    // Receive blocks, and mIPEndpoint is overwritten with the sender's address.
                    SetResponseBuffer(mUDPSocket.Receive(ref mIPEndpoint));
                    //Notify send task we have received message
                    mReceiveSemaphore.Release();
                }
                catch (Exception ex)
                {
                    //if rcv get an error, send release to be able to terminate thread
                    SetError(true);
                    // Null together with the error flag lets the waiting sender tell a failure
                    // from a response.
                    SetResponseBuffer(null);
                    mReceiveSemaphore.Release();
                    // Errors after Stop, typically from closing the socket, are not logged.
                    if (mRunning)
                    {
                        System.Console.WriteLine("RecvEx:" + ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
        }
    }
}
