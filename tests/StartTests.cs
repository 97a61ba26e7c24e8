/*
 * Each test builds a fresh Sandbox, starts the program's StateManager on the sample printers
 * USB001 ("Office Color") and USB002 ("Front Desk"), then drives it through the tray, the master
 * switch, settings calls or edits to the printer files, and checks the results. Stop followed by
 * Start on the same Sandbox keeps its folder, so anything the first run saved is what the second
 * run reads back, as after a restart. Checks that depend on file watching or the service go
 * through Sandbox.WaitFor, which pumps the message loop until the condition holds or time runs
 * out. Disposing the Sandbox stops the program and deletes the temporary folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Com.HP.App.Alerts;
using Com.HP.App.HPTools;
using Com.HP.HPXML;
using Com.HP.HPXML.Mapper;
using HPServiceCommunicator;
using Xunit;

namespace StatusAlerts.Tests
{
    /// <summary>
    /// The program's start, settings, printers coming and going, the master switch and exit.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Reads the private tray field of the StateManager and the tray's private table of menu
        /// items, keyed by port, through reflection. The result is null when no entry exists for
        /// the port, which the removal test relies on.
        /// </summary>
        static MenuItem TrayEntry(StateManager sm, string port)
        {
            object tray = typeof(StateManager).GetField("_systray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm);
            Hashtable items = (Hashtable)typeof(ToolBoxSysTray).GetField("_printerItems", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tray);
            return (MenuItem)items[port];
        }

        [Fact]
        public void StartInitializesSavesSubscribesAndListsEachPrinter()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                Assert.Equal(2, sm.GetPrinterList.Count);
                foreach (string port in new[] { "USB001", "USB002" })
                {
                    StateDevice device = sm.GetStateDevice(port);
                    Assert.True(device.Initialized);
                    Assert.True(device.RegisteredWithService);
                    Assert.NotNull(PersistenceManager.GetObject(device.ClientDevice.ModelName, port, "LEDMXMLStateDevice"));
                    Assert.StartsWith("Turn alerts off for", TrayEntry(sm, port).Text);
                }
                // The assertions treat IsAlertSystemOn as the number of printers currently counted
                // with alerts on: 2 here, 1 after one printer is switched off.
                Assert.Equal(2, sm.IsAlertSystemOn);
            }
        }

        [Fact]
        public void TrayEntryTurnsAlertsOffAndOnAndTheSettingHoldsAfterRestart()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Clicking the entry of a printer whose alerts are on turns them off.
                TrayEntry(sandbox.Start(), "USB001").PerformClick();
                Assert.False(sandbox.StateManager.GetStateDevice("USB001").AlertSystemOn);
                Assert.Equal(1, sandbox.StateManager.IsAlertSystemOn);
                // Saving alerts off again does not count the printer off twice.
                sandbox.StateManager.UpdateAlertsSettingsForADevice("USB001", false, true, true, false, true, true, true, false);
                Assert.Equal(1, sandbox.StateManager.IsAlertSystemOn);
                // Stopping stores what the first run saved in the sandbox folder; the next Start
                // reads it back.
                sandbox.Stop();

                StateManager sm = sandbox.Start();
                Assert.False(sm.GetStateDevice("USB001").AlertSystemOn);
                Assert.Equal(1, sm.IsAlertSystemOn);
                // The entry text flips to "Turn alerts on" once the restored setting is off.
                Assert.Equal("Turn alerts on for Office Color", TrayEntry(sm, "USB001").Text);
                TrayEntry(sm, "USB001").PerformClick();
                Assert.True(sm.GetStateDevice("USB001").AlertSystemOn);
                Assert.Equal(2, sm.IsAlertSystemOn);
                sandbox.Stop();

                // The second restart checks that turning alerts back on was saved as well.
                Assert.True(sandbox.Start().GetStateDevice("USB001").AlertSystemOn);
                Assert.StartsWith("Turn alerts off for", TrayEntry(sandbox.StateManager, "USB001").Text);
            }
        }

        [Fact]
        public void PrintJobsReachAPrinterWhoseAlertsWentOffAndOnAgain()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string log = Path.Combine(sandbox.Folder, "debug.log");
                StateManager sm = sandbox.Start();
                // Off, off, on, off, on: the last off stops the print monitors, the last on starts them again.
                foreach (object[] step in new[] { new object[] { "USB001", false }, new object[] { "USB002", false }, new object[] { "USB001", true }, new object[] { "USB001", false }, new object[] { "USB001", true } })
                {
                    // The first bool is the alerts-on switch. The other arguments stay fixed, so
                    // only that switch changes between steps.
                    sm.UpdateAlertsSettingsForADevice((string)step[0], (bool)step[1], true, true, false, true, true, true, false);
                }
                // The debug log is set only after the switching, so it holds only what the queue
                // change below writes.
                sandbox.Set("DebugLogFile", log);
                // A new file in USB001's queue folder is the job change that a running print
                // monitor should notice and log.
                File.WriteAllText(Path.Combine(sandbox.Folder, "queues", "USB001", "job"), "");
                Assert.True(Sandbox.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("Receive printer job change for Office Color")));
            }
        }

        [Fact]
        public void SettingsOfAStateDeviceAreSavedAndRestored()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Start().UpdateAlertsSettingsForADevice("USB002", true, false, true, false, false, true, false, true);
                sandbox.Stop();

                StateDevice device = sandbox.Start().GetStateDevice("USB002");
                // The expected values are compared in the property order of the second array. They
                // are not a copy of the argument list passed above.
                Assert.Equal(new[] { true, false, true, false, true, false, true },
                    new[] { device.AlertSystemOn, device.Popup, device.Systray, device.SuppliesAlertsWarnings, device.SuppliesAlertsErrors, device.PrintingAlerts, device.ShowAlertsAnytime });
                Assert.Equal("Front Desk", device.DevName);
                // A restored device must point back to the StateManager that loaded it.
                Assert.Same(sandbox.StateManager, device.Parent);
            }
        }

        [Fact]
        public void PrinterOfflineSuspendsItsPollingAndOnlineResumesIt()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                StateDevice device = sm.GetStateDevice("USB001");
                // Sandbox.Edit retries the write up to five times, 50 ms apart, when the program's
                // own read of the file blocks it.
                sandbox.Edit("office-color", text => text.Replace("connected=\"true\"", "connected=\"false\""));
                Assert.True(Sandbox.WaitFor(() => !device.DeviceConnected));
                Assert.False(device.Initialized);
                Assert.False(device.RegisteredWithService);
                // An offline printer drops out of the count, which falls from 2 to 1.
                Assert.Equal(1, sm.IsAlertSystemOn);

                sandbox.Edit("office-color", text => text.Replace("connected=\"false\"", "connected=\"true\""));
                Assert.True(Sandbox.WaitFor(() => device.DeviceConnected));
                Assert.True(device.Initialized);
                Assert.True(device.RegisteredWithService);
                // Back online, the printer is initialized, registered and counted again.
                Assert.Equal(2, sm.IsAlertSystemOn);

                // Alerts switched off while offline: the printer stays uncounted offline and online.
                sandbox.Edit("office-color", text => text.Replace("connected=\"true\"", "connected=\"false\""));
                Assert.True(Sandbox.WaitFor(() => !device.DeviceConnected));
                sm.UpdateAlertsSettingsForADevice("USB001", false, true, true, false, true, true, true, false);
                Assert.Equal(1, sm.IsAlertSystemOn);
                sandbox.Edit("office-color", text => text.Replace("connected=\"false\"", "connected=\"true\""));
                Assert.True(Sandbox.WaitFor(() => device.DeviceConnected));
                // A printer that comes back online with alerts off does not register with the
                // master switch.
                Assert.False(device.RegisteredWithMasterSwitch);
                sandbox.Edit("office-color", text => text.Replace("connected=\"true\"", "connected=\"false\""));
                Assert.True(Sandbox.WaitFor(() => !device.DeviceConnected));
                // Going offline again must not lower the count a second time.
                Assert.Equal(1, sm.IsAlertSystemOn);
            }
        }

        [Fact]
        public void PrintersAddedAndRemovedWhileRunningGetAndLoseAlertHandling()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                // The new printer is a copy of office-color with its port, name and identifying
                // string replaced, so it does not clash with USB001.
                File.WriteAllText(sandbox.Printer("lab"), File.ReadAllText(sandbox.Printer("office-color"))
                    .Replace("USB001", "USB003").Replace("Office Color", "Lab").Replace("3f9d2c1a", "0a0b0c0d"));
                Assert.True(Sandbox.WaitFor(() => sm.GetStateDevice("USB003") != null));
                Assert.True(sm.GetStateDevice("USB003").RegisteredWithService);
                // A printer found while running gets its own tray entry with its name.
                Assert.Equal("Turn alerts off for Lab", TrayEntry(sm, "USB003").Text);

                File.Delete(sandbox.Printer("front-desk"));
                Assert.True(Sandbox.WaitFor(() => sm.GetStateDevice("USB002") == null));
                Assert.Null(TrayEntry(sm, "USB002"));
                // Removing USB002 while adding USB003 leaves the count at 2.
                Assert.Equal(2, sm.IsAlertSystemOn);
            }
        }

        [Fact]
        public void AlertTableChangeOnThePrinterRunsACheckThroughTheService()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                string log = Path.Combine(sandbox.Folder, "debug.log");
                sandbox.Start();
                sandbox.Set("DebugLogFile", log);
                // Deleting the PaperJam element changes the printer's alert table. The log must
                // show the alert sequence run for USB001 and started from the service callback.
                sandbox.Edit("office-color", text => text.Replace("<Alert id=\"PaperJam\" severity=\"Error\" priority=\"1\" location=\"Tray 2\" />", ""));
                Assert.True(Sandbox.WaitFor(() => File.Exists(log) && File.ReadAllText(log).Contains("LEDMXMLStateDevice(USB001) BeginAlertsSequence >>")));
                Assert.Contains("ServiceEventingCallback :: Call begin alerts sequence", File.ReadAllText(log));
            }
        }

        [Fact]
        public void MasterSwitchTurnsOnePrinterOffAndUserSwitchSuspendsAndResumesAll()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                // Turning polling off through the master switch affects only USB001. The change is
                // also written to USB001's saved object, looked up by its model name.
                sandbox.Dpmsm.TurnOffPolling("USB001");
                Assert.False(sm.GetStateDevice("USB001").AlertSystemOn);
                Assert.False(((StateDevice)PersistenceManager.GetObject("Color Laser CP2025", "USB001", "LEDMXMLStateDevice")).AlertSystemOn);
                Assert.True(sm.GetStateDevice("USB002").Initialized);
                // USB002 keeps polling, so the count falls only to 1.
                Assert.Equal(1, sm.IsAlertSystemOn);

                // The user switch suspends every printer, and the count reaches 0.
                sandbox.Dpmsm.UserSwitched(false);
                Assert.False(sm.GetStateDevice("USB002").Initialized);
                Assert.Equal(0, sm.IsAlertSystemOn);

                sandbox.Dpmsm.UserSwitched(true);
                Assert.True(sm.GetStateDevice("USB002").Initialized);
                // Switching back on initializes USB002 again with its alerts on; USB001 is not
                // checked here.
                Assert.True(sm.GetStateDevice("USB002").AlertSystemOn);
            }
        }

        [Fact]
        public void ExitRemovesSubscriptionsAndStoresSnoozedAlerts()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                StateDevice device = sm.GetStateDevice("USB001");
                AlertTableData.UiAlertsDetails details = new AlertTableData.UiAlertsDetails();
                details._alertDetailsCategory = UiElementMapper.UiAlertDetailsCategory.Location;
                details._alertDetailsData = "Tray 2";
                // Snoozes a Tray 2 paper jam for an hour so that there is something to store at
                // exit.
                sm.AddSnoozedLEDMAlert("USB001", DateTime.Now.AddHours(1), TimeSpan.FromHours(1),
                    new AlertTableData(UiElementMapper.UiProductStatusAlertID.PaperJam, UiElementMapper.UiAlertSeverity.Error, details, 1));
                sandbox.Stop();

                Assert.False(device.RegisteredWithService);
                // The device's event subscription can no longer be removed, which shows that Stop
                // already removed it.
                Assert.False(HPLaserJetServiceWrapper.Instance().RemoveEventSubscription(device.LEDMGuid));
                SnoozedPersistance saved = (SnoozedPersistance)PersistenceManager.GetObject(StateManager.SNOOZED_PERSISTANCE);
                // Assert.Single both checks that exactly one packet was stored and returns it for
                // the next check.
                SnoozedPersistance.SnoozedAlertPacket packet = (SnoozedPersistance.SnoozedAlertPacket)Assert.Single(saved.CollectionOfAlerts);
                // The stored packet's text form joins alert, severity and detail category with its
                // value.
                Assert.Equal("PaperJam/Error/Location=Tray 2", packet.alertTableData.ToString());
            }
        }

        [Fact]
        public void EventsForUnknownPrintersAreIgnored()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                StateManager sm = sandbox.Start();
                // The callback still returns true for an unknown guid.
                Assert.True(sm.ServiceEventingCallback(new EventingPacket.SubPacket("no-such-guid", EventingPacket.SubPacket.EventTypes.EventAlertTableAddedOrRemoved)));
                sm.TestHarnessPrintJobIntercept("USB009");
                sandbox.Dpmsm.TurnOffPolling("USB009");
                Assert.Null(sm.GetStateDevice("USB009"));
                // None of the calls for the unknown port USB009 adds a device or changes the
                // count.
                Assert.Equal(2, sm.IsAlertSystemOn);
            }
        }
    }
}
