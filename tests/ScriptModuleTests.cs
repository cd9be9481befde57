/*
 * Checks the script module base through the demo module: watch updates raise change events that
 * carry the old value, the new value and the interaction, and a setting's text box writes back to
 * the setting. Events are awaited with ManualResetEvent and CountdownEvent, because they may be
 * raised on another thread.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ArmaLibToNet;
using ScriptModule;
using Xunit;

namespace Tests
{
    public class ScriptModuleTests
    {
        [Fact]
        public void WatchUpdateRaisesValueChangedWithOldAndNewValues()
        {
            ScriptModuleBase module = new ScriptModuleDemo.ScriptModuleDemo();
            VarWatch watch = module.AddWatch("damage player");
            Assert.Contains(watch, module.Watches);
            VarWatch.VarWatchValueChangeArgs changed = null;
            ManualResetEvent raised = new ManualResetEvent(false);
            watch.VarValueChangedEvent += (sender, e) => { changed = e; raised.Set(); };
            Interaction interaction = module.CreateNewInteraction("test");

            watch.Update(new ArmaGenericType("0.5"), interaction);

            Assert.True(raised.WaitOne(5000));
            Assert.Equal("damage player", changed.VarName);
            // A watch that was never updated reports an empty old value.
            Assert.Equal("", changed.OldValue.GetData());
            Assert.Equal("0.5", changed.NewValue.GetData());
            Assert.Same(interaction, changed.InteractionObj);
            Assert.Single(watch.History);
            Assert.Equal("0.5", watch.CurrentValue.GetData());

            // A watch that no handler listens to is updated quietly, with no error shown.
            VarWatch unheard = module.AddWatch("alive player");
            unheard.Update(new ArmaGenericType("true"), interaction);
            // Updates in quick succession each report the value they brought.
            List<string> values = new List<string>();
            // The countdown expects one signal for each of the 20 updates.
            CountdownEvent all = new CountdownEvent(20);
            watch.VarValueChangedEvent += (sender, e) => { lock (values) values.Add(e.NewValue.GetData()); all.Signal(); };
            for (int i = 1; i <= 20; i++)
                watch.Update(new ArmaGenericType(i.ToString()), interaction);
            Assert.True(all.Wait(5000));
            // Both sides are sorted because handlers can finish out of order, and each value from
            // 1 to 20 must appear exactly once.
            Assert.Equal(Enumerable.Range(1, 20).Select(i => i.ToString()).OrderBy(v => v), values.OrderBy(v => v));
            // The pause gives any error window time to open before the check that none did.
            Thread.Sleep(1000);
            Assert.DoesNotContain(Application.OpenForms.Cast<Form>(), form => form.Text == "Error while raising ValueChangEvent");
        }

        [Fact]
        public void TypingInASettingsTextBoxChangesTheValue()
        {
            ScriptModule_UserProperty setting = new ScriptModule_UserProperty("Setting", "S", "Tip", "old", "old");
            Assert.Equal("old", setting.SettingControl.Text);

            // Setting Text from code raises the same change as typing into the box.
            setting.SettingControl.Text = "typed";

            Assert.Equal("typed", setting.SettingValue);
            Assert.Equal("typed", setting.SettingValueText);
        }
    }
}
