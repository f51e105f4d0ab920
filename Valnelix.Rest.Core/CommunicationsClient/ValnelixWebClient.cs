using System;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Valnelix.Rest.Core.CommunicationsClient
{
    /// <summary>
    /// WebClient that keeps cookies and client certificates for every request it makes and can
    /// send basic authentication with each of them.
    /// </summary>
    public class ValnelixWebClient : WebClient
    {
        public X509Certificate2Collection Certs { get; set; }
        public CookieContainer CookieContainer { get; set; }

        /// <summary>
        /// Sends the credentials as a basic Authorization header with every later request, without
        /// waiting for the server to ask. Null credentials leave the client as it is.
        /// </summary>
        public void AddBasicAuth(NetworkCredential credentials)
        {
            if (credentials == null)
                return;

            Credentials = credentials;
            string pair = string.Format("{0}:{1}", credentials.UserName, credentials.Password);
            Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pair));
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest request = base.GetWebRequest(address);
            HttpWebRequest httpRequest = request as HttpWebRequest;
            if (httpRequest != null)
            {
                if (CookieContainer != null)
                    httpRequest.CookieContainer = CookieContainer;
                if (Certs != null)
                    httpRequest.ClientCertificates.AddRange(Certs);
            }
            return request;
        }
    }
}
