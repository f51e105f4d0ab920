/*
 * Drives the real WinForms forms of Valnelix.UI. The splash and message box are called directly,
 * and settings popups are opened either through ShowAndSave or as a popup built by hand. Form code
 * runs on an STA thread from UiHelper.RunUi, while UiHelper.Script's timer clicks controls during
 * the modal loop of the dialog under test. Database tests copy the empty template into a
 * per-instance temp folder and change objects through the UI. They then call PWCore.Exit and
 * Reopen on the same file, so the final check reads what was stored rather than objects held in
 * memory. Every such test calls PWCore.Exit again in finally, so the shared static connection is
 * closed even after a failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Valnelix.Core;
using Valnelix.Dal;
using Valnelix.Settings;
using Valnelix.UI;
using Valnelix.UI.Controls;
using Valnelix.UI.Forms;
using Valnelix.UI.Popups;
using Xunit;

namespace Valnelix.Tests.UI
{
    /// <summary>
    /// The jobs of Valnelix.UI on the real forms under Xvfb. The Dal keeps one static connection, so
    /// these tests share the Dal tests' collection.
    /// </summary>
    [Collection("Valnelix.Dal")]
    public class UiJobsTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance holds the database copies, so no two tests share a
        /// file.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "valnelix-ui-" + Guid.NewGuid().ToString("N"));

        public UiJobsTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // Any exception from the delete is swallowed, so a folder that cannot be removed does
            // not fail the test.
            try { Directory.Delete(_dir, true); } catch { }
        }

        private static string Read(Control c)
        {
            // The test thread did not create the control, so Text is read through Invoke, which
            // runs the delegate on the control's thread and returns its value.
            return (string)c.Invoke(new Func<string>(() => c.Text));
        }

        // The splash shows the product name and version it is created with, then the
        // version the core reports (UpdateVersion, which Create hooks to the core's splash
        // update); UpdateText changes its status line; Kill closes it.
        [Fact]
        public void SplashShowsNameAndVersionUpdatesTextAndKillCloses()
        {
            // The name is passed in braces; the label check below expects it shown without them.
            SplashForm.Create("{ZenmeVio}", "2.40", DateTime.Now);
            try
            {
                // The instance and its window handle may appear after Create returns, so the test
                // polls for both before reading controls.
                Assert.True(UiHelper.WaitFor(() => SplashForm.Instance != null && SplashForm.Instance.IsHandleCreated));
                SplashForm splash = SplashForm.Instance;
                Label name = UiHelper.Ctl<Label>(splash, "lbApplicationName");
                Label message = UiHelper.Ctl<Label>(splash, "lbMessage");
                Assert.Equal("ZenmeVio 2.40", Read(name));

                SplashForm.UpdateVersion("2.40.17");
                // The update may reach the label later, so it is polled with WaitFor rather than
                // asserted at once.
                Assert.True(UiHelper.WaitFor(() => Read(name) == "ZenmeVio 2.40.17"));
                SplashForm.UpdateText("Loading appliances");
                Assert.True(UiHelper.WaitFor(() => Read(message) == "Loading appliances"));

                SplashForm.Kill();
                // Kill clears Instance at once, but the form may be disposed later, which is why
                // IsDisposed is polled.
                Assert.Null(SplashForm.Instance);
                Assert.True(UiHelper.WaitFor(() => splash.IsDisposed));
            }
            finally
            {
                // Kill again in finally, so a failed assertion does not leave the splash open for
                // later tests.
                SplashForm.Kill();
            }
        }

        // The message box shows the translated prompt with the buttons and icon asked for
        // and returns the button pressed; the timed box closes by itself with the default result.
        [Fact]
        public void MessageBoxReturnsButtonPressedAndTimedOneClosesItself()
        {
            // The translator is initialised so prompts in braces are shown as translated text, as
            // the prompt check expects.
            Valnelix.UI.Util.InitTranslator();
            PWMessageBox.ApplicationWindow = null;
            string prompt = null;
            bool[] shown = null;
            // timed starts as Abort, so its initial value cannot satisfy the Ignore check.
            DialogResult pressed = DialogResult.None, timed = DialogResult.Abort;
            UiHelper.RunUi(() =>
            {
                // The script starts before Show, because Show blocks in a modal loop; the timer
                // keeps ticking inside that loop and finds the box.
                UiHelper.Script(() =>
                {
                    PWMessageBox box = UiHelper.Open<PWMessageBox>();
                    if (box == null) return false;
                    prompt = box.Prompt;
                    // Records the visibility of five controls. For YesNo with Question, the test
                    // expects Yes, No and the icon shown, and OK and Cancel hidden.
                    shown = new[] { "btYes", "btNo", "btOk", "btCancel", "btIcon" }.Select(n => UiHelper.Ctl<Control>(box, n).Visible).ToArray();
                    // Clicking No ends the first box with DialogResult.No. The script then has no
                    // steps left, so nothing clicks the second box.
                    UiHelper.Ctl<PWTextButton>(box, "btNo").PerformClick();
                    return true;
                });
                pressed = PWMessageBox.Show(null, "{Delete the meter?}", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                // Nothing clicks this box, so it must close itself and return the given default
                // Ignore.
                timed = PWMessageBox.Show(null, "{Startup delay.}", MessageBoxButtons.OK, MessageBoxIcon.Information, 1, DialogResult.Ignore);
            });
            Assert.Equal("Delete the meter?", prompt);
            Assert.Equal(new[] { true, true, false, false, true }, shown);
            Assert.Equal(DialogResult.No, pressed);
            Assert.Equal(DialogResult.Ignore, timed);
        }

        /// <summary>
        /// Shows the settings popup of obj from a main window as the programs do; once the popup
        /// is filled, set changes it and Save (or Cancel when set is null) is pressed.
        /// </summary>
        private static bool ShowAndSave(PWClassObject obj, Action<SettingsPopup> set, Action<SettingsPopup> check)
        {
            bool saved = false;
            UiHelper.RunUi(() =>
            {
                // A named main form is shown and handed to Util.Init, so the popup opens from a
                // main window as in the programs.
                var main = new PWForm { Name = "MainForm", Size = new System.Drawing.Size(800, 600) };
                main.Show();
                Valnelix.UI.Util.Init(main);
                SettingsPopup popup = null;
                UiHelper.Script(
                    () => (popup = UiHelper.Open<SettingsPopup>()) != null && UiHelper.Ctl<Control>(popup, "pnMain").Enabled,
                    () =>
                    {
                        // check runs before set, so it sees the values the popup loaded from the
                        // object.
                        check(popup);
                        if (set != null) set(popup);
                        // Save is pressed only when there is a change; otherwise Cancel is
                        // pressed.
                        UiHelper.Ctl<PWTextButton>(popup, set != null ? "btSave" : "btCancel").PerformClick();
                        return true;
                    });
                // ShowSettings blocks until the popup closes. The tests expect true after Save and
                // false after Cancel.
                saved = SettingsPopup.ShowSettings(main, obj);
                // Undoes Util.Init and closes the main form before the UI thread ends.
                Valnelix.UI.Util.Exit();
                main.Close();
            });
            return saved;
        }

        private static PWModule StoredModule(int type, string name)
        {
            PWModule mod = PWCore.AddNewModule(type, name);
            // The name is set on the object and stored, so it is in the database before a popup
            // reads it.
            mod.Name = name;
            mod.Store();
            return mod;
        }

        // The settings popup of each kind of object opens filled with the object; a new
        // name typed in it and saved is in the database afterwards (the Modbus meter's popup only
        // shows it: Cancel leaves it unchanged).
        [Theory]
        [InlineData("appliance", typeof(ApplianceSettingsPopup), "tbName")]
        [InlineData("group", typeof(GroupSettingsPopup), "tbFullName")]
        [InlineData("room", typeof(RoomSettingsPopup), "tbName")]
        [InlineData("schedule", typeof(ScheduleSettingsPopup), "tbName")]
        [InlineData("trigger", typeof(TriggerSettingsPopup), "tbName")]
        [InlineData("module", typeof(ModuleSettingsPopup), "tbName")]
        [InlineData("scan", typeof(ScanSettingsPopup), "tbName")]
        [InlineData("network", typeof(NetworkSettingsPopup), "tbName")]
        [InlineData("p1meter", typeof(P1MeterSettingsPopup), "tbName")]
        [InlineData("submeter", typeof(SubMeterSettingsPopup), "tbName")]
        [InlineData("modbusmeter", typeof(ModBusMeterSettingsPopup), "tbName")]
        [InlineData("combinedmeter", typeof(CombinedMeterSettingsPopup), "tbName")]
        [InlineData("enoceansensor", typeof(EnoceanSensorSettingsPopup), "tbName")]
        public void SettingsPopupSavesChangeToDatabase(string kind, Type popupType, string nameBox)
        {
            // Each case gets a fresh copy of the template database.
            string db = UiHelper.OpenNewDatabase(_dir);
            PWClassObject obj;
            try
            {
                switch (kind)
                {
                    case "appliance": obj = PWCore.AddNewAppliance(); break;
                    case "group": obj = PWCore.AddNewGroup("Lights", null); break;
                    case "room": obj = PWCore.AddNewRoom("Kitchen", null); break;
                    case "schedule": obj = PWCore.AddNewSchedule("Night"); break;
                    case "trigger": obj = PWTrigger.CreateFromModule(StoredModule(PWModule.TYPE_SWITCH, "000D6F0000112233"), 1, null); break;
                    case "module": obj = StoredModule(PWModule.TYPE_NR, "000D6F0000AABBCC"); break;
                    case "scan": obj = StoredModule(PWModule.TYPE_SCAN, "000D6F0000445566"); break;
                    case "network":
                        // The network object comes from Get(0) and is named, given a MAC and
                        // stored, rather than created with an AddNew call.
                        PWNetwork netw = PWNetwork.Get(0);
                        netw.Name = "Home";
                        netw.MACAddress = "000D6F0000778899";
                        netw.Store();
                        obj = netw;
                        break;
                    case "p1meter": obj = StoredModule(PWModule.TYPE_EMETER, "P1 meter"); break;
                    case "modbusmeter": obj = StoredModule(PWModule.TYPE_MODBUSMETER, "Modbus meter"); break;
                    case "combinedmeter": obj = StoredModule(PWModule.TYPE_COMBIMETER, "Combined meter"); break;
                    case "enoceansensor": obj = StoredModule(PWModule.TYPE_ENOCEAN_T, "EN0180A1B2"); break;
                    // The default case covers "submeter": the sub meter is stored, then added to a
                    // gateway whose type and name were stored first.
                    default:
                        PWModule sub = StoredModule(PWModule.TYPE_SUBMETER, "Sub meter");
                        PWGateway gw = PWGateway.Get(0);
                        gw.Name = "Smile";
                        gw.Type = "smile2";
                        gw.Store();
                        gw.AddModule(sub);
                        obj = sub;
                        break;
                }
                string oldName = obj.Name;
                // The Modbus meter's popup only shows the name, so the new name equals the old one
                // and Cancel is pressed; saved must then be false.
                bool view = kind == "modbusmeter";
                string newName = view ? oldName : kind + " renamed";

                bool saved = ShowAndSave(obj,
                    view ? (Action<SettingsPopup>)null : p => UiHelper.Ctl<TextBox>(p, nameBox).Text = newName,
                    p =>
                    {
                        Assert.IsType(popupType, p);
                        Assert.Equal(oldName, UiHelper.Ctl<TextBox>(p, nameBox).Text);
                    });
                Assert.Equal(!view, saved);
                // The id and runtime type are taken before Exit, so the same object can be loaded
                // from the reopened database through PWClassObject.Get.
                int id = obj.Id;
                Type type = obj.GetType();

                // Exit and then Reopen of the same file make the following check read from disk.
                PWCore.Exit();
                UiHelper.Reopen(db);
                Assert.Equal(newName, PWClassObject.Get(type, id).Name);
            }
            finally
            {
                // After a successful run, Exit is called a second time here.
                PWCore.Exit();
            }
        }

        // A sub meter logging every 15 minutes set back to 60 in its popup keeps 60.
        [Fact]
        public void SubMeterPopupSavesIntervalOf60()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWModule sub = StoredModule(PWModule.TYPE_SUBMETER, "Sub meter");
                // The interval is stored as 15 first, so choosing 60 in the popup is a real
                // change.
                sub.LogInterval = 15;
                sub.Store();
                PWGateway gw = PWGateway.Get(0);
                gw.Type = "smile2";
                gw.Store();
                gw.AddModule(sub);
                // The check action is empty; only the saved interval is verified.
                Assert.True(ShowAndSave(sub, p => UiHelper.Ctl<PWComboBox>(p, "cbLogInterval").SelectedValue = 60, p => { }));

                PWCore.Exit();
                UiHelper.Reopen(db);
                Assert.Equal(60, PWModule.Get(sub.Id).LogInterval);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // Several appliances edited together in one popup take the type and room chosen for them.
        [Fact]
        public void ApplianceSettingsPopupSavesSeveralAppliances()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWCore.AddNewTariff();
                PWAppliance first = PWCore.AddNewAppliance(), second = PWCore.AddNewAppliance();
                PWRoom kitchen = PWCore.AddNewRoom("Kitchen", null);
                first.Store();
                second.Store();
                bool saved = false;
                UiHelper.RunUi(() =>
                {
                    var main = new PWForm { Name = "MainForm", Size = new System.Drawing.Size(800, 600) };
                    main.Show();
                    Valnelix.UI.Util.Init(main);
                    // The popup is built directly from two appliances and passed to ShowSettings
                    // with a null object. The first step therefore waits only for pnMain, since
                    // the popup is already known.
                    SettingsPopup popup = new ApplianceSettingsPopup(new System.Collections.Generic.List<PWAppliance> { first, second });
                    UiHelper.Script(
                        () => UiHelper.Ctl<Control>(popup, "pnMain").Enabled,
                        () =>
                        {
                            UiHelper.Ctl<PWComboBox>(popup, "cbType").SelectedValue = "lamp";
                            // The room combo's SelectedValue is the PWRoom object; the check below
                            // compares RoomId with its id.
                            UiHelper.Ctl<PWComboBox>(popup, "cbRoom").SelectedValue = kitchen;
                            UiHelper.Ctl<PWTextButton>(popup, "btSave").PerformClick();
                            return true;
                        });
                    saved = SettingsPopup.ShowSettings(main, null, popup);
                    Valnelix.UI.Util.Exit();
                    main.Close();
                });
                Assert.True(saved);

                PWCore.Exit();
                UiHelper.Reopen(db);
                // Both appliances are read back after the reopen, so the choice was stored for
                // each.
                Assert.Equal("lamp", PWAppliance.Get(first.Id).Type);
                Assert.Equal("lamp", PWAppliance.Get(second.Id).Type);
                Assert.Equal(kitchen.Id, PWAppliance.Get(first.Id).RoomId);
                Assert.Equal(kitchen.Id, PWAppliance.Get(second.Id).RoomId);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // An EnOcean sensor's room picked in its popup is saved.
        [Fact]
        public void EnoceanSensorPopupSavesRoom()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWModule sensor = StoredModule(PWModule.TYPE_ENOCEAN_T, "EN0180A1B2");
                PWRoom hall = PWCore.AddNewRoom("Hall", null);
                // Only the room is changed; the empty check action skips any look at the loaded
                // values.
                Assert.True(ShowAndSave(sensor, p => UiHelper.Ctl<PWComboBox>(p, "cbRoom").SelectedValue = hall, p => { }));

                PWCore.Exit();
                UiHelper.Reopen(db);
                Assert.Equal(hall.Id, PWModule.Get(sensor.Id).RoomId);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // A status button shows the image of the status it is given, blinking or not.
        [Fact]
        public void StatusButtonShowsStatusWithoutBlinking()
        {
            UiHelper.RunUi(() =>
            {
                // Built on the STA thread, because it is a control.
                var button = new PWStatusButton { Size = new System.Drawing.Size(140, 70) };
                button.Status = PWStatusButton.ButtonStatus.Ok;
                Assert.NotNull(button.StatusImage);
                button.Status = PWStatusButton.ButtonStatus.None;
                // Setting None must leave no image, after Ok set one.
                Assert.Null(button.StatusImage);
            });
        }

        // An object renamed in place to a name no other object has is stored.
        [Fact]
        public void AfterLabelEditStoresUniqueName()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWRoom room = PWCore.AddNewRoom("Kitchen", null);
                bool renamed = false;
                UiHelper.RunUi(() =>
                {
                    // If AfterLabelEdit opens a message box, OK is pressed; the step is retried
                    // until a box is visible.
                    UiHelper.Script(() =>
                    {
                        PWMessageBox box = UiHelper.Open<PWMessageBox>();
                        if (box == null) return false;
                        UiHelper.Ctl<PWTextButton>(box, "btOk").PerformClick();
                        return true;
                    });
                    renamed = Valnelix.UI.Util.AfterLabelEdit(room, "Bathroom");
                });
                Assert.True(renamed);

                PWCore.Exit();
                UiHelper.Reopen(db);
                // The new name is read back after the reopen, so it reached the database.
                Assert.Equal("Bathroom", PWRoom.Get(room.Id).Name);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // A new appliance's type changed in its popup is saved, its total recalculated
        // from its logs (none: 0).
        [Fact]
        public void ApplianceSettingsPopupSavesNewType()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWCore.AddNewTariff();
                PWAppliance appl = PWCore.AddNewAppliance();
                // The check confirms the new appliance opens with type "zz_misc" before it is set
                // to "lamp".
                Assert.True(ShowAndSave(appl, p => UiHelper.Ctl<PWComboBox>(p, "cbType").SelectedValue = "lamp",
                    p => Assert.Equal("zz_misc", UiHelper.Ctl<PWComboBox>(p, "cbType").SelectedValue)));

                PWCore.Exit();
                UiHelper.Reopen(db);
                Assert.Equal("lamp", PWAppliance.Get(appl.Id).Type);
                // The appliance has no logs, so the recalculated total is 0.
                Assert.Equal(0.0, PWAppliance.Get(appl.Id).TotalUsage);
            }
            finally
            {
                PWCore.Exit();
            }
        }

        // An empty name is refused with a message and the popup stays open; nothing is
        // stored.
        [Fact]
        public void SettingsPopupRefusesEmptyName()
        {
            string db = UiHelper.OpenNewDatabase(_dir);
            try
            {
                PWRoom room = PWCore.AddNewRoom("Kitchen", null);
                string refusal = null;
                // saved starts true, so only a false result from ShowSettings passes the check.
                bool saved = true;
                UiHelper.RunUi(() =>
                {
                    var main = new PWForm { Name = "MainForm", Size = new System.Drawing.Size(800, 600) };
                    main.Show();
                    Valnelix.UI.Util.Init(main);
                    SettingsPopup popup = null;
                    UiHelper.Script(
                        () => (popup = UiHelper.Open<SettingsPopup>()) != null && UiHelper.Ctl<Control>(popup, "pnMain").Enabled,
                        () =>
                        {
                            // Clearing the name and pressing Save should bring up a refusal box;
                            // the next step waits for it.
                            UiHelper.Ctl<TextBox>(popup, "tbName").Text = "";
                            UiHelper.Ctl<PWTextButton>(popup, "btSave").PerformClick();
                            return true;
                        },
                        () =>
                        {
                            PWMessageBox box = UiHelper.Open<PWMessageBox>();
                            if (box == null) return false;
                            refusal = box.Prompt;
                            UiHelper.Ctl<PWTextButton>(box, "btOk").PerformClick();
                            return true;
                        },
                        () =>
                        {
                            // The popup must still be visible after the refusal, showing that Save
                            // did not close it; Cancel then makes ShowSettings return false.
                            Assert.True(popup.Visible);
                            UiHelper.Ctl<PWTextButton>(popup, "btCancel").PerformClick();
                            return true;
                        });
                    saved = SettingsPopup.ShowSettings(main, room);
                    Valnelix.UI.Util.Exit();
                    main.Close();
                });
                Assert.False(saved);
                Assert.Equal("Name may not be empty", refusal);

                PWCore.Exit();
                UiHelper.Reopen(db);
                // The room keeps its old name in the database.
                Assert.Equal("Kitchen", PWRoom.Get(room.Id).Name);
            }
            finally
            {
                PWCore.Exit();
            }
        }
    }
}
