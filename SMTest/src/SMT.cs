/*
 * Runs test script code in the game each time the owning SMTest module passes a script event to
 * Interact. Interact stores the latest interaction object and sends three chains of commands, each
 * pasting the result of one call into the text of the next. On its first successful pass it
 * registers a watch on the player's damage, whose handler uses the interaction object carried in
 * the event arguments, not the stored one.
 */
using System;
using ArmaLibToNet;

namespace SMTest
{
    public class SMT
    {
        private SMTest _Interface;
        private ScriptModule.Interaction _IObj;
        /// <summary>
        /// Stays null until the third block of Interact gets through its commands once; the null
        /// check there depends on this.
        /// </summary>
        private ScriptModule.VarWatch _DamageWatch;

        public SMT(SMTest ParentClass)
        {
            _Interface = ParentClass;

            _Interface.Logger.Debug("SMTest has been constructed\n" +
                "This is instance: " + _Interface.Information.InstanceName + "\n");
        }

        public ScriptModule.Interaction Interact(ScriptModule.Interaction IObj)
        {
            _IObj = IObj;
            _Interface.Logger.Debug("OnScriptEvent!\n" + "ForInstance: " + IObj.ForInstance.Information.InstanceName + "\n" +
                                    "Interaction instance: " + IObj.GUID);

            try
            {
                // The returned data is pasted as text into the next command, so the second call
                // depends on that data reading as a unit in script syntax.
                ArmaGenericType RetVal = _IObj.ExecuteCodeAndReturn(new ArmaGenericType("units group player select 1", ArmaGenericType.ArmaType.String), 10).Return;

                _IObj.ExecuteCodeAndReturn(new ArmaGenericType(RetVal.GetData() + " sidechat 'hej'", ArmaGenericType.ArmaType.String), 10);
            }
            catch (Exception ex)
            {
                // Failures in the first two blocks only show a message box, so the later blocks
                // still run.
                System.Windows.Forms.MessageBox.Show(ex.Message);
            }
            try
            {
                ArmaGenericType RetVal1 = _IObj.ExecuteCodeAndReturn("group player", 10).Return;
                _IObj.ExecuteCodeAndReturn("leader " + RetVal1 + " sidechat 'hello!!!'", 10);

            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error!" + ex.Message);
            }

            try
            {
                // The brackets wrap the unit list in another array: ParseArrayOfArrays()[0]
                // unwraps it and ParseObjectArray()[1] picks the second unit, so a group with
                // fewer than two units throws out of Interact through the catch below.
                ArmaArray RetVal2 = _IObj.ExecuteCodeAndReturn("[units group player]", 10).Return.ParseArray();
                ArmaGenericType isnil = _IObj.ExecuteCodeAndReturn(RetVal2.ParseArrayOfArrays()[0].ParseObjectArray()[1] + " groupchat 'present!'", 10).Return;

                if (isnil.IsNil)
                    _Interface.Logger.Debug("ISNIL!");

                // The first call adds the watch and its handler, so later mission starts do not
                // repeat the message per damage change.
                if (_DamageWatch == null)
                {
                    _DamageWatch = _Interface.AddWatch("damage player");
                    _DamageWatch.VarValueChangedEvent += new EventHandler<ScriptModule.VarWatch.VarWatchValueChangeArgs>(vw_VarValueChangedEvent);
                }
            }
            catch (Exception ex) 
            {
                throw ex;
            }

            // Interact returns null whether or not the commands succeed.
            return null;
        }

        void vw_VarValueChangedEvent(object sender, ScriptModule.VarWatch.VarWatchValueChangeArgs e)
        {
            System.Windows.Forms.MessageBox.Show("Player damaged!");
            try
            {
                // If the sender is not a VarWatch, the cast throws; this only logs an error, and
                // the hint below is still sent.
                ScriptModule.VarWatch _VarWatch = ((ScriptModule.VarWatch)sender);
                _Interface.Logger.Info(_VarWatch.VarName);
            }
            catch
            {
                _Interface.Logger.Error("!!!");
            }
            try
            {
                e.InteractionObj.ExecuteCodeAndReturn("hint format[\"Player health %1\", damage player];", 10);
            }
            catch (ScriptModule.Interaction.CodeTimeoutException ex)
            {
                _Interface.Logger.Error("My code timed out!" + System.Environment.NewLine + ex.Message);
            }
            catch (ScriptModule.ScriptErrors.ScriptError ex)
            {
                _Interface.Logger.Fatal("My code was wrong!" + System.Environment.NewLine + ex.Message);
            }
            catch (ScriptModule.ScriptModuleException ex)
            {
                _Interface.Logger.Fatal("Some other exception occured." + System.Environment.NewLine + ex.Message);
            }
            catch (Exception ex)
            {
                _Interface.Logger.Fatal("Application error!", ex);
            }
        }        
    }
}
