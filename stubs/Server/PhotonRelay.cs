// Stand-in for the Photon server: accepts the stand-in Photon clients over TCP on 127.0.0.1 and serves them with PhotonRelayCore.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace EchoServer
{
    public class PhotonRelay
    {
        private readonly PhotonRelayCore _core = new PhotonRelayCore();
        private readonly List<TcpClient> _connections = new List<TcpClient>();
        private TcpListener _listener;

        public int Port { get; private set; }
        public Action<string> Log { get; set; }

        /// <summary>Listens on 127.0.0.1 (port 0 picks a free one, see Port).</summary>
        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true, Name = "Photon relay" }.Start();
            Log?.Invoke($"Photon relay on 127.0.0.1:{Port}");
        }

        public void Stop()
        {
            _listener?.Stop();
            lock (_connections)
            {
                foreach (TcpClient connection in _connections)
                {
                    connection.Close();
                }

                _connections.Clear();
            }
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient connection = _listener.AcceptTcpClient();
                    connection.NoDelay = true;
                    lock (_connections)
                    {
                        _connections.Add(connection);
                    }

                    new Thread(() => Serve(connection)) { IsBackground = true, Name = "Photon relay client" }.Start();
                }
            }
            catch (Exception exception) when (exception is SocketException || exception is ObjectDisposedException)
            {
                // Stopped.
            }
        }

        private void Serve(TcpClient connection)
        {
            NetworkStream stream = connection.GetStream();
            var peer = new PhotonRelayCore.Peer(message =>
            {
                byte[] frame = PhotonWire.Frame(message);
                lock (stream)
                {
                    try
                    {
                        stream.Write(frame, 0, frame.Length);
                    }
                    catch (Exception exception) when (exception is System.IO.IOException || exception is ObjectDisposedException)
                    {
                        // The reading side ends the peer.
                    }
                }
            });
            _core.Add(peer);
            try
            {
                Hashtable message;
                while ((message = PhotonWire.ReadFrame(stream)) != null)
                {
                    _core.Handle(peer, message);
                }
            }
            catch (Exception exception)
            {
                Log?.Invoke($"Photon relay: connection ended ({exception.GetType().Name}: {exception.Message})");
            }
            finally
            {
                _core.Remove(peer);
                lock (_connections)
                {
                    _connections.Remove(connection);
                }

                connection.Close();
            }
        }
    }
}
