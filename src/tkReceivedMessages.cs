/*
 * Bundles received bytes with the sender's endpoint. As a value type, Dispose clears only the copy
 * it is called on.
 */
using System;
using System.Net;

namespace TP_DCL_Application
{
    public struct tkReceivedMessages : IDisposable
    {
        public Byte[] dataReceived;
        public IPEndPoint clientIP;

        public void Dispose()
        {
            dataReceived = null;
            clientIP = null;
        }
    }
}
