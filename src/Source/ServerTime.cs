/*
 * Gets the current UTC time from public NTP servers without blocking the caller. Get starts a
 * thread that creates a UDP socket and begins an asynchronous chain: connect, send a 48-byte
 * request, receive into the same buffer, then convert the transmit timestamp. One SocketRequest
 * carries the socket, callback, buffer and retry count through every stage. The callback receives
 * a DateTime or null, and it runs on a background thread rather than the caller's. Server rotation
 * state is static and shared by all calls.
 */
using System;
using System.Net;
using System.Threading;
using Engine;
using UnityEngine;

public static class ServerTime
{
    /// <summary>
    /// Per-request state handed to each async callback as its AsyncState.
    /// </summary>
    private class SocketRequest
    {
        public System.Net.Sockets.Socket Socket { get; set; }
        
        public Action<DateTime?> Callback { get; set; }

        public int RetryCount { get; set; }

        public byte[] Buffer { get; set; }

        /// <summary>
        /// The count is incremented before the check, so with RetryLimit 3 the first and second
        /// calls reconnect and the third gives up with null.
        /// </summary>
        public void AttemptRetry()
        {
            if (++this.RetryCount >= RetryLimit)
            {
                Debug.Log(string.Format("Failed to get server time after {0} attempts", RetryLimit));
                this.TriggerCallback(null);
            }
            else
            {
                // The retry reuses the same socket but resolves the next server in the rotation.
                this.Socket.BeginConnect(ServerTime.GetNextEndpoint(), ServerTime.OnConnectCallback, this);
            }
        }

        /// <summary>
        /// Reads the reply's transmit timestamp, with whole seconds at byte 40 and the fraction at
        /// byte 44, and returns null if the buffer cannot be read or converted.
        /// </summary>
        public DateTime? TryConvertToDateTime()
        {
            try
            {
                //NTP Timestamps are 64-bit numbers broken into two 32-bit chunks.
                ulong xmit_s = BitConverter.ToUInt32(this.Buffer, 40);
                ulong xmit_f = BitConverter.ToUInt32(this.Buffer, 44);
                
                //All numbers are stored in big-endian order, and need to be swapped on little-endian machines.
                //Also, all timestamps are based on seconds since 1/1/1900.
                //The seconds need to be turned into ms, and the fractional seconds need to be turned in to ms as well.
                xmit_s = SwapEndianness(xmit_s);
                xmit_f = SwapEndianness(xmit_f);
                // The fraction counts units of 1/2^32 second; for example, a fraction of
                // 0x80000000 gives 0x80000000 * 1000 / 0x100000000 = 500 ms.
                ulong total = (xmit_s * 1000) + (((xmit_f * 1000)) / (0x100000000L));

                // The millisecond total is added to the 1900 epoch in UTC.
                return new DateTime(1900,1,1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds((long)total);
            }
            catch (Exception e)
            {
                Debug.Log("Failed to convert server response to timestamp: " + e.Message);
                return null;
            }
        }

        
        private static uint SwapEndianness(ulong x)
        {
            // Reverses the four low bytes; for example, 0x11223344 becomes 0x44332211.
            return (uint) (((x & 0x000000ff) << 24) +
                           ((x & 0x0000ff00) << 8) +
                           ((x & 0x00ff0000) >> 8) +
                           ((x & 0xff000000) >> 24));
        }

        /// <summary>
        /// Clearing Callback after the first call makes later calls no-ops, so the caller is
        /// notified at most once.
        /// </summary>
        public void TriggerCallback(DateTime? result)
        {
            if (this.Callback == null)
            {
                return;
            }
            this.Callback(result);
            this.Callback = null;
        }
    }

    public static void Get(Action<DateTime?> callback)
    {
        string nextAddress = ServerTime.GetNextAddress();
        try
        {
            // DNS lookup and socket setup happen on this new thread, so the caller is not blocked
            // by them.
            Thread thread = LastThread = new Thread(() =>
                {
                  try
                  {
                    var request = new SocketRequest
                        {
                            Socket =
                                new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                                                                System.Net.Sockets.SocketType.Dgram,
                                                                System.Net.Sockets.ProtocolType.Udp),
                            Callback = callback
                        };

                    // ReceiveTimeout is also reused as the wait limit in OnSendCallback.
                    request.Socket.SendTimeout = 3000;
                    request.Socket.ReceiveTimeout = 3000;
                    
                    request.Socket.BeginConnect(GetNextEndpoint(), OnConnectCallback, request);
                  }
                  catch (Exception ex)
                  {
                    Debug.LogError(ex.Message);
                    // Setup failures on the worker thread report null through the same callback.
                    callback(null);
                  }
                });
            thread.Start();
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            callback(null);
        }
    }

    /// <summary>
    /// Servers are tried in rotation, starting from a random entry.
    /// </summary>
    private static string[] ServerList = new string[]
                                                    {"time.windows.com", "0.pool.ntp.org", "1.pool.ntp.org", "2.pool.ntp.org", "3.pool.ntp.org"};
    
    private static System.Random Rand { get; set; }

    private static int RetryLimit = 3;
    private static int NextServerIndex { get; set; }

    private static Thread LastThread { get; set; }

    /// <summary>
    /// The first call picks a random index and later calls step by one with wraparound; for
    /// example, with five servers, index 4 is followed by 0.
    /// </summary>
    private static string GetNextAddress()
    {
        if (Rand == null)
        {
            Rand = new System.Random();
            NextServerIndex = Rand.Next(ServerList.Length);
        }
        else
        {
            NextServerIndex = (NextServerIndex + 1) % ServerList.Length;    
        }
        
        return ServerList[NextServerIndex];
    }

    /// <summary>
    /// Each endpoint lookup advances the shared rotation and takes the first IPv4 address of the
    /// resolved host.
    /// </summary>
    private static IPEndPoint GetNextEndpoint()
    {
        //Get the Endpoint of the time server using DNS resolution.
        //Getting the host address list chooses at random what DNS server IP to grab.
        return new IPEndPoint(Array.Find(System.Net.Dns.GetHostEntry(ServerTime.GetNextAddress()).AddressList, a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork), 123);
    }

    private static void OnConnectCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        System.Net.Sockets.Socket socket = request.Socket;

        try
        {
            socket.EndConnect(asyncResult);

            // A socket that is not connected triggers a retry instead of a send.
            if (!socket.Connected)
            {
                request.AttemptRetry();
                return;
            }
            // Only the first byte of the request is set and the rest stay zero; the same array
            // later receives the reply, which is why the timestamp offsets are read from it.
            byte[] buffer = new byte[48];
            buffer[0] = 0x1b;
            request.Buffer = buffer;

            socket.BeginSend(buffer, 0, 48, System.Net.Sockets.SocketFlags.None, OnSendCallback, request);
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }
    }

    private static void OnSendCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        System.Net.Sockets.Socket socket = request.Socket;

        try
        {
            int bytesSent = socket.EndSend(asyncResult);
            
            //assume success if more than 0 bytes sent???
            if (bytesSent <= 0)
            {
                request.AttemptRetry();
                return;
            }

            IAsyncResult receiveResult = socket.BeginReceive(request.Buffer, 0, request.Buffer.Length, System.Net.Sockets.SocketFlags.None, OnReceiveCallback, request);
            // Blocks this callback thread for up to the receive timeout; if no reply arrives,
            // closing the socket ends the pending receive.
            if (!receiveResult.AsyncWaitHandle.WaitOne(socket.ReceiveTimeout))
            {
                socket.Close();
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }
    }

    private static void OnReceiveCallback(IAsyncResult asyncResult)
    {
        var request = (SocketRequest)asyncResult.AsyncState;
        System.Net.Sockets.Socket socket = request.Socket;

        try
        {
            int bytesReceived = socket.EndReceive(asyncResult);

            // An empty reply counts as a failed attempt and goes through the retry limit.
            if (bytesReceived <= 0)
            {
                request.AttemptRetry();
                return;
            }

            // The socket is closed before conversion because the reply is already held in the
            // buffer.
            socket.Close();
            request.TriggerCallback(request.TryConvertToDateTime());
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message);
            request.TriggerCallback(null);
        }

    }
}
