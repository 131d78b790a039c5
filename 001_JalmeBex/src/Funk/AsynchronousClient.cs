/*
 * Sends a request string to the cash register over TCP and returns the first reply line, with the
 * trailing line break removed. The server address is read from the database on the calling thread
 * before the work moves to a thread-pool task. A static lock lets only one request at a time use
 * the shared socket state. When StammServer.SocketVerbindungHalten is set, a socket that received
 * a complete line is kept in static fields and reused by the next call to the same endpoint. Any
 * failure closes the socket, drops the held connection and returns an empty string instead of
 * throwing.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using JalmeBex.Daten;
using JalmeBex.Models;

namespace JalmeBex.Funk
{
    public static class AsynchronousClient
    {
        // gehaltene Verbindung (StammServer.SocketVerbindungHalten)
        private static Socket GehalteneVerbindung;
        /// <summary>
        /// Endpoint the held socket was opened for. A request to a different IP or port is compared
        /// against it and forces a new connection.
        /// </summary>
        private static IPEndPoint GehaltenerEndpunkt;
        /// <summary>
        /// Serialises whole send/receive exchanges. Without it, two concurrent requests could write
        /// to the same held socket and read each other's replies.
        /// </summary>
        private static readonly object Sperre = new object();

        /// <summary>
        /// Schickt die Anfrage an die Kasse und liefert die Antwortzeile, "" wenn nichts kam.
        /// </summary>
        public static Task<string> AnfrageAnKasseAsync(string Anfrage)
        {
            // Adresse bei jeder Anfrage lesen, damit eine geänderte Adresse gleich gilt
            StammServer FunkStammDaten = SelbevikDatabase.GetStammDatenServer();

            return Task.Run(() =>
            {
                lock (Sperre)
                {
                    Socket clientSocket = null;
                    try
                    {
                        // A malformed IP or port makes Parse throw. The catch handles that
                        // exception, and the call returns an empty string.
                        IPEndPoint ipEndpoint = new IPEndPoint(IPAddress.Parse(FunkStammDaten.IP), int.Parse(FunkStammDaten.Port));

                        // gehaltene Verbindung nur weiter nutzen wenn gleiche Adresse und nicht von der Kasse geschlossen
                        if (GehalteneVerbindung != null && (!FunkStammDaten.SocketVerbindungHalten || !ipEndpoint.Equals(GehaltenerEndpunkt)
                            || (GehalteneVerbindung.Poll(0, SelectMode.SelectRead) && GehalteneVerbindung.Available == 0)))
                        {
                            // The held socket is discarded in three cases: holding is switched
                            // off, the address changed, or Poll reports it readable with zero
                            // bytes available. On a connected TCP socket, readable with zero bytes
                            // means the peer closed it.
                            Schliessen(GehalteneVerbindung);
                            GehalteneVerbindung = null;
                        }
                        // Null here means no usable held socket remains, so a fresh one is opened
                        // below.
                        clientSocket = GehalteneVerbindung;

                        if (clientSocket == null)
                        {
                            // The flag is set only around the connect. The catch also resets it,
                            // because a failed Connect never reaches the reset below.
                            FunkStatischeHelfer.VerbindenLauft = true;
                            clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            // Each Send or Receive waits at most 2000 ms and then throws, which
                            // leads to the empty-string result. A held socket keeps these timeouts
                            // for later requests.
                            clientSocket.ReceiveTimeout = 2000;
                            clientSocket.SendTimeout = 2000;
                            clientSocket.Connect(ipEndpoint);
                            FunkStatischeHelfer.VerbindenLauft = false;
                        }

                        // The request is sent as UTF-8 exactly as passed; no line terminator is
                        // added here.
                        clientSocket.Send(Encoding.UTF8.GetBytes(Anfrage));

                        // eine Zeile lesen (bis zum Zeilenumbruch)
                        byte[] Puffer = new byte[4096];
                        // Chunks of up to 4096 bytes accumulate here until one chunk contains a
                        // newline. Searching only the latest chunk is enough, because earlier
                        // chunks held no newline.
                        System.IO.MemoryStream Antwort = new System.IO.MemoryStream();
                        bool ZeileKomplett = false;
                        while (!ZeileKomplett)
                        {
                            int Gelesen = clientSocket.Receive(Puffer);
                            // Receive returns 0 when the peer has closed the connection. The loop
                            // then ends with ZeileKomplett still false.
                            if (Gelesen == 0) break;
                            Antwort.Write(Puffer, 0, Gelesen);
                            // The search is limited to the bytes just read, so leftover bytes from
                            // an earlier, longer fill of Puffer cannot produce a false match.
                            ZeileKomplett = Array.IndexOf(Puffer, (byte)'\n', 0, Gelesen) >= 0;
                        }

                        // ohne Zeilenende hat die Kasse die Verbindung geschlossen
                        if (FunkStammDaten.SocketVerbindungHalten && ZeileKomplett)
                        {
                            // The socket is kept only if holding is enabled and a full line
                            // arrived. A reply cut off by a closed connection means the socket is
                            // no longer usable.
                            GehalteneVerbindung = clientSocket;
                            GehaltenerEndpunkt = ipEndpoint;
                        }
                        else
                        {
                            Schliessen(clientSocket);
                            GehalteneVerbindung = null;
                        }

                        // All accumulated bytes are decoded at once, so a multibyte UTF-8
                        // character split across two chunks is still decoded correctly. For
                        // example, "42\r\n" becomes "42". A peer that closed without sending
                        // anything gives "".
                        return Encoding.UTF8.GetString(Antwort.ToArray()).TrimEnd('\r', '\n');
                    }
                    catch (Exception)
                    {
                        FunkStatischeHelfer.VerbindenLauft = false;
                        Schliessen(clientSocket);
                        GehalteneVerbindung = null;
                        return string.Empty;
                    }
                }
            });
        }

        /// <summary>
        /// Closes a socket and ignores every exception, so it can be called from the catch block
        /// and with null without throwing again.
        /// </summary>
        private static void Schliessen(Socket clientSocket)
        {
            try
            {
                if (clientSocket == null) return;
                if (clientSocket.Connected)
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                }
                clientSocket.Close();
            }
            catch (Exception)
            {
            }
        }
    }
}
