/*
 * Drives PWLicense.Validate against a local HttpListener that records each request body and
 * answers from a queue of prepared XML replies, one reply per request. The constructor starts the
 * listener and a background serving thread, so each test must enqueue its replies before it calls
 * Validate. Dispose closes the listener, which ends that thread. The test checks the error code
 * and message for a reply whose token fails and for a reply missing most elements, and it inspects
 * the request sent by the first call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using Valnelix.Net;
using Valnelix.Settings;
using Xunit;

namespace Valnelix.Tests.Net
{
    /// <summary>
    /// The licence validation exchange with a portal stand-in on 127.0.0.1 that records each
    /// request and answers with the replies it is given. No reply here carries a valid token: the
    /// licence check stays in force and every reply is refused.
    /// </summary>
    public class PWLicenseTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        /// <summary>
        /// Replies are handed out first in, first out. A request arriving while the queue is empty
        /// makes Dequeue throw; the empty catch below swallows that, and the listener stops
        /// serving.
        /// </summary>
        private readonly Queue<string> _replies = new Queue<string>();
        /// <summary>
        /// Filled on the listener thread, hence the lock. Each body is added before its reply is
        /// written, so once Validate returns, its request is already in the list.
        /// </summary>
        private readonly List<string> _requests = new List<string>();
        private readonly string _url;

        public PWLicenseTests()
        {
            int port = HttpServerTests.FreePort();
            _url = string.Format("http://127.0.0.1:{0}/validate", port);
            // The prefix covers the whole port, so the /validate path in _url is served too.
            // HttpListener requires the trailing slash.
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            _listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Blocks until a request arrives. After Dispose closes the listener, this
                        // call throws and the loop ends through the empty catch.
                        HttpListenerContext ctx = _listener.GetContext();
                        using (StreamReader reader = new StreamReader(ctx.Request.InputStream))
                            lock (_requests) _requests.Add(reader.ReadToEnd());
                        byte[] reply = Encoding.UTF8.GetBytes(_replies.Dequeue());
                        ctx.Response.ContentType = "text/xml";
                        ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                        ctx.Response.Close();
                    }
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        /// <summary>
        /// Holds every element the second reply lacks, so this reply passes schema validation and
        /// fails only on its token, giving error 98.
        /// </summary>
        private const string ReplyWrongToken =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><ValidationService Version=\"1.0\" Brand=\"Test\" Date=\"2026-01-05T10:00:00+00:00\">" +
            "<Session>S1</Session><Hash>H</Hash><Features><Feature expiration_date=\"2030-01-01\">A</Feature></Features>" +
            "<FirmwareLevel>0</FirmwareLevel><SoftwareLevel>0</SoftwareLevel><UpdateServer>http://127.0.0.1/u</UpdateServer>" +
            "<UploadServer>http://127.0.0.1/p</UploadServer><Token>0123456789abcdef0123456789abcdef</Token></ValidationService>";

        /// <summary>
        /// Has only Session and Token, so it is refused at schema validation with error -1.
        /// </summary>
        private const string ReplyOffSchema =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?><ValidationService Version=\"1.0\" Brand=\"Test\" Date=\"2026-01-05T10:00:00+00:00\">" +
            "<Session>S1</Session><Token>0123456789abcdef0123456789abcdef</Token></ValidationService>";

        [Fact]
        public void Validate_SendsTokenizedRequest_RefusesWrongTokenAndOffSchemaReplies()
        {
            PWLicense license = new PWLicense();
            _replies.Enqueue(ReplyWrongToken);
            _replies.Enqueue(ReplyOffSchema);

            Assert.False(license.Validate(_url));
            Assert.Equal(98, license.ErrorCode);
            Assert.Equal("Token error", license.ErrorMessage);
            // The Session carried by the refused reply is not taken over.
            Assert.Equal("", license.session);

            XmlDocument request = new XmlDocument();
            request.LoadXml(_requests[0]);
            XmlElement root = request.DocumentElement;
            Assert.Equal("ValidationRequest3", root.Name);
            Assert.Equal("LicenseInfo", root.FirstChild.Name);
            Assert.Equal(PWSettings.ApplicationProductName, root["Software"].GetAttribute("Product"));
            Assert.Equal("Token", root.LastChild.Name);
            // PWLicense.VerifyXML accepts the request the class itself built and sent.
            Assert.True(PWLicense.VerifyXML(request));

            Assert.False(license.Validate(_url));
            Assert.Equal(-1, license.ErrorCode);
            Assert.Equal("Schema validation failed", license.ErrorMessage);
        }
    }
}
