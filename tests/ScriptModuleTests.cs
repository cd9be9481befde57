using System.Threading;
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
            Assert.Equal("", changed.OldValue.GetData());
            Assert.Equal("0.5", changed.NewValue.GetData());
            Assert.Same(interaction, changed.InteractionObj);
            Assert.Single(watch.History);
            Assert.Equal("0.5", watch.CurrentValue.GetData());
        }

        [Fact]
        public void TypingInASettingsTextBoxChangesTheValue()
        {
            ScriptModule_UserProperty setting = new ScriptModule_UserProperty("Setting", "S", "Tip", "old", "old");
            Assert.Equal("old", setting.SettingControl.Text);

            setting.SettingControl.Text = "typed";

            Assert.Equal("typed", setting.SettingValue);
            Assert.Equal("typed", setting.SettingValueText);
        }
    }
}
