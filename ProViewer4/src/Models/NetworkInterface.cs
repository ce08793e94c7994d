/*
 * Runs a TCP server that only sends and never reads. Start binds a listener and starts a
 * background thread that adds each accepted connection to a shared client list. Send frames one
 * message and writes it to each client in turn, and Stop closes the listener and every client. The
 * accept thread and the senders share the client list, so every access to it is under a lock on
 * the list. Running is true exactly while a listener is held, and Start and Stop raise their
 * events only when they change that state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ProViewer4.Models
{
    /// <summary>
    /// The data stream for other programs: listens on ReceiveAddress:ReceivePort (TCP) and sends
    /// every connected program each message as a 4-character ASCII tag, a 32-bit little-endian
    /// length and that many bytes.
    /// </summary>
    public sealed class NetworkInterface : IDisposable
    {
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        /// <summary>
        /// Null while stopped; Running is derived from it.
        /// </summary>
        private TcpListener _listener;

        public NetworkInterface(string receiveAddress, int receivePort)
        {
            ReceiveAddress = receiveAddress;
            ReceivePort = receivePort;
        }

        public string ReceiveAddress { get; set; }
        public int ReceivePort { get; set; }

        public bool Running { get { return _listener != null; } }
        public bool CanStart { get { return !Running; } }

        public event EventHandler<EventArgs> NetworkInterfaceStarted = (s, e) => { };
        public event EventHandler<EventArgs> NetworkInterfaceStopped = (s, e) => { };

        public bool Start()
        {
            // A second Start does nothing and raises no event.
            if (Running)
            {
                return false;
            }
            try
            {
                // A malformed address or a port already in use throws here; the catch below turns
                // that into false.
                var listener = new TcpListener(IPAddress.Parse(ReceiveAddress), ReceivePort);
                listener.Start();
                // Set only after the bind succeeded, so a failed Start leaves Running false.
                _listener = listener;
                // The thread gets the listener itself rather than the field, so it keeps its own
                // reference after Stop clears the field; as a background thread it does not keep
                // the process alive.
                new Thread(() => Accept(listener)) { IsBackground = true, Name = "NetworkInterface Accept" }.Start();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError("Network interface could not listen on {0}:{1}: {2}", ReceiveAddress, ReceivePort, e.Message);
                return false;
            }
            NetworkInterfaceStarted(this, EventArgs.Empty);
            return true;
        }

        public void Stop()
        {
            var listener = _listener;
            if (listener == null)
            {
                return;
            }
            // Cleared first so Running reads false at once; stopping the listener then ends the
            // accept thread's blocking wait with an exception.
            _listener = null;
            listener.Stop();
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
            NetworkInterfaceStopped(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends one message to every connected program; one that cannot take it is dropped.
        /// </summary>
        public void Send(string tag, byte[] payload)
        {
            var message = new MemoryStream();
            var writer = new BinaryWriter(message);
            // The tag is padded or cut to exactly 4 characters: "NAV" becomes "NAV " and "ABCDE"
            // becomes "ABCD".
            writer.Write(System.Text.Encoding.ASCII.GetBytes(tag.PadRight(4).Substring(0, 4)));
            // BinaryWriter writes the int as 4 little-endian bytes, so a 3-byte payload makes an
            // 11-byte message.
            writer.Write(payload.Length);
            writer.Write(payload);
            byte[] bytes = message.ToArray();
            lock (_clients)
            {
                // Each write blocks under the lock; a client whose write throws is closed and
                // removed in the same pass.
                _clients.RemoveAll(c =>
                {
                    try
                    {
                        c.GetStream().Write(bytes, 0, bytes.Length);
                        return false;
                    }
                    catch (Exception)
                    {
                        c.Close();
                        return true;
                    }
                });
            }
        }

        private void Accept(TcpListener listener)
        {
            try
            {
                while (true)
                {
                    // Blocks until a program connects, or throws once the listener is stopped.
                    var client = listener.AcceptTcpClient();
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Same as Stop, so calling it more than once is harmless.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
