/*
 * Tests of alert popups, notification settings and snoozing on the office-color printer at USB001,
 * each in its own Sandbox that is disposed at the end. A test edits the printer's XML file with
 * SetStatus or SetAlerts, calls Print to drop a job file into the port's queue folder, then waits
 * for the visible popups to match. Popups finds visible LEDMPopupAlertCL20 forms, and Popup(text)
 * finds one by the exact text of any control inside it. Snooze tests call the device's snooze
 * timer handler directly and read the saved snoozes from the persistence manager with Saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPAppTools;
using Com.HP.App.HPTools;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;
using Xunit;

namespace StatusAlerts.Tests
{
    /// <summary>
    /// Alert popups, notification methods and snoozing, on the sample printer "Office Color"
    /// (USB001): three low cartridges (cyan, magenta, yellow) and a paper jam.
    /// </summary>
    public class PopupTests
    {
        const string Port = "USB001";
        /// <summary>
        /// One popup covers all three low colours; Popup matches this exact text.
        /// </summary>
        const string Low = "Cyan, magenta and yellow cartridges are low";
        const string Jam = "Paper jam";

        [Fact]
        public void PrintShowsCurrentAlertsAsPopupsAndPollsUntilPrintingEnds()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Set("AlertPollRate", "1");
                SetStatus(sandbox, "Processing");
                // The state device of this port, read to check its alert polling timer.
                StateDevice device = sandbox.Start().GetStateDevice(Port);

                Print();
                // Two popups: one for the three low cartridges and one for the jam.
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));
                Assert.NotNull(Popup(Low));
                Assert.NotNull(Popup(Jam));
                // With the printer Processing, polling is still on after the popups appear.
                Assert.True(device.AlertTimerActive);

                // A printing status keeps the polling on, whatever status follows it.
                SetStatus(sandbox, "Processing</Status><Status>Ready");
                // The timer must stay on for the whole 2.5-second wait.
                Assert.False(Sandbox.WaitFor(() => !device.AlertTimerActive, 2500));

                SetStatus(sandbox, "Ready");
                // A status of Ready alone turns polling off.
                Assert.True(Sandbox.WaitFor(() => !device.AlertTimerActive));
            }
        }

        [Fact]
        public void AlertGoneFromThePrinterIsRetractedAtTheNextCheckAndTheOthersStay()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Start();
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));
                // The form is kept so the end of the test can check the same window is still open,
                // not a new one.
                Form low = Popup(Low);

                // The table now holds only the three low rows, without the jam.
                SetAlerts(sandbox, Row("CartridgeLow", "Warning", "color=\"Cyan\""), Row("CartridgeLow", "Warning", "color=\"Magenta\""), Row("CartridgeLow", "Warning", "color=\"Yellow\""));
                Print();
                Assert.True(Sandbox.WaitFor(() => Popup(Jam) == null));
                // Assert.Same checks it is the same form object that stayed.
                Assert.Same(low, Popups().Single());
            }
        }

        [Fact]
        public void ClearingEveryAlertRetractsAllPopups()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Start();
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));

                // No rows leaves an empty AlertTable.
                SetAlerts(sandbox);
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 0));
            }
        }

        [Fact]
        public void PopupsRetractedByACheckThatShowsNothingShowAgainWhenTheirAlertsReturn()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Systray on, warnings on, errors off.
                SetMethods(sandbox.Start(), true, true, false);
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));

                // Information alerts are not shown with these settings.
                SetAlerts(sandbox, Row("CartridgeMissing", "Information", "color=\"Black\""));
                Print();
                // The check that finds only the Information row retracts both popups.
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 0));

                SetAlerts(sandbox, Row("PaperJam", "Error", "location=\"Tray 2\""));
                Print();
                // The jam, back on the printer, shows again.
                Assert.True(Sandbox.WaitFor(() => Popup(Jam) != null));
            }
        }

        [Fact]
        public void ForcedCheckShowsANewAlertAtOnce()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Printing status from the start, so the popups below come from a printer that is
                // busy.
                SetStatus(sandbox, "Processing");
                StateManager sm = sandbox.Start();
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));

                // Adds a TrayEmpty row for Tray 1 before the closing tag, keeping the rows already
                // there.
                sandbox.Edit("office-color", x => x.Replace("</AlertTable>", Row("TrayEmpty", "Warning", "location=\"Tray 1\"") + "</AlertTable>"));
                // No message is pumped here, so only the forced check can have shown the popup.
                sm.TestHarnessPrintJobIntercept(Port);
                // Tray 1's empty row must show this text.
                Assert.NotNull(Popup("Load paper into Tray 1."));
            }
        }

        [Fact]
        public void SnoozedWarningStaysHiddenIsSavedRestoredAfterRestartAndDroppedOnceCleared()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateDevice device = sandbox.Start().GetStateDevice(Port);
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));

                // Chooses the one-hour snooze for the low popup and clicks OK.
                Ok(Popup(Low), 1);
                // The snooze timer's handler is called directly, twice, rather than waiting for
                // the timer.
                device.SnoozeTimerTick(null, EventArgs.Empty);
                device.SnoozeTimerTick(null, EventArgs.Empty);
                Assert.Null(Popup(Low));
                // One saved snooze per colour, each ending an hour from now.
                List<SnoozedPersistance.SnoozedAlertPacket> saved = Saved();
                Assert.Equal(3, saved.Count);
                // Each snooze must end between 59 and 60 minutes from now.
                Assert.All(saved, p => Assert.InRange(p.timeToShow, DateTime.Now.AddMinutes(59), DateTime.Now.AddHours(1)));

                sandbox.Stop();
                // After the restart the saved snoozes are read again.
                device = sandbox.Start().GetStateDevice(Port);
                Print();
                Assert.True(Sandbox.WaitFor(() => Popup(Jam) != null));
                device.SnoozeTimerTick(null, EventArgs.Empty);
                // The jam shows, but the snoozed low popup stays hidden and all three snoozes are
                // still saved.
                Assert.Null(Popup(Low));
                Assert.Equal(3, Saved().Count);

                // With the low rows gone from the printer, the next check drops their saved
                // snoozes.
                SetAlerts(sandbox, Row("PaperJam", "Error", "location=\"Tray 2\""));
                Print();
                Assert.True(Sandbox.WaitFor(() => Saved().Count == 0));
            }
        }

        [Fact]
        public void SwitchingTheNotificationMethodsUpdatesTheShownAlerts()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                StateDevice device = sm.GetStateDevice(Port);
                // Reads StateManager's private _systray field by reflection; renaming that field
                // breaks this test.
                ToolBoxSysTray tray = (ToolBoxSysTray)typeof(StateManager).GetField("_systray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm);
                Print();
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 2));

                SetMethods(sm, false, true, true);
                SetMethods(sm, true, true, true);
                // Turning the systray method back on while alerts are shown puts the tray in its
                // error state.
                Assert.True(tray.InErrorState);
                SetMethods(sm, false, true, true);
                // Turning it off clears that state.
                Assert.False(tray.InErrorState);

                // After this call two DesktopAlertWindow forms are visible, as many as the two
                // alerts shown.
                device.UserModifiedAlertNotificationMethod(0, 0, 1);
                Assert.Equal(2, Application.OpenForms.OfType<DesktopAlertWindow>().Count(f => f.Visible));
            }
        }

        [Fact]
        public void SupplyAlertsCollapseByKindIntoOnePopupNamingTheirColours()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                SetAlerts(sandbox, Row("CartridgeLow", "Warning", "color=\"Black\""), Row("CartridgeVeryLow", "Warning", "color=\"Yellow\""),
                    Row("CartridgeLow", "Warning", "color=\"Cyan\""), Row("PaperJam", "Error", "location=\"Tray 2\""));
                sandbox.Start();
                Print();
                // Three popups: black and cyan are both low and share one, yellow is very low and
                // gets its own, and the jam has one.
                Assert.True(Sandbox.WaitFor(() => Popups().Count == 3));
                Assert.NotNull(Popup("Black and cyan cartridges are low"));
                Assert.NotNull(Popup("The yellow cartridge is very low"));
                Assert.NotNull(Popup(Jam));
            }
        }

        [Theory]
        [InlineData(true, false, "Paper jam|The cyan cartridge is low|Tray empty")]
        [InlineData(false, true, "The black cartridge is missing")]
        [InlineData(false, false, "")]
        public void SuppliesWarningsAndErrorsSettingsChooseTheSeveritiesShown(bool warnings, bool errors, string shown)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                SetAlerts(sandbox, Row("CartridgeLow", "Warning", "color=\"Cyan\""), Row("PaperJam", "Error", "location=\"Tray 2\""),
                    Row("TrayEmpty", "NonCritical", "location=\"Tray 1\""), Row("CartridgeMissing", "Information", "color=\"Black\""));
                StateManager sm = sandbox.Start();
                // Each case turns on warnings, errors or neither, with systray on.
                SetMethods(sm, true, warnings, errors);
                Print();
                // Polling starts once the print's check is done.
                Assert.True(Sandbox.WaitFor(() => sm.GetStateDevice(Port).AlertTimerActive));
                // The second Label of each popup holds its message; the messages are sorted and
                // joined with "|", so three popups give "Paper jam|The cyan cartridge is low|Tray
                // empty".
                Assert.Equal(shown, string.Join("|", Popups().Select(f => Controls(f).OfType<Label>().ElementAt(1).Text).OrderBy(t => t)));
            }
        }

        [Fact]
        public void SavedSnoozesAreMatchedToTheCurrentAlertsAfterARestart()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // A due snooze of the paper jam, and one of an alert the printer no longer has.
                SnoozedPersistance snoozes = new SnoozedPersistance();
                // Both snoozes are due a minute ago; the printer has a Tray 2 jam but no Tray 1
                // TrayEmpty row.
                snoozes.AddAlert(Port, DateTime.Now.AddMinutes(-1), TimeSpan.FromHours(1), TableRow(UiElementMapper.UiProductStatusAlertID.PaperJam, "Tray 2"));
                snoozes.AddAlert(Port, DateTime.Now.AddMinutes(-1), TimeSpan.FromHours(1), TableRow(UiElementMapper.UiProductStatusAlertID.TrayEmpty, "Tray 1"));
                // Saved before Start so the restarted state manager reads them.
                PersistenceManager.SetObject(StateManager.SNOOZED_PERSISTANCE, snoozes);
                StateDevice device = sandbox.Start().GetStateDevice(Port);

                Print();
                Assert.True(Sandbox.WaitFor(() => Popup(Low) != null));
                // The low popup shows, but the jam is held by its snooze; the TrayEmpty snooze,
                // matching no current alert, has been dropped.
                Assert.Null(Popup(Jam));
                Assert.Single(Saved());

                // The tick shows the due jam and removes its saved snooze.
                device.SnoozeTimerTick(null, EventArgs.Empty);
                Assert.NotNull(Popup(Jam));
                Assert.Empty(Saved());
            }
        }


        static void Print()
        {
            // A new Guid for each job file, so every call adds a new file to the port's queue
            // folder.
            File.WriteAllText(Path.Combine((string)Preferences.GetValue("PrintQueuesFolder"), Port, Guid.NewGuid() + ".txt"), "job");
        }

        static void SetStatus(Sandbox sandbox, string status)
        {
            // Replaces either a Ready or a Processing element, so it works from either status;
            // after "Processing</Status><Status>Ready", setting Ready turns the first element into
            // Ready too, giving two Ready elements.
            sandbox.Edit("office-color", x => x.Replace("<Status>Ready</Status>", "<Status>" + status + "</Status>").Replace("<Status>Processing</Status>", "<Status>" + status + "</Status>"));
        }

        static string Row(string id, string severity, string detail)
        {
            // Row("PaperJam", "Error", "location=\"Tray 2\"") gives <Alert id="PaperJam"
            // severity="Error" priority="1" location="Tray 2" />.
            return string.Format("<Alert id=\"{0}\" severity=\"{1}\" priority=\"1\" {2} />", id, severity, detail);
        }

        static void SetAlerts(Sandbox sandbox, params string[] rows)
        {
            // Keeps the file up to and including <AlertTable> and from </AlertTable> on, replacing
            // only what lies between.
            sandbox.Edit("office-color", x => x.Substring(0, x.IndexOf("<AlertTable>")) + "<AlertTable>" + string.Concat(rows) + x.Substring(x.IndexOf("</AlertTable>")));
        }

        static AlertTableData TableRow(UiElementMapper.UiProductStatusAlertID id, string location)
        {
            // A snooze row with Error severity and priority 1, whose detail is the given location.
            AlertTableData.UiAlertsDetails details = new AlertTableData.UiAlertsDetails();
            details._alertDetailsCategory = UiElementMapper.UiAlertDetailsCategory.Location;
            details._alertDetailsData = location;
            return new AlertTableData(id, UiElementMapper.UiAlertSeverity.Error, details, 1);
        }

        static void SetMethods(StateManager sm, bool systray, bool warnings, bool errors)
        {
            // Port, then eight flags: systray is the third, warnings the fifth and errors the
            // sixth; the others are always the same here.
            sm.UpdateAlertsSettingsForADevice(Port, true, true, systray, false, warnings, errors, true, false);
        }

        static List<SnoozedPersistance.SnoozedAlertPacket> Saved()
        {
            SnoozedPersistance saved = (SnoozedPersistance)PersistenceManager.GetObject(StateManager.SNOOZED_PERSISTANCE);
            // Nothing saved gives an empty list rather than null.
            return (saved == null) ? new List<SnoozedPersistance.SnoozedAlertPacket>() : saved.CollectionOfAlerts.Cast<SnoozedPersistance.SnoozedAlertPacket>().ToList();
        }

        static List<LEDMPopupAlertCL20> Popups()
        {
            // Hidden popup forms are not counted.
            return Application.OpenForms.OfType<LEDMPopupAlertCL20>().Where(f => f.Visible).ToList();
        }

        /// <summary>
        /// The shown popup with this text, or null.
        /// </summary>
        static Form Popup(string text)
        {
            return Popups().FirstOrDefault(f => Controls(f).Any(c => c.Text == text));
        }

        static IEnumerable<Control> Controls(Control parent)
        {
            // Depth first: each control comes before its own children.
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in Controls(child))
                {
                    yield return grandChild;
                }
            }
        }

        /// <summary>
        /// Picks the snooze choice (0 none, 1 one hour) and clicks OK.
        /// </summary>
        static void Ok(Form popup, int snoozeChoice)
        {
            // The popup must hold exactly one combo box.
            Controls(popup).OfType<ComboBox>().Single().SelectedIndex = snoozeChoice;
            popup.AcceptButton.PerformClick();
        }
    }
}
