/*
 * Sends a saved layout by mail to a fake SMTP server in the same process. A TcpListener bound to
 * port 0 gets a free port from the OS, and the plug-in settings are pointed at it before
 * MailSender is created. The server runs on a background task, answers every command with success
 * and returns the whole session text. The test then looks for the recipient from settings, the
 * file name and the start of the attachment in Base64. The first 57 bytes encode to exactly 76
 * Base64 characters, which is one full MIME line, so that chunk shows up in the mail unbroken.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SmdrParserPlugin.Properties;
using Xunit;

namespace SmdrParserPlugin.Tests
{
    /// <summary>
    /// Sending a saved layout by mail, to an SMTP server on this machine that the plug-in's
    /// settings point at.
    /// </summary>
    public class MailSenderTests
    {
        [Fact]
        public void SavedLayoutIsMailedAsAttachment()
        {
            // Port 0 lets the OS pick any free port; the real one is known only after Start.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Settings.Default.SmtpServer = "localhost";
            Settings.Default.SmtpPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The receiver starts before sending, so a connection is accepted as soon as the
            // client opens it.
            Task<string> received = Task.Run(() => ReceiveOneMail(listener));

            using (var layouts = new Layouts())
            {
                string path = Path.Combine(layouts.Folder, layouts.AddStandard());

                // The instance is not kept; the test waits on the received task rather than on
                // this call.
                new MailSender(path);

                // A 20-second limit makes a mail that never arrives fail the test instead of
                // hanging it.
                Assert.True(received.Wait(TimeSpan.FromSeconds(20)));
                string mail = received.Result;
                Assert.Contains("RCPT TO:<" + Settings.Default.MailTo + ">", mail);
                Assert.Contains("StandardPbx.xml", mail);
                // 57 bytes give 76 Base64 characters, a full encoded line.
                Assert.Contains(Convert.ToBase64String(File.ReadAllBytes(path).Take(57).ToArray()), mail);
            }
            listener.Stop();
        }

        /// <summary>
        /// Accepts one SMTP session, answers every command with success and returns all it read.
        /// </summary>
        private static string ReceiveOneMail(TcpListener _listener)
        {
            var log = new StringBuilder();
            // One connection is accepted, so only one mail session is recorded.
            using (TcpClient client = _listener.AcceptTcpClient())
            using (var reader = new StreamReader(client.GetStream(), Encoding.ASCII))
            using (var writer = new StreamWriter(client.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true })
            {
                // An SMTP client waits for this greeting before it sends its first command.
                writer.WriteLine("220 localhost");
                string line;
                // Between DATA and the lone "." line, lines are message content and must not be
                // read as commands.
                bool inData = false;
                // ReadLine returns null when the client closes, which also ends the session.
                while ((line = reader.ReadLine()) != null)
                {
                    log.AppendLine(line);
                    if (inData)
                    {
                        // A line with only a dot ends the message body.
                        if (line == ".")
                        {
                            inData = false;
                            writer.WriteLine("250 queued");
                        }
                    }
                    else if (line.StartsWith("DATA"))
                    {
                        inData = true;
                        writer.WriteLine("354 go on");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        // EHLO, MAIL FROM and RCPT TO all get a plain 250, so the server offers no
                        // extensions.
                        writer.WriteLine("250 ok");
                    }
                }
            }
            // Commands and message body alike are in the log, so envelope and content can both be
            // checked.
            return log.ToString();
        }
    }
}
