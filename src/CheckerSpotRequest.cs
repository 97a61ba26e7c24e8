/*
 * Sends an XML request as a form POST to a checking server, waits for the reply without blocking,
 * with a 30-second limit, and pulls authentication results out of it. SendRequest picks the URL,
 * writes the body and calls BeginGetResponse. RespCallback, TimeoutCallback or AbortRequest then
 * raise CheckerSpotReplyEvent with a status. After a Completed reply the caller must first call
 * ParseResponse, which takes the encoded result XML out of the HTML held in checkerSpotOffer and
 * stores it in checkerSpotResponse. Only then does Authentications turn that XML into
 * AuthenticationResponse objects. SendRequest clears both reply fields before each send.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using System.Web;
using System.Xml;

using Microsoft.Win32;

using Com.HP.App.HPTools.HPDebug;
using Com.HP.App.HPTools.Preferences;

namespace Com.HP.App.Alerts
{
    /// <summary>
    /// Passed as the async state through BeginGetResponse and the timeout wait, so each callback
    /// reaches the request it belongs to. RespCallback fills response.
    /// </summary>
    public class CheckerSpotRequestState
    {
        // This class stores some state parameters for the request.
        public HttpWebRequest request;
        public HttpWebResponse response;

        public CheckerSpotRequestState()
        {
            request = null;
        }
    }

    public class CheckerSpotRequest
    {
        HttpWebRequest _webRequest;
        public delegate void CheckerSpotReply(object sender, EventArgs e);
        public event CheckerSpotReply CheckerSpotReplyEvent;
        /// <summary>
        /// The XML to send. SendRequest overwrites it with the form-encoded body "OCV_XML=...", and
        /// OcvAgent supplies fresh XML through the constructor or XmlRequest before each send.
        /// </summary>
        string buffer;
        /// <summary>
        /// Result XML that ParseResponse decodes from the reply HTML; Authentications parses it.
        /// </summary>
        string checkerSpotResponse;
        /// <summary>
        /// The whole trimmed reply body, set by RespCallback. OcvAgent also passes it to the dialog
        /// as the offer text.
        /// </summary>
        string checkerSpotOffer;
        /// <summary>
        /// Latest request state, used by AbortRequest. It stays null until the first
        /// BeginGetResponse, so an earlier abort does nothing.
        /// </summary>
        CheckerSpotRequestState _currentRequestState;

        public CheckerSpotRequest()
        {
        }

        public CheckerSpotRequest(string content)
        {
            buffer = content;
        }

        public string XmlRequest
        {
            set { buffer = value; }
        }

        /// <summary>
        /// Returns an empty list rather than throwing. If ParseResponse has not set
        /// checkerSpotResponse it is null, LoadXml throws, and the catch logs the error.
        /// </summary>
        public ArrayList Authentications()
        {
            ArrayList ar = new ArrayList();
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(checkerSpotResponse);
                XmlNodeList nodeList = doc.GetElementsByTagName("Authentication");
                foreach (XmlNode node in nodeList)
                {
                    string id = null;
                    string result = null;
                    XmlAttributeCollection col = node.Attributes;
                    // An Authentication element counts only if its sole attribute is Id; one with
                    // any extra attribute keeps id null and is skipped. For <Authentication
                    // Id="2"><Result>VerifiedNonHP</Result></Authentication> this yields Id "2"
                    // with ResultCode NotGenuineHP.
                    if ((col.Count == 1) && (col[0].Name == "Id"))
                    {
                        id = col[0].Value;
                    }
                    XmlNodeList childNodeList = node.ChildNodes;
                    foreach (XmlNode childNode in childNodeList)
                    {
                        // If an element has several Result children, the last one wins.
                        if (childNode.Name == "Result")
                        {
                            result = childNode.InnerText;
                        }
                    }
                    // Elements missing either part are dropped, so the list can be shorter than
                    // the number of Authentication elements.
                    if ((id != null) && (result != null))
                    {
                        AuthenticationResponse au = new AuthenticationResponse(id, result);
                        ar.Add(au);
                    }
                }
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("Exception in CheckerSpotRequest:Authentications() - Error = " + e.Message, 3);
            }
            return ar;
        }

        public string CheckerSpotOffer
        {
            get { return checkerSpotOffer; }
            set { checkerSpotOffer = value; }
        }

        /// <summary>
        /// Failures while building or sending are reported as Error through the event on the
        /// caller's thread, before SendRequest returns. Handlers must therefore be attached before
        /// the call.
        /// </summary>
        public void SendRequest()
        {
            checkerSpotResponse = null;
            checkerSpotOffer = null;
            // The body is a single form field. UrlEncode turns spaces into + and escapes
            // characters such as <, = and quotes, so "a b" becomes "OCV_XML=a+b".
            buffer = "OCV_XML=" + HttpUtility.UrlEncode(buffer);
            byte[] data = Encoding.UTF8.GetBytes(buffer);
            Stream postStream = null;
            try
            {
                // A registry URL takes precedence, then the manifest URL, then the built-in
                // default. Each one gets cc and lang appended with &, which assumes a query string
                // is already present, as it is in the default.
                string serverUrl = GetServerURLFromRegistry();
                if ((serverUrl != null) && (serverUrl.Length > 0))
                {
                    serverUrl += "&cc=" + OCVXmlRequest.GetCountryCode() + "&lang=" + OCVXmlRequest.GetLanguage();
                    DebugOutput.WriteLine("CheckerSpotRequest:SendRequest() Use registgry url:  " + serverUrl, 3);
                }
                else if ((Manifest.OCV_Checkerspot_URL != null) && (Manifest.OCV_Checkerspot_URL.Length > 0))
                {
                    serverUrl = Manifest.OCV_Checkerspot_URL + "&cc=" + OCVXmlRequest.GetCountryCode() + "&lang=" + OCVXmlRequest.GetLanguage();
                    DebugOutput.WriteLine("CheckerSpotRequest:SendRequest() Use manifest url:  " + serverUrl, 3);
                }
                else
                {
                    serverUrl = "https://checkerspot.example/CVP-WebPublic/Client2?ver=0001" + "&cc=" + OCVXmlRequest.GetCountryCode() + "&lang=" + OCVXmlRequest.GetLanguage();
                }
                DebugOutput.WriteLine("CheckerSpotRequest:SendRequest() final Url:  " + serverUrl, 3);
                _webRequest = (HttpWebRequest)WebRequest.Create(serverUrl);
                _webRequest.ContentType = "application/x-www-form-urlencoded";
                _webRequest.Method = "POST";
                // ContentLength has to match the byte count written to postStream next, or the
                // request fails.
                _webRequest.ContentLength = data.Length;
                postStream = _webRequest.GetRequestStream();
                postStream.Write(data, 0, data.Length);
                BeginGetResponse();
            }
            catch (WebException e)
            {
                DebugOutput.WriteLine(" CheckerSpotRequest encounters error = {0}", 3, e);
                OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
            catch(Exception e)
            {
                DebugOutput.WriteLine(" CheckerSpotRequest encounters error = {0}", 3, e.Message);
                OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
            finally
            {
                if (postStream != null)
                {
                    postStream.Close();
                }
            }
        }

        /// <summary>
        /// Being virtual, it can be overridden to replace the network wait. It catches its own
        /// failures and raises Error itself, so nothing is thrown back into SendRequest to be
        /// reported twice.
        /// </summary>
        protected virtual void BeginGetResponse()
        {
            try
            {
                // Create the state object.
                CheckerSpotRequestState state = new CheckerSpotRequestState();
                // The 30000 ms wait below is registered with executeOnlyOnce, so TimeoutCallback
                // runs once, with timedOut true only if no reply came within 30 seconds.
                state.request = _webRequest;
                // Stored so that AbortRequest can abort this request.
                _currentRequestState = state;

                // Put the request into the state object so it can be passed around.               
                IAsyncResult result = _webRequest.BeginGetResponse(RespCallback, state);

                // this line implements the timeout, if there is a timeout, the callback fires and the request becomes aborted.
                ThreadPool.RegisterWaitForSingleObject(result.AsyncWaitHandle, TimeoutCallback, state, 30000, true);
            }
            catch (WebException e)
            {
                DebugOutput.WriteLine(e.Message, 3);
                DebugOutput.WriteLine(e.Status.ToString(), 3);
                OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine(e.Source, 3);
                DebugOutput.WriteLine(e.Message, 3);
                OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
        }   
        

        /// <summary>
        /// A reply raised once no subscriber is attached goes to no one. An abort or a timeout
        /// raises only its own reply: the cancelled read reports nothing more.
        /// </summary>
        protected void OnCheckerSpotReply(CheckerSpotRequestStatus status)
        {
            // Copied to a local first, so another thread removing the last handler between the
            // null check and the call cannot make the call fail.
            CheckerSpotReply reply = CheckerSpotReplyEvent;
            if (reply != null)
            {
                reply(this, new CheckerSpotReplyEventArgs(status));
            }
        }

        /// <summary>
        /// This callback may run on a different thread from SendRequest, so Completed and its
        /// handlers may run there as well.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                // State of request is asynchronous.
                CheckerSpotRequestState requestState = (CheckerSpotRequestState)asynchronousResult.AsyncState;
                HttpWebRequest myHttpWebRequest = requestState.request;
                // After an abort, EndGetResponse throws a WebException with RequestCanceled, which
                // is not reported again: AbortRequest or TimeoutCallback already did.
                requestState.response = (HttpWebResponse)myHttpWebRequest.EndGetResponse(asynchronousResult);
                // The reader and the response are closed even when the read throws.
                using (requestState.response)
                using (StreamReader streamReader = new StreamReader(requestState.response.GetResponseStream()))
                {
                    // Trim strips whitespace around the whole body only. ParseResponse later loads
                    // this text as HTML.
                    checkerSpotOffer = streamReader.ReadToEnd().Trim();
                }
                OnCheckerSpotReply(CheckerSpotRequestStatus.Completed);
            }
            catch (WebException e)
            {
                DebugOutput.WriteLine(e.Message, 3);
                DebugOutput.WriteLine(e.Status.ToString(), 3);
                if (e.Status != WebExceptionStatus.RequestCanceled)
                    OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine(e.Source, 3);
                DebugOutput.WriteLine(e.Message, 3);
                OnCheckerSpotReply(CheckerSpotRequestStatus.Error);
            }
        }

        /// <summary>
        /// Raises Aborted directly after aborting, and the canceled read then reports nothing. It
        /// acts on the latest request only.
        /// </summary>
        public void AbortRequest()
        {
            if (_currentRequestState != null)
            {
                _currentRequestState.request.Abort();
                OnCheckerSpotReply(CheckerSpotRequestStatus.Aborted);
            }
        }

        /// <summary>
        /// Returns true only when an input element named OCV_XML_RESULT is found. Its value is
        /// HTML-decoded into checkerSpotResponse for Authentications, so "&amp;lt;A/&amp;gt;" is
        /// stored as "&lt;A/&gt;".
        /// </summary>
        public bool ParseResponse()
        {
            bool flag = false;
            WebBrowser tempWB = null;
            try
            {
                tempWB = new WebBrowser();
                tempWB.DocumentText = checkerSpotOffer;
                // Pumps window messages until the control has loaded the text, because Document is
                // not filled before ReadyState reaches Complete. The calling thread stays busy in
                // this loop until then.
                do
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                while (tempWB.ReadyState != WebBrowserReadyState.Complete);
                DebugOutput.WriteLine("-------------------BeginResponseFromCheckerSpot-----------", 3);
                DebugOutput.WriteLine(tempWB.DocumentText, 3);
                DebugOutput.WriteLine("-------------------EndResponseFromCheckerSpot-----------", 3);

                HtmlDocument doc = tempWB.Document;
                if (doc != null)
                {
                    HtmlElementCollection elements = doc.GetElementsByTagName("input");
                    foreach (HtmlElement element in elements)
                    {
                        string name = element.GetAttribute("name");
                        // Only the first matching input is used, and elements with a null or empty
                        // name are skipped.
                        if ((name != null) && (name.Length != 0) && (name.Equals("OCV_XML_RESULT")))
                        {
                            String value = element.GetAttribute("value");
                            checkerSpotResponse = HttpUtility.HtmlDecode(value);
                            flag = true;
                            break;
                        }
                    }
                }
                
            }
            catch (Exception e)
            {
                DebugOutput.WriteLine("Failed in ParseResponse(). Error =" + e.Message, 3);
            }
            finally
            {
                if (tempWB != null)
                {
                    tempWB.Dispose();
                }
            }
            
            return flag;
        }

        /// <summary>
        /// Registered with executeOnlyOnce, so it runs once. If the response arrives first,
        /// timedOut is false and nothing happens. state is the request this wait was registered for.
        /// </summary>
        private void TimeoutCallback(object state, bool timedOut)
        {
            // If the callback method executes because of a timeout, the request is aborted.
            if (timedOut)
            {
                DebugOutput.WriteLine("TimeoutCallback is called", 3);
                // The cast gives back the request this wait was registered for. It may differ from
                // _currentRequestState if a later send has started.
                if (state != null)
                {
                    ((CheckerSpotRequestState)state).request.Abort();
                    DebugOutput.WriteLine("Set status to timeout", 3);
                    OnCheckerSpotReply(CheckerSpotRequestStatus.Timeout);
                }
            }
        }       

        /// <summary>
        /// Reads value.xml and writes its HTML-encoded text to Encoded.txt, both relative to the
        /// current working directory. Exceptions are not caught here.
        /// </summary>
        public void HtmlEncode()
        {
            string xmlValue = System.IO.File.ReadAllText("value.xml");
            string encodedString = HttpUtility.HtmlEncode(xmlValue);
            System.IO.File.WriteAllText("Encoded.txt", encodedString);
        }

        /// <summary>
        /// Trims every line and joins the lines with no separator, so "  &lt;a&gt;" and "&lt;/a&gt;
        /// " give "&lt;a&gt;&lt;/a&gt;". Returns null for an empty file or when opening or reading
        /// fails, after logging.
        /// </summary>
        private string ReadFromFile(string filename)
        {
            TextReader stream = null;
            StringBuilder sb = null;
            string value = null;
            try
            {
                stream = File.OpenText(filename);
                String input = null;
                sb = new StringBuilder();
                while ((input = stream.ReadLine()) != null)
                {
                    input = input.Trim();
                    sb.Append(input);
                }
            }
            catch(Exception e)
            {
                DebugOutput.WriteLine("Exception occurs in CheckerSpotReqest:ReadFromFile - Error = " + e.Message, 3);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
            if ((sb != null) && (sb.Length > 0))
            {
                value = sb.ToString();
            }
            return value;
        }

        /// <summary>
        /// Returns null when the LocalMachine key or its URL value is missing. A non-string value
        /// is turned into text with ToString, and the key is closed before the value is used.
        /// </summary>
        private string GetServerURLFromRegistry()
        {
            string url = null;
            DebugOutput.WriteLine("GetServerURLFromRegistry():LocalMachine key=SOFTWARE\\Velvito-Calmelix\\StatusAlerts\\CheckerspotTestServer", 3);
            RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Velvito-Calmelix\\StatusAlerts\\CheckerspotTestServer");
            if (reg != null)
            {
                DebugOutput.WriteLine("GetServerURLFromRegistry(): reg is not null", 3);
                Object obj = reg.GetValue("URL");
                reg.Close();
                if (obj != null)
                {
                    url = obj.ToString();
                    DebugOutput.WriteLine("GetServerURLFromRegistry(): obj is not null - url =" + url, 3);
                }
            }
            return url;
        }
    }
}
