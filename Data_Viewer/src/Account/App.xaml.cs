/*
 * Static helpers for the account flow. Sign-in posts the e-mail and password as a form to a token
 * endpoint and reports success together with the raw response. A page fetched with a bearer token
 * can be scraped line by line for a product key and a full name. The product key is handed to the
 * licensing object App.ta for activation. Sign-out deactivates that license and deletes the login
 * file at App.XMLLoginFilePath. CreateTurboConfig builds a login XML with the password encrypted
 * by EncryptionHelper, and CheckIfReachable probes a URL with a HEAD request.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Xml;
using System.Net;
using TurboFloatLicensing;
using System.Windows.Resources;
using System.IO;
using System.Windows.Markup;

namespace Data_Viewer.Account
{
    public static class Functions
   {
        /// <summary>
        /// Build the login XML with the provided login credentials, encrypt the password and make sure the settings folder exists.
        /// </summary>
        /// <returns>Void function, no returns.</returns>
        public static void CreateTurboConfig(XmlDocument xmlDoc, string Email, string Password)
        {
            // xmlDoc must have no root element yet: Login becomes its document element, and an
            // XmlDocument allows only one.
            XmlNode LoginNode = xmlDoc.CreateElement("Login");
            XmlNode UserNode = xmlDoc.CreateElement("User");
            XmlNode PasswordNode = xmlDoc.CreateElement("Password");
            xmlDoc.AppendChild(LoginNode);

            UserNode.InnerText = Email;
            LoginNode.AppendChild(UserNode);
            // The stored password is the Base64 output of EncryptionHelper.Encrypt, so reading it
            // back needs EncryptionHelper.Decrypt with the same passphrase.
            PasswordNode.InnerText = EncryptionHelper.Encrypt(Password, "YOUR_ENCRYPTION_KEY");
            LoginNode.AppendChild(PasswordNode);

            // Only the folder under the roaming application data path is ensured here; xmlDoc
            // itself is not written by this method.
            string LoginDirPath = System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\MidaLia";
            if (Directory.Exists(LoginDirPath) == false)
            {
                Directory.CreateDirectory(LoginDirPath);
            }
        }

        public static bool CheckIfReachable(string URL)
        {
            // This sets ServicePointManager.SecurityProtocol for the whole process, so every later
            // connection is limited to TLS 1.2.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            HttpWebRequest HttpWebRequest = (HttpWebRequest)WebRequest.Create(URL);
            HttpWebRequest.Timeout = 5000; //set the timeout to 5 seconds to keep the user from waiting too long for the page to load
            // HEAD asks only for status and headers, so no page body is downloaded.
            HttpWebRequest.Method = "HEAD";

            try
            {
                // Error statuses and timeouts surface as WebException and end in the catch. A
                // status that does not throw but is not 200, such as 204, also gives false.
                using (HttpWebResponse HttpWResponse = (HttpWebResponse)HttpWebRequest.GetResponse())
                {
                    //HttpWebResponse.StatusCode will be HttpStatusCode.OK if the page is available
                    return HttpWResponse.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                //Web Exceptions will be raised if the domain or web page is not available               
                return false;
            }
        }

        /// <summary>
        /// Sign-in to the server.
        /// </summary>
        /// <returns>Return a boolean for if sign-in was successful and the http message.</returns>
        public static Dictionary<bool, System.Net.Http.HttpResponseMessage> SignIn(string Email, string Password)
        {
            // Exactly one entry is returned, keyed true on success and false otherwise, so callers
            // test ContainsKey(true). .Result blocks the calling thread, and a network failure
            // arrives as an AggregateException.
            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();

            // These are form fields for an OAuth-style password grant; the field names are sent
            // exactly as written, including the capital P.
            var loginData = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("grant_type", "password"),
                new KeyValuePair<string, string>("username", Email),
                new KeyValuePair<string, string>("Password", Password)
            };

            var FormUrlEncodedContentLogin = new System.Net.Http.FormUrlEncodedContent(loginData);

            System.Net.Http.HttpResponseMessage httpResponseMessageLogin =
            httpClient.PostAsync("https://www.auth.example/Token", FormUrlEncodedContentLogin).Result;

            // IsSuccessStatusCode covers any 200–299 status.
            if (httpResponseMessageLogin.IsSuccessStatusCode)
            {
                Dictionary<bool, System.Net.Http.HttpResponseMessage> Dic = new Dictionary<bool, System.Net.Http.HttpResponseMessage>
                {
                    { true, httpResponseMessageLogin }
                };

                return Dic;
            }
            else
            {
                Dictionary<bool, System.Net.Http.HttpResponseMessage> Dic = new Dictionary<bool, System.Net.Http.HttpResponseMessage>
                {
                    { false, httpResponseMessageLogin }
                };

                return Dic;
            }
        }

        /// <summary>
        /// Sign-out of the server.
        /// </summary>
        /// <returns>Return void, no returns.</returns>
        public static void SignOut()
        {
            // A missing connection is rethrown with a fixed message, so the login file below is
            // kept in that case. Other licensing errors are only logged, and sign-out continues.
            try
            {
                // Deactivate the license, return it back to the server's pool
                App.ta.Deactivate(true);
            }
            catch (InternetException)
            {
                // We don't have access to the activation servers
                throw new InternetException("Unable to connect to activation servers");
            }
            catch (TurboActivateException exp)
            {
                // general error
                App.WriteToLog("Failed to deactivate: " + exp.Message);
            }

            if (System.IO.File.Exists(App.XMLLoginFilePath))
            {
                try
                {
                    // A failed delete is logged, not thrown, so sign-out still completes.
                    System.IO.File.Delete(App.XMLLoginFilePath);
                }
                catch (Exception exp)
                {
                    App.WriteToLog("Failed to delete login.xml: " + exp.Message);
                }
            }
        }

        /// <summary>
        /// The result only reports whether an exception occurred. A key that CheckAndSavePKey
        /// rejects without throwing skips Activate but still returns true.
        /// </summary>
        public static bool ActivateWithKey(string ProductKey)
        {
            try
            {
                bool IsActived = App.ta.CheckAndSavePKey(ProductKey, TA_Flags.TA_SYSTEM);

                if (IsActived)
                {
                    App.ta.Activate(null);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        public static string GetProtectedPageHTML(string AccessToken, string URL)
        {
            string url = URL;

            // The POST has an empty body and sends the token as a Bearer Authorization header.
            // Error statuses throw WebException to the caller.
            System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/json";
            request.CookieContainer = new System.Net.CookieContainer();
            request.Headers.Add("Authorization", "Bearer " + AccessToken);
            request.ContentLength = 0;
            request.PreAuthenticate = true;

            System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
            System.IO.StreamReader stream = new System.IO.StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8);
            string data = stream.ReadToEnd();

            return data;
        }

        public static string GetProductKey(string HTML)
        {
            string productKey;
            using (Stream HtmlDocStream = GenerateStreamFromString(HTML))
            {
                StreamReader Doc = new StreamReader(HtmlDocStream);

                // Scanning stops at the first line containing the quoted id. If no line matches,
                // the loop ends with productKey null and the method returns an empty string.
                while ((productKey = Doc.ReadLine()) != null)
                {
                    if(productKey.Contains("\"MainContent_productkey\""))
                    {
                        break;
                    }
                }

                Doc.Close();
            }

            if (!string.IsNullOrEmpty(productKey))
            {                
                string productKeyID = null;

                try
                {
                    // The key is the text between the opening dd tag and the next </dd>: a line
                    // holding <dd id="MainContent_productkey">ABC</dd> yields ABC. If the line
                    // lacks that exact tag, indexing [1] throws and null is returned.
                    string remainder = productKey.Split(new string[] { "<dd id=\"MainContent_productkey\">" }, StringSplitOptions.None)[1];
                    productKeyID = remainder.Split(new string[] { "</dd>" }, StringSplitOptions.None)[0];
                }
                catch (Exception) { }

                return productKeyID;
            }
            else
                return string.Empty;
        }

        public static string GetFullName(string HTML)
        {
            string fullName;
            using (Stream HtmlDocStream = GenerateStreamFromString(HTML))
            {
                StreamReader Doc = new StreamReader(HtmlDocStream);

                // The match is on the bare word fullname, so the first line containing it anywhere
                // wins, even if that line lacks the dd tag.
                while ((fullName = Doc.ReadLine()) != null)
                {
                    if (fullName.Contains("fullname"))
                    {
                        break;
                    }
                }

                Doc.Close();
            }

            if (!string.IsNullOrEmpty(fullName))
            {
                string fullnameTitle = null;

                try
                {
                    // The name ends before " <a href": <dd id="fullname">First Last <a href=...>
                    // gives First Last. A line without the tag gives null.
                    string remainder = fullName.Split(new string[] { "<dd id=\"fullname\">" }, StringSplitOptions.None)[1];
                    fullnameTitle = remainder.Split(new string[] { " <a href" }, StringSplitOptions.None)[0];
                }
                catch { }

                return fullnameTitle;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// The writer is flushed but not disposed, since disposing it would close the stream. The
        /// position is reset to 0 so readers start at the beginning.
        /// </summary>
        static Stream GenerateStreamFromString(string s)
        {
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(s);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
   }
}
