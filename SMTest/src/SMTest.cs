/*
 * Script module that the host drives. The constructor fills in module information, two default
 * user properties, three tab pages and the event to subscribe to. Begin creates the SMT worker and
 * marks the module ready. OnScriptEvent hands each interaction to that worker, so Begin must run
 * first, or the call goes through a null SMT.
 */
using ScriptModule;
using System.Windows.Forms;
using ArmaLibToNet;

namespace SMTest
{
    public class SMTest : ScriptModuleBase
    {
        #region Declarations

        private TabPage TPNetworkVisualisation;
        private TabPage TPInputEdit;
        private TabPage TPOutputEdit;

        private SMT SMT;

        private ScriptModule_UserProperty[] _UserProperties;

        #endregion

        #region UserPropertiesStuffs...
        private void CreateDefaultUserProperties()
        {
            _UserProperties = new ScriptModule_UserProperty[2];
            _UserProperties[0] = new ScriptModule_UserProperty("Setting number 1", "Setting1", "Blahablaha blaha.", "Some text", "Some text");
            _UserProperties[1] = new ScriptModule_UserProperty("Setting number 2", "Setting2", "Blahablaha blaha.", "Some other text", "Some other text");
        }

        private void CreateTabPages()
        {
             // The pages are stored in the base class's GUITabPages, and the private fields keep
             // references to the same three pages.
             GUITabPages = new TabPage[3];

             GUITabPages[0] = new TabPage("Network visualisation");
             TPNetworkVisualisation = GUITabPages[0];
             GUITabPages[1] = new TabPage("Input");
             TPInputEdit = GUITabPages[1];
             GUITabPages[2] = new TabPage("Output");
             TPOutputEdit = GUITabPages[2];
        }

        public SMTest()
        {
            Information = new ScriptModule.ScriptModuleBase.cInformation("Simple testing of concept", "SimpleTest", null, "Pre-Alpha");
            CreateDefaultUserProperties();
            CreateTabPages();
            // Only "mission_init" is listed by default, so that event is what reaches Interact.
            DefaultScriptEvents = new string[] { "mission_init" };
        }

        public override ScriptModule.Interaction OnScriptEvent(ScriptModule.Interaction InteractionObj)
        {
            return SMT.Interact(InteractionObj);
        }

        #endregion
        #region ScriptModule stuffs...

        public override ScriptModule_UserProperty[] UserProperties
        {
            get
            {
                return _UserProperties;
            }
            set
            {
                _UserProperties = value;
            }
        }

        private delegate void SetProperty();

        public override bool Begin()
        {
            this.Logger.Debug("Getting ready...\n");

            // Each Begin creates a fresh worker whose damage watch field starts null, so the watch
            // is added again on the next interaction.
            this.SMT = new SMT(this);

            // Loops through the property getter, so it disables whatever array was last assigned.
            foreach (ScriptModule_UserProperty UProp in UserProperties)
                UProp.Enabled = false;

            UpdateState(ScriptModuleState.Ready);

            this.Logger.Debug("Ready.\n");

            return true;
        }

        public override bool End()
        {
            return true;
        }
        #endregion
    }
}
