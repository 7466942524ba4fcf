// The user of the online portal: signs in by requesting a token from the portal and keeps it for later requests.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;

namespace Miroren
{
    public class ArcGISOnlineUser
    {
        readonly ArcGISOnlineEnvironment portal;

        internal ArcGISOnlineUser(ArcGISOnlineEnvironment portal)
        {
            this.portal = portal;
        }

        /// <summary>
        /// Raised when the user signs in.
        /// </summary>
        public event EventHandler SignedInOut;

        public bool IsSignedIn
        {
            get { return Token != null; }
        }

        public string Token { get; private set; }

        /// <summary>
        /// Posts the user name and password to the portal's generateToken over the secure URL (through the
        /// proxy when one is configured); LoadConfig has set the URL. The callback gets Error null on
        /// success, else the error.
        /// </summary>
        public void SignIn(string username, string password, EventHandler<AsyncCompletedEventArgs> callback)
        {
            var body = "f=json&client=requestip&username=" + Uri.EscapeDataString(username ?? "") +
                       "&password=" + Uri.EscapeDataString(password ?? "");
            var client = new WebClient();
            client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
            client.UploadStringCompleted += (s, e) =>
            {
                Exception error = e.Error;
                if (error == null)
                {
                    try
                    {
                        var response = WebUtil.ReadObject<TokenResponse>(new MemoryStream(Encoding.UTF8.GetBytes(e.Result)));
                        if (response.Error != null)
                            error = new Exception(response.Error.Message ?? "Unable to sign in.");
                        else if (string.IsNullOrEmpty(response.Token))
                            error = new Exception("Unable to sign in.");
                        else
                        {
                            Token = response.Token;
                        }
                    }
                    catch (SerializationException ex)
                    {
                        error = ex;
                    }
                }
                if (error == null)
                    SignedInOut?.Invoke(this, EventArgs.Empty);
                callback?.Invoke(this, new AsyncCompletedEventArgs(error, false, null));
            };
            client.UploadStringAsync(new Uri(Five20Environment.GetRequestUrl(portal.UrlSecure + "generateToken")), "POST", body);
        }

        [DataContract]
        class TokenResponse
        {
            [DataMember(Name = "token")]
            public string Token { get; set; }

            [DataMember(Name = "error")]
            public TokenError Error { get; set; }
        }

        [DataContract]
        class TokenError
        {
            [DataMember(Name = "message")]
            public string Message { get; set; }
        }
    }
}
