using System.Collections.Generic;
using System.Windows.Forms;
using log4net;

namespace ScriptModule
{
    /// <summary>
    /// The base of every script module. The Engine creates each module class of a module assembly,
    /// shows its tab pages and settings, calls Begin at start and End at close, and hands it the
    /// script events that DefaultScriptEvents names.
    /// </summary>
    public abstract class ScriptModuleBase
    {
        /// <summary>
        /// What a module says about itself.
        /// </summary>
        public class cInformation
        {
            /// <param name="Description">What the module does</param>
            /// <param name="Name">Short name, which names this instance</param>
            /// <param name="Author">Who wrote it, or null</param>
            /// <param name="Release">Release state, e.g. "Final"</param>
            public cInformation(string Description, string Name, string Author, string Release)
            {
                InstanceName = Name;
            }

            /// <summary>
            /// Name of this module instance
            /// </summary>
            public string InstanceName { get; private set; }
        }

        private readonly List<VarWatch> _Watches = new List<VarWatch>();

        protected ScriptModuleBase()
        {
            Logger = LogManager.GetLogger(GetType());
            State = ScriptModuleState.Initialized;
        }

        public cInformation Information { get; protected set; }

        /// <summary>
        /// Logger named after the module class
        /// </summary>
        public ILog Logger { get; private set; }

        /// <summary>
        /// Settings the Engine shows on the module's settings page
        /// </summary>
        public virtual ScriptModule_UserProperty[] UserProperties { get; set; }

        /// <summary>
        /// Pages the Engine adds to its tab control
        /// </summary>
        public TabPage[] GUITabPages { get; protected set; }

        /// <summary>
        /// Names of the game events handed to OnScriptEvent
        /// </summary>
        public string[] DefaultScriptEvents { get; protected set; }

        public ScriptModuleState State { get; private set; }

        /// <summary>
        /// Watches of this module; the Engine updates each one whose variable the game reports.
        /// Lock the list while reading it, since modules add to it from their own threads.
        /// </summary>
        public List<VarWatch> Watches
        {
            get { return _Watches; }
        }

        public abstract bool Begin();

        public abstract bool End();

        /// <summary>
        /// Runs on a thread of its own for each event that DefaultScriptEvents names.
        /// </summary>
        public abstract Interaction OnScriptEvent(Interaction InteractionObj);

        /// <summary>
        /// Starts watching a game variable.
        /// </summary>
        public VarWatch AddWatch(string VarName)
        {
            VarWatch vw = new VarWatch(VarName, this);
            lock (_Watches)
                _Watches.Add(vw);
            return vw;
        }

        protected void UpdateState(ScriptModuleState NewState)
        {
            State = NewState;
        }

        /// <summary>
        /// An interaction that no game event started, e.g. for a watch or a button.
        /// </summary>
        public Interaction CreateNewInteraction(string ScriptEventName)
        {
            return new Interaction(this, ScriptEventName, null);
        }
    }
}
