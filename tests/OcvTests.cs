/*
 * Tests of the cartridge-verification popup, its request builder and the reading of verification
 * results, run against the front-desk printer of a fresh Sandbox. xUnit builds a new OcvTests for
 * each test, so each test gets its own sandbox, strings file and loopback listener, and the
 * service URL setting points the popup's post at that listener. Tests that post wait for the
 * popup, click a button by its text from strings.xml, then call Posted to accept the connection
 * and parse the OCV_XML field. The accepted connection stays in _client so a test can write an
 * HTTP reply on it or check that it was closed. Dispose stops the listener, closes any client and
 * disposes the sandbox.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPToolkit;
using Com.HP.App.HPToolkit.HPDevice;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;
using Xunit;
using static Com.HP.HPXML.Mapper.UiElementMapper;

namespace StatusAlerts.Tests
{
    /// <summary>
    /// Cartridge protection on the Front Desk sample printer. The verification service is a
    /// listener of the test's own on 127.0.0.1 that takes the request; only the reply test
    /// answers it. Building a request reads LocaleName from mono's registry,
    /// which stubs/regional_settings.sh sets (the start command runs it).
    /// </summary>
    public class OcvTests : IDisposable
    {
        /// <summary>
        /// The alert row exactly as the printer file holds it: the tests remove and restore it by
        /// plain text replacement, so a row that differs by one character would be left in place.
        /// </summary>
        const string Alert = "<Alert id=\"CartridgeProtection\" severity=\"Information\" priority=\"2\" />";
        /// <summary>
        /// The requests' namespace; GetElementsByTagName with this URI finds Language,
        /// Authentication and VerificationData only if they are in it.
        /// </summary>
        const string Ns = "http://www.printvendor.example/schemas/imaging/ljs/authenticationrequest/2010/04/27";

        Sandbox _sandbox = new Sandbox();
        StringFactory _strings;
        TcpListener _service;
        /// <summary>
        /// Set only by Posted, so it stays null in tests that never accept a connection; Dispose
        /// checks for that.
        /// </summary>
        TcpClient _client;

        public OcvTests()
        {
            // Takes the office-color printer out of this sandbox, leaving front-desk for these
            // tests.
            File.Delete(_sandbox.Printer("office-color"));
            _strings = new StringFactory(Path.Combine(_sandbox.Folder, "strings.xml"));
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the URL below.
            _service = new TcpListener(IPAddress.Loopback, 0);
            _service.Start();
            // A short popup delay for most tests; the timing tests set a longer one before they
            // call Start.
            _sandbox.Set("OcvAlertsDelay", "100");
            _sandbox.Set("OCV_Checkerspot_URL", "http://127.0.0.1:" + ((IPEndPoint)_service.LocalEndpoint).Port + "/ocv?ver=0001");
        }

        public void Dispose()
        {
            _service.Stop();
            if (_client != null)
            {
                _client.Close();
            }
            _sandbox.Dispose();
        }

        [Fact]
        public void PopupOpensAfterTheFirstRunWait()
        {
            // With a delay of 400, no popup is open yet right after Start, but one comes within
            // WaitFor's timeout.
            _sandbox.Set("OcvAlertsDelay", "400");
            _sandbox.Start();
            Assert.Null(Popup());
            Assert.Equal(_strings.GetString("res_ocv_message"), View(WaitForPopup()));
        }

        [Fact]
        public void WhilePrintingThePopupWaitsUntilPrintingEnds()
        {
            // The 4-second wait below outlasts this 2500 delay, so a missing popup there means it
            // was held back, not that it was not yet due.
            _sandbox.Set("OcvAlertsDelay", "2500");
            _sandbox.Set("AlertPollRate", "1");
            _sandbox.Edit("front-desk", s => s.Replace("<Status>Ready", "<Status>Processing"));
            _sandbox.Start();
            // A file in USB002's queue folder is the print job; with the printer's status
            // Processing the popup must not open.
            File.WriteAllText(Path.Combine(_sandbox.Folder, "queues", "USB002", "job1"), "job");
            Assert.False(Sandbox.WaitFor(() => Popup() != null, 4000));
            _sandbox.Edit("front-desk", s => s.Replace("<Status>Processing", "<Status>Ready"));
            // Once the status is back to Ready the popup must appear within 15 seconds.
            Assert.True(Sandbox.WaitFor(() => Popup() != null, 15000));
        }

        [Fact]
        public void AuthenticatePostsTheRequestOfThePrintersCartridgesAndShowsTheWaitView()
        {
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_authenticate");
            XmlDocument request = Posted();
            // Model indicators come in the order the request lists the cartridges, so this checks
            // order as well as content.
            Assert.Equal(new[] { "CE410A", "CE411A", "CE413A", "CE412A" }, Values(request, "x-laserjet-cartridge-model-indicator"));
            // No reply is written in this test, so the popup is still on its wait view.
            Assert.Equal(_strings.GetString("res_ocv_wait"), View(popup));
        }

        [Fact]
        public void AuthenticateWithTheServiceDownShowsTheCommunicationError()
        {
            // With the listener stopped before the popup posts, the connection fails and the popup
            // must end on the communication-error view.
            _service.Stop();
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_authenticate");
            Assert.True(Sandbox.WaitFor(() => View(popup) == _strings.GetString("res_ocv_communication_error")));
        }

        [Fact]
        public void AuthenticateWithNoQualifyingCartridgeShowsTheRiskViewWithoutAsking()
        {
            // Every brand attribute becomes NonOriginal, so no cartridge qualifies for
            // verification.
            _sandbox.Edit("front-desk", s => s.Replace("brand=\"Original\"", "brand=\"NonOriginal\""));
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_authenticate");
            Assert.Equal(_strings.GetString("res_ocv_risks"), View(popup));
            // Pending is false because nothing connected to the listener: the risk view came
            // without a request.
            Assert.False(_service.Pending());
        }

        [Fact]
        public void OkAcknowledgesEachQualifyingColourOnThePrinter()
        {
            // Only the cartridge with this serial and signature changes from acknowledge true to
            // false.
            _sandbox.Edit("front-desk", s => s.Replace("serial=\"287454022\" signature=\"4C5D6E7F\" acknowledge=\"true\"", "serial=\"287454022\" signature=\"4C5D6E7F\" acknowledge=\"false\""));
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_ok");
            Assert.Equal(AlertState.ocvAcknowledge, popup.AlertCallbackState);
            // The printer writes a .log file beside its XML file; each non-empty line ends in a
            // colour.
            string log = File.ReadAllText(_sandbox.Printer("front-desk") + ".log");
            // The last space-separated word of each line is taken, with Trim dropping a trailing
            // carriage return; the acknowledged colours must be exactly these, in this order.
            Assert.Equal(new[] { "Black", "Cyan", "Magenta" }, log.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(line => line.Split(' ').Last().Trim()));
            Assert.True(popup.IsDisposed);
        }

        [Theory]
        [InlineData("FirstTimeVerifiedGenuineHP VerifiedGenuineHP FirstTimeVerifiedGenuineHP VerifiedGenuineHP", "res_ocv_genuine")]
        [InlineData("VerifiedGenuineHP VerifiedGenuineHP VerifiedGenuineHP VerifiedNonHP", "res_ocv_risks")]
        [InlineData(null, "res_ocv_error")]
        public void TheReplyPageShowsItsResult(string results, string view)
        {
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_authenticate");
            Posted();
            // Every reply page has an empty OCV_XML field; whether a result field follows is what
            // each case varies.
            string page = "<html><body><form><input type=\"hidden\" name=\"OCV_XML\" value=\"\">";
            if (results != null)
            {
                // Each result gets an Authentication element numbered from 1; "A B" gives Id 1
                // with Result A and Id 2 with Result B.
                string xml = "<AuthenticationResponse>" + string.Concat(results.Split(' ').Select((result, i) => "<Authentication Id=\"" + (i + 1) + "\"><Result>" + result + "</Result></Authentication>")) + "</AuthenticationResponse>";
                // Encoded twice: the page's character references are decoded, then ParseResponse decodes the value.
                page += "<!-- <br> <input name=\"OCV_XML_RESULT\" value=\"\"> --><INPUT Value='" + WebUtility.HtmlEncode(WebUtility.HtmlEncode(xml)) + "' NAME=OCV_XML_RESULT type=hidden>";
            }
            // Content-Length counts the UTF-8 bytes of the body, not its characters.
            byte[] body = Encoding.UTF8.GetBytes(page + "</form></body></html>");
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            // Written on the connection Posted accepted, as the HTTP reply to the popup's post.
            _client.GetStream().Write(head, 0, head.Length);
            _client.GetStream().Write(body, 0, body.Length);
            // One non-genuine result turns the view to the risks text; a page without the result
            // field gives the error view.
            Assert.True(Sandbox.WaitFor(() => View(popup) == _strings.GetString(view)));
        }

        [Fact]
        public void CancelDuringTheWaitAbortsTheRequestAndShowsNoResult()
        {
            LEDMPopupAlertOCV popup = WaitForPopup();
            Click(popup, "res_ocv_authenticate");
            Posted();
            Click(popup, "res_ocv_cancel");
            // A read of 0 bytes means the popup closed its end; a hanging connection would hit the
            // 5-second ReadTimeout set in Posted and fail.
            Assert.Equal(0, _client.GetStream().Read(new byte[1], 0, 1));
            // A plain 300 ms pause, since the condition is never true.
            Sandbox.WaitFor(() => false, 300);
            // The popup is back on its first message, with no result view shown.
            Assert.Equal(_strings.GetString("res_ocv_message"), View(popup));
        }

        [Fact]
        public void SecuredPrinterOpensItsPopupOnlyOnTheDeferredPath()
        {
            // The password is set before WaitForPopup starts the sandbox, so the first popup
            // appears on a secured printer.
            _sandbox.Edit("front-desk", s => s.Replace("password=\"\"", "password=\"secret\""));
            Click(WaitForPopup(), "res_ocv_cancel");
            _sandbox.Stop();
            _sandbox.Start();
            // A single message pump right after the restart; the test asserts no popup is open at
            // that point.
            Application.DoEvents();
            Assert.Null(Popup());
        }

        [Fact]
        public void AuthenticateOnASecuredPrinterPastItsFirstPopupSendsNothing()
        {
            // The first start and stop run without the protection alert, so its first popup is not
            // used up there.
            _sandbox.Edit("front-desk", s => s.Replace(Alert, ""));
            _sandbox.Start();
            _sandbox.Stop();
            // The alert goes back in, and WaitForPopup starts the sandbox again to show it.
            _sandbox.Edit("front-desk", s => s.Replace("<AlertTable>", "<AlertTable>" + Alert));
            LEDMPopupAlertOCV popup = WaitForPopup();
            // The password is set only after the popup is open, right before Authenticate.
            _sandbox.Edit("front-desk", s => s.Replace("password=\"\"", "password=\"secret\""));
            Click(popup, "res_ocv_authenticate");
            // Nothing reached the listener, and the popup stays on its first message.
            Assert.False(_service.Pending());
            Assert.Equal(_strings.GetString("res_ocv_message"), View(popup));
        }

        [Fact]
        public void RequestXmlFollowsTheRules()
        {
            OCVXmlRequest ocv = new OCVXmlRequest();
            XmlDocument request = Build(ocv);
            // en-US comes from the LocaleName that stubs/regional_settings.sh puts in mono's
            // registry.
            Assert.Equal("en-US", request.GetElementsByTagName("Language", Ns)[0].InnerText);
            Assert.Equal(new[] { "1", "2", "3", "4" }, request.GetElementsByTagName("Authentication", Ns).Cast<XmlElement>().Select(e => e.GetAttribute("Id")));
            Assert.Equal(new[] { "186F", "1774", "1774", "1774" }, Values(request, "x-laserjet-cartridge-manu-date"));
            Assert.Equal(new[] { "33431122", "11223344", "11223345", "11223346" }, Values(request, "x-laserjet-supplyserialnum"));
            // "Laser Pro M451" goes in as LASERPROM451: upper case, spaces removed.
            Assert.Equal("LASERPROM451", Values(request, "x-laserjet-printer-model-string").First());
            // Only one cartridge carries a signature.
            Assert.Equal(new[] { "1F2E3D4C" }, Values(request, "x-laserjet-cartridge-signature"));

            _sandbox.Edit("front-desk", s => s.Replace("<Supply color=\"Black\" state=\"Authenticated\"", "<Supply color=\"Black\" state=\"NotAuthenticated\""));
            // The same request object builds again from this printer's cartridges alone.
            request = Build(ocv);
            // With Black NotAuthenticated, three cartridges remain, numbered again from 1, and
            // serial 33431122 is no longer first.
            Assert.Equal(new[] { "1", "2", "3" }, request.GetElementsByTagName("Authentication", Ns).Cast<XmlElement>().Select(e => e.GetAttribute("Id")));
            Assert.Equal("11223344", Values(request, "x-laserjet-supplyserialnum").First());
        }

        [Fact]
        public void UpdateSuppliesOcvStatusSetsTheColourOfEachId()
        {
            // Black is left out of the request, so Ids 1 to 3 go to the other three colours.
            _sandbox.Edit("front-desk", s => s.Replace("<Supply color=\"Black\" state=\"Authenticated\"", "<Supply color=\"Black\" state=\"NotAuthenticated\""));
            OCVXmlRequest ocv = new OCVXmlRequest();
            SuppliesStatusArrayProcessor ssa = Supplies();
            ocv.BuildOCVXmlRequest(ssa, "Laser Pro M451", "CNF8H90123");
            // Id 1 marks cyan as not genuine and Id 3 marks yellow as genuine; Id 9 matches no
            // cartridge and changes nothing.
            ocv.UpdateSuppliesOCVStatus(new ArrayList { new AuthenticationResponse("3", "VerifiedGenuineHP"), new AuthenticationResponse("1", "VerifiedNonHP"), new AuthenticationResponse("9", "VerifiedGenuineHP") });
            // Black, outside the request, and magenta, which no response names, stay Undefined.
            Assert.Equal(new[] { OCVAuthenticationStatus.Undefined, OCVAuthenticationStatus.NotGenuineHP, OCVAuthenticationStatus.Undefined, OCVAuthenticationStatus.GenuineHP },
                new[] { ssa.BlackOcvStatus, ssa.CyanOcvStatus, ssa.MagentaOcvStatus, ssa.YellowOcvStatus });
        }

        [Theory]
        [InlineData("FirstTimeVerifiedGenuineHP", OCVAuthenticationStatus.FirstGenuineHP)]
        [InlineData("verifiedgenuinehp", OCVAuthenticationStatus.GenuineHP)]
        [InlineData("VerifiedNonHP", OCVAuthenticationStatus.NotGenuineHP)]
        [InlineData("UnableToVerify", OCVAuthenticationStatus.NotFound)]
        [InlineData("LimitExceeded", OCVAuthenticationStatus.NotFound)]
        [InlineData("Verified", OCVAuthenticationStatus.UnKnown)]
        [InlineData(null, OCVAuthenticationStatus.UnKnown)]
        public void ResultCodeMapsTheResultText(string result, OCVAuthenticationStatus status)
        {
            // The lower-case row shows the text is matched without regard to case; "Verified"
            // alone and null both give UnKnown.
            Assert.Equal(status, new AuthenticationResponse("1", result).ResultCode);
        }

        /// <summary>
        /// The first open popup of this type, hidden or not, or null.
        /// </summary>
        static LEDMPopupAlertOCV Popup()
        {
            return Application.OpenForms.OfType<LEDMPopupAlertOCV>().FirstOrDefault();
        }

        LEDMPopupAlertOCV WaitForPopup()
        {
            // StateManager is null until Start, so tests that started the sandbox themselves are
            // not started twice.
            if (_sandbox.StateManager == null)
            {
                _sandbox.Start();
            }
            Assert.True(Sandbox.WaitFor(() => Popup() != null));
            return Popup();
        }

        /// <summary>
        /// The view is the popup's single top-level Label; Single fails the test if there are none
        /// or several.
        /// </summary>
        static string View(Form popup)
        {
            return popup.Controls.OfType<Label>().Single().Text;
        }

        void Click(Form form, string key)
        {
            // Searches only two levels: each top-level control and its direct children, so a
            // button nested deeper is not found.
            Control[] all = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Concat(new[] { c })).ToArray();
            // Exactly one visible button may carry the text of this key.
            all.OfType<Button>().Single(b => b.Visible && (b.Text == _strings.GetString(key))).PerformClick();
        }

        /// <summary>
        /// The request the service got: the OCV_XML form field of the posted body.
        /// </summary>
        XmlDocument Posted()
        {
            // Waits for the popup to connect, then reads the whole HTTP request from that
            // connection.
            Assert.True(Sandbox.WaitFor(() => _service.Pending()));
            _client = _service.AcceptTcpClient();
            NetworkStream stream = _client.GetStream();
            stream.ReadTimeout = 5000;
            StringBuilder text = new StringBuilder();
            byte[] buffer = new byte[4096];
            // Stays -1 until the blank line after the headers has been read; then it holds the
            // total size of the request in bytes.
            int length = -1;
            // The text is encoded again to count its bytes, because Content-Length is in bytes.
            while ((length < 0) || (Encoding.UTF8.GetByteCount(text.ToString()) < length))
            {
                text.Append(Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length)));
                int end = text.ToString().IndexOf("\r\n\r\n");
                if ((length < 0) && (end >= 0))
                {
                    // The Content-Length header must appear exactly once; its name is matched
                    // without regard to case.
                    string header = text.ToString().Substring(0, end).Split('\n').Single(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase));
                    // With the blank line at 120 and Content-Length 300, the loop reads until 120
                    // + 4 + 300 = 424 bytes.
                    length = end + 4 + int.Parse(header.Split(':')[1].Trim());
                }
            }
            string body = text.ToString().Substring(text.ToString().IndexOf("\r\n\r\n") + 4);
            // The body must start with the OCV_XML field; everything after "OCV_XML=" is taken as
            // its value.
            Assert.StartsWith("OCV_XML=", body);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(WebUtility.UrlDecode(body.Substring("OCV_XML=".Length)));
            return doc;
        }

        SuppliesStatusArrayProcessor Supplies()
        {
            // Lists the devices of the sandbox's printers folder and takes front-desk, the USB002
            // device.
            EnumerateClientDeviceList list = new EnumerateClientDeviceList((string)Preferences.GetValue("PrintersFolder"));
            try
            {
                ClientDevice device = (ClientDevice)list.DeviceList["USB002"];
                XmlObjectManager xom = (XmlObjectManager)device["XmlObjectManager"];
                // The processor is built from the supplies status of the device's alerts mapper;
                // the list is closed in finally even when a cast fails.
                return new SuppliesStatusArrayProcessor(device, ((LedmAlertsUiElementMapper)xom.GetUiElementMapper("AlertsPageMapper")).SuppliesStatus);
            }
            finally
            {
                list.Close();
            }
        }

        XmlDocument Build(OCVXmlRequest ocv)
        {
            XmlDocument doc = new XmlDocument();
            // The model and serial strings are fixed; the test above checks the model string as it
            // lands in the request.
            doc.LoadXml(ocv.BuildOCVXmlRequest(Supplies(), "Laser Pro M451", "CNF8H90123"));
            return doc;
        }

        static string[] Values(XmlDocument request, string type)
        {
            // Values of every VerificationData element of this type, in document order.
            return request.GetElementsByTagName("VerificationData", Ns).Cast<XmlElement>().Where(e => e.GetAttribute("type") == type).Select(e => e.InnerText).ToArray();
        }
    }
}
