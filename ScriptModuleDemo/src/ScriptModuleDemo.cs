/*
 * Runs as a script module that reacts to two game script events and adds three tab pages to the
 * host GUI, with a heal button on the first. The constructor sets the module information, two user
 * settings, the tab pages and the default event names. OnScriptEvent keeps the first Interaction
 * it receives and routes each event by name to a handler that sends game code through that
 * Interaction. The heal button reuses the stored Interaction on a new thread, so it works only
 * after an event has arrived.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ScriptModule;
using ScriptModule.ScriptErrors;

namespace ScriptModuleDemo
{
	public class ScriptModuleDemo : ScriptModuleBase
	{
		private TabPage TabPage1;
		private TabPage TabPage2;
		private TabPage TabPage3;
		/// <summary>
		/// Stays null until the first script event arrives; the heal button checks it before use.
		/// </summary>
		private Interaction FirstInteraction;
		private VarWatch EventVar;
		
		public ScriptModuleDemo()
		{
			Information = new cInformation("Demonstration of ScriptModule concept", "SMDemo", null, "Final");
			UserProperties = new ScriptModule_UserProperty[2];
			UserProperties[0] = new ScriptModule_UserProperty("Setting number 1", "Setting1", "Blahablaha blaha.", "Some text", "Some text");
			UserProperties[1] = new ScriptModule_UserProperty("Setting number 2", "Setting2", "Blahablaha blaha.", "Some other text", "Some other text");
			
			GUITabPages = new TabPage[3];
			GUITabPages[0] = new TabPage("Tab #1");
			TabPage1 = GUITabPages[0];
			
			Button button1 = new Button();
			button1.Text = "Heal player";
			TabPage1.Controls.Add(button1);
			
			button1.Click += HealPlayerButton_Click;
			
			GUITabPages[1] = new TabPage("Tab #2");
			TabPage2 = GUITabPages[1];
			
			GUITabPages[2] = new TabPage("Tab #3");
			TabPage3 = GUITabPages[2];
			
			// These names match the two branches in OnScriptEvent; any other event name returns
			// null there.
			DefaultScriptEvents = new[] { "mission_start", "player_enter_dangerarea" };
		}
		
		public override Interaction OnScriptEvent(Interaction InteractionObj)
		{
			// Only the first Interaction is kept, so later events never replace the one the heal
			// button uses.
			if (this.FirstInteraction == null) {
				this.FirstInteraction = InteractionObj;
			}
			
			// Just as a demonstration check for nonsupported events.
			if (InteractionObj.ScriptEventName == "mission_start") {
				return MissionStartEvent(InteractionObj);
			} else if (InteractionObj.ScriptEventName == "player_enter_dangerarea") {
				return PlayerEnterDangerAreaEvent(InteractionObj);
			}
			
			return null;
		}
		
		private Interaction MissionStartEvent(Interaction InteractionObj)
		{
			Logger.Debug("Mission Start Event has been fired!");
			try {
				// The returned data is spliced into the next code string, so the sidechat call
				// depends on this result.
				ArmaLibToNet.ArmaGenericType playerObj = InteractionObj.ExecuteCodeAndReturn(new ArmaLibToNet.ArmaGenericType("units group player select 1" , ArmaLibToNet.ArmaGenericType.ArmaType.Code), 10).Return;
				InteractionObj.ExecuteCodeAndReturn(new ArmaLibToNet.ArmaGenericType(playerObj.GetData() + " sidechat 'Hello'", ArmaLibToNet.ArmaGenericType.ArmaType.Code), 10);
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
			
			try {
				// The code wraps the unit list in an extra array, so ParseArrayOfArrays()[0]
				// unwraps it, and UnitArray[1] is the second unit.
				ArmaLibToNet.ArmaArray UnitsInPlayerGroup = InteractionObj.ExecuteCodeAndReturn("[units group player]", 10).Return.ParseArray();
				var UnitArray = UnitsInPlayerGroup.ParseArrayOfArrays()[0].ParseObjectArray();
				InteractionObj.ExecuteCodeAndReturn(UnitArray[1] +  " groupchat 'something'", 10);
			
				// The first mission start adds the watch and its handler, so later starts do not
				// repeat the damage message.
				if (EventVar == null) {
					EventVar = AddWatch("damage player");
					EventVar.VarValueChangedEvent += MyVariable_VarValueChangedEvent;
				}
			} catch (Exception ex) {
				throw ex;
			}
			
			// Intentional compile error
			try {
				var result = InteractionObj.ExecuteCodeAndReturn("this code will not compile and throw an error", 10);
			} catch (Interaction.CodeCompileException ex) {
				// Only a MissingSymbol inner error is reported; any other compile error is caught
				// here without a message.
				if (ex.InnerException is MissingSymbol) {
					MessageBox.Show("A MissingSymbol error was caught" + Environment.NewLine + ex.InnerException.Message);
				}
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}
			
			return InteractionObj;
		}
		
		private void MyVariable_VarValueChangedEvent(object sender, VarWatch.VarWatchValueChangeArgs e)
		{
			MessageBox.Show("Player has been damaged" + Environment.NewLine + "Damage now: " + e.NewValue);
		}

		private Interaction PlayerEnterDangerAreaEvent(Interaction InteractionObj)
		{
			InteractionObj.ExecuteCodeAndReturn("hint 'You are now entering danger area!'", 10);
			// The event parameter is parsed as an array of objects, and its element count is
			// logged.
			Logger.Info("Number of units in danger area: " + InteractionObj.ScritpEventParameter.ParseArray().ParseObjectArray().Count());
			return InteractionObj;
		}

		public override bool Begin()
		{
			Logger.Info("The ScriptModuleDemo has begun...");
			
			return true;
		}

		public override bool End()
		{
			Logger.Info("The ScriptModuleDemo has ended...");
			
			return true;
		}
		
		private void HealPlayerButton_Click(object sender, EventArgs e)
		{
			// Healing needs a stored Interaction, so nothing runs before a script event has
			// arrived.
			if (this.FirstInteraction == null) {
				MessageBox.Show("No mission started yet");
			} else {
				// A separate thread lets the click handler return without waiting for the game
				// call, which can take up to its 5 timeout.
				Thread t = new Thread(HealPlayer);
				t.Start();
			}
		}
		
		private void HealPlayer()
		{
			try {
				FirstInteraction.ExecuteCodeAndReturn("player setdamage 0;", 5);		
			} catch (Exception ex) {
				MessageBox.Show(ex.Message);
			}	
		}
	}
}
