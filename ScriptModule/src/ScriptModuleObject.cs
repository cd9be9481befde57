using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.Drawing; 
using log4net;
using log4net.Repository.Hierarchy;
using ArmaLibToNet;

namespace ScriptModule
{
    /// <summary>
    /// A user configurable setting of a ScriptModule
    /// </summary>
    public class ScriptModule_UserProperty
    {
        #region Properties
        private string _LongName;
        /// <summary>
        /// LongName of Option
        /// </summary>
        public string LongName
        {
            get { return _LongName; }
            set { _LongName = value; }
        }

        private string _ShortName;
        /// <summary>
        /// ShortName of Option
        /// </summary>
        public string ShortName
        {
            get { return _ShortName; }
            set { _ShortName = value; }
        }

        private string _ToolTip;
        /// <summary>
        /// Tooltip on Option
        /// </summary>
        public string ToolTip
        {
            get { return _ToolTip; }
            set { _ToolTip = value; }
        }

        private object _SettingValue;
        /// <summary>
        /// A object holding the value for this setting
        /// </summary>
        public object SettingValue
        {
            get { return _SettingValue; }
            set { _SettingValue = value; }
        }

        private string _SettingValueText;
        /// <summary>
        /// A "TextedField" which hold the value of the Setting as a...
        /// </summary>
        public string SettingValueText
        {
            get { return _SettingValueText; }
            set { _SettingValueText = value; }
        }

        private string _ButtonText;
        /// <summary>
        /// Context of Buttonopen
        /// </summary>
        public string ButtonText
        {
            get { return _ButtonText; }
            set { _ButtonText = value; }
        }

        private delegate void ButtonClickEventDel(EventArgs e);
        /// <summary>
        /// ButtonClick event
        /// </summary>
        public event EventHandler<EventArgs> ButtonClickEvent;

        /// <summary>
        /// Onpress Button Open
        /// </summary>
        /// <param name="e"></param>
        public virtual void OnButtonClick(EventArgs e)
        {
            // Without a handler attached, a button click is ignored.
            if (ButtonClickEvent != null)
                ButtonClickEvent(this, e);
        }

        private ScriptModuleBase _ParentClass;
        /// <summary>
        /// Parent ScriptModule
        /// </summary>
        public ScriptModuleBase ParentClass
        {
            get { return _ParentClass; }
            set { _ParentClass = value; }
        }

        private delegate void OnValueChangeDel(EventArgs e);
        /// <summary>
        /// Event on Value change
        /// </summary>
        public event System.EventHandler<EventArgs> OnValueChange;
        /// <summary>
        /// Raises the OnValueChange event
        /// </summary>
        /// <param name="e">Event arguments</param>
        protected virtual void OnValueChangeEvent(EventArgs e)
        {
            // Without a handler attached, this does nothing.
            if (OnValueChange != null)
                OnValueChange(this, e);
        }

        private Control _SettingControl;
        /// <summary>
        /// A Settingcontrol for this option
        /// </summary>
        public Control SettingControl
        {
            get { return _SettingControl; }
            set { _SettingControl = value; }
        }

        private delegate void SetUserControlEnabledDel(bool enabled);
        private bool _Enabled = true;
        /// <summary>
        /// Enabled Setting
        /// </summary>
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;

                // When the setter is called off the UI thread, the field is updated on the calling
                // thread but the control is changed through Invoke on its owning thread, because
                // Windows Forms controls may only be touched from the thread that created them.
                if (SettingControl.InvokeRequired)
                {
                    // Invoke blocks the caller until the UI thread has run SetUserControlEnabled,
                    // so the control is already enabled or disabled when the setter returns.
                    SettingControl.Invoke(new SetUserControlEnabledDel(SetUserControlEnabled), new object[] { value });
                    return;
                }
                SettingControl.Enabled = value;
            }

        }

        private void SetUserControlEnabled(bool enabled)
        {
            SettingControl.Enabled = enabled;
        }

        #endregion

        #region Constructor
        /// <summary>
        /// need for Constructor call
        /// </summary>
        private ScriptModule_UserProperty()
        {
            // This constructor never assigns _SettingControl, so accessing its members below
            // throws NullReferenceException.
            _LongName = "Unknown option";
            _ShortName = "???";
            _ToolTip = "The programmer of this external processor has'nt yet provided a tooltip";
            _SettingValueText = "Todo!!!";

            _SettingControl.Size = new System.Drawing.Size(100, 21);
            _SettingControl.Text = _SettingValueText;

            ToolTip tt = new ToolTip();
            tt.SetToolTip(_SettingControl, _ToolTip);

            _SettingControl.TextChanged += new System.EventHandler(this.OnTextChange);
        }

        /// <summary>
        /// Default Constructor for a simply textfield setting control.
        /// </summary>
        /// <param name="sLongName">LongName of Setting</param>
        /// <param name="sShortName">ShortName of Setting</param>
        /// <param name="sToolTip">Tooltiop of Setting</param>
        /// <param name="oValue">Value of the setting as a object</param>
        /// <param name="sValueText">Value as a string</param>
        public ScriptModule_UserProperty(string sLongName, string sShortName, string sToolTip, object oValue, string sValueText)
        {
            _LongName = sLongName;
            _ShortName = sShortName;
            _ToolTip = sToolTip;
            _SettingValue = oValue;
            _SettingValueText = sValueText;

            // Every setting built from a value text gets its own TextBox of 100 by 21 pixels,
            // showing that text and raising OnValueChange through OnTextChange.
            _SettingControl = new System.Windows.Forms.TextBox();
            _SettingControl.Size = new System.Drawing.Size(100, 21);
            _SettingControl.Text = _SettingValueText;

            // A new ToolTip component is created for each setting and attaches the setting's
            // tooltip text to its control.
            ToolTip tt = new ToolTip();
            tt.SetToolTip(_SettingControl, _ToolTip);

            _SettingControl.TextChanged += new System.EventHandler(this.OnTextChange);
        }

        /// <summary>
        /// Constructor with given Control
        /// </summary>
        /// <param name="sLongName">LongName of Setting</param>
        /// <param name="sShortName">ShortName of Setting</param>
        /// <param name="sToolTip">Tooltip of Setting</param>
        /// <param name="oValue">Value of the setting as a object</param>
        /// <param name="cSettingControl">A Settingcontrol for this Control </param>
        public ScriptModule_UserProperty(string sLongName, string sShortName, string sToolTip, object oValue, Control cSettingControl)
        {
            _LongName = sLongName;
            _ShortName = sShortName;
            _ToolTip = sToolTip;
            _SettingValue = oValue;

            // This constructor neither sets a size or text on the given control nor subscribes to
            // TextChanged, so OnValueChange is raised only by the caller through
            // OnValueChangeEvent.
            _SettingControl = cSettingControl;

            ToolTip tt = new ToolTip();
            tt.SetToolTip(_SettingControl, _ToolTip);
        }

        #endregion //Constructor and Destructor
        private void OnTextChange(System.Object sender, EventArgs e)
        {
            // When a handler is attached, the new text is handed to that handler and SettingValue
            // and SettingValueText are left unchanged; only with no handler does the text get
            // copied into both fields.
            if (OnValueChange != null)
            {
                OnValueChange(this, e);
            }
            else
            {
                _SettingValueText = _SettingControl.Text;
                // With no handler attached, SettingValue becomes the control's text as a string,
                // whatever type the value had before.
                _SettingValue = _SettingControl.Text;
            }
        }
    }



    
    /// <summary>
    /// Keeps the current value of one named variable plus a list of its earlier values, and raises
    /// VarValueChangedEvent on a new thread for each Update that is given an interaction.
    /// </summary>
    public class VarWatch
    {
        string _varname;
        ScriptModuleBase _creator;
        List<VariableHistoryEntry> _oldvalues = new List<VariableHistoryEntry>();
        VariableHistoryEntry CurrentHistoryEntry;

        ///<summary>
        /// Create a new VariabelWatch. A instance of this class can be used to watch a BisPlib-Variable for changes or to reference its data
        ///</summary>
        ///<param name="VarName">Name of BISplib variable to be watched</param>
        ///<param name="Creator">Owner of VarWatch instance</param>
        public VarWatch(string VarName, ScriptModuleBase Creator)
        {
            _varname = VarName;
            _creator = Creator;
            // A fresh watch starts with an empty-string value, so the first update reports that as
            // the old value and adds it to History.
            CurrentHistoryEntry = new VariableHistoryEntry(new ArmaGenericType(""));
        }
        /// <summary>
        /// Owner of this instance
        /// </summary>
        public ScriptModuleBase Owner
        {
            get
            {
                return _creator;
            }
        }
        /// <summary>
        /// Name of variable that is watched
        /// </summary>
        public string VarName
        {
            get
            {
                return _varname;
            }
        }

        /// <summary>
        /// Updates Value of instance. Creates interaction for Event
        /// </summary>
        /// <param name="NewValue"></param>
        /// <param name="IObj"></param>
        public void Update(ArmaGenericType NewValue, Interaction IObj)
        {
            try
            {
                VariableHistoryEntry Old;
                if (CurrentHistoryEntry != null)
                {
                    // The copy keeps the value and timestamp of the replaced entry, and the entry
                    // itself moves into History, so History grows by one on every update and is
                    // never trimmed.
                    Old = new VariableHistoryEntry(CurrentHistoryEntry);
                    _oldvalues.Add(CurrentHistoryEntry);
                }
                else
                {
                    // With no current entry, an empty-string value stands in as the old value and
                    // nothing is added to History.
                    Old = new VariableHistoryEntry(new ArmaGenericType(""));
                }

                // The new entry goes to the thread with the old one, so the event reports the
                // value of this update even when a later update has already replaced it.
                CurrentHistoryEntry = new VariableHistoryEntry(NewValue);
                // Each update starts its own thread, so handlers run off the caller's thread and,
                // when updates follow closely, in no fixed order. A handler that touches controls
                // has to marshal to the UI thread.
                Thread th = new Thread(new ParameterizedThreadStart(this.ValueChangeEventAsync));
                th.Name = "ValueChangedThread (" + VarName + ") for " + Owner.ToString();
                th.Start(new object[] { Old, IObj, CurrentHistoryEntry });
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Internal rror while updating VarWatch-object");
                throw e;
            }
        }
        /// <summary>
        /// Updates Value of instance.
        /// </summary>
        /// <param name="NewValue"></param>
        public void Update(ArmaGenericType NewValue)
        {
            try
            {
                if (CurrentHistoryEntry != null)
                {
                    _oldvalues.Add(CurrentHistoryEntry);
                }

                CurrentHistoryEntry = new VariableHistoryEntry(NewValue);
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Internal error while updating VarWatch-object");
                throw e;
            }
        }

        /// <summary>
        /// TimeStamp of last change (In local time)
        /// </summary>
        public System.DateTime TimeStamp
        {
            get
            {
                // Throws NullReferenceException once CurrentHistoryEntry has been set to null.
                return CurrentHistoryEntry.TimeStamp;
            }
        }


        /// <summary>
        /// Runs on the thread started in Update. The parameter must be an object array holding the
        /// old entry first, the interaction second and the new entry third.
        /// </summary>
        private void ValueChangeEventAsync(object param)
        {
            try
            {
                object[] items = (object[])param;
                VariableHistoryEntry Old = (VariableHistoryEntry)items[0];
                Interaction i = (Interaction)items[1];
                VariableHistoryEntry New = (VariableHistoryEntry)items[2];
                // A watch that no handler listens to is updated without an event.
                if (VarValueChangedEvent != null)
                    OnVarValueChangedEvent(new VarWatchValueChangeArgs(_varname, Old.Value, New.Value, _creator, i, this));
            }
            catch (System.Exception e)
            {
                System.Windows.Forms.MessageBox.Show(e.Message, "Error while raising ValueChangEvent");
                // An exception rethrown here ends on a background thread with no caller to catch
                // it; under .NET Framework this ends the process.
                throw e;
            }

        }

        /// <summary>
        /// Current (New) Value
        /// </summary>
        public ArmaGenericType CurrentValue
        {
            get
            {
                return CurrentHistoryEntry.Value;
            }
            set
            {
                // Setting CurrentValue replaces the entry without adding the previous one to
                // History and without raising an event, and the timestamp is reset to now.
                CurrentHistoryEntry = new VariableHistoryEntry(value);
            }
        }
        /// <summary>
        /// List of Old Values (Value and Timestemp)
        /// </summary>
        public List<VariableHistoryEntry> History
        {
            get
            {
                // Returns the live list rather than a copy, so callers see later updates and can
                // change the history themselves.
                return _oldvalues;
            }

        }

        #region VarValueChangedEvent
        /// <summary>
        /// Delegate for VarValueChangedEvetn
        /// </summary>
        /// <param name="e"></param>
        public delegate void VarValueChangedEventDel(VarWatchValueChangeArgs e);
        /// <summary>
        /// Occurs when variable changed
        /// </summary>
        public event EventHandler<VarWatchValueChangeArgs> VarValueChangedEvent;
        /// <summary>
        /// Raises Value changed event. If called by user, ti just raises event Owner has registred for.
        /// </summary>
        /// <param name="e">Event Object</param>
        public virtual void OnVarValueChangedEvent(VarWatchValueChangeArgs e)
        {
            if (VarValueChangedEvent != null)
                VarValueChangedEvent(this, e);
            else
            {
                // Raising the event with no handler attached throws; the asynchronous path raises
                // it only when a handler is attached.
                throw new Exception("A eventhandler for the VarValueChangedEvent has not been set.");
            }
        }

        /// <summary>
        /// Object containing information for a VarValueChangedEvent
        /// </summary>
        public class VarWatchValueChangeArgs : EventArgs
        {
            string _varname;
            VarWatch _varwatch;
            ArmaGenericType _oldvalue;
            ArmaGenericType _newvalue;
            Interaction _iobj;
            ScriptModuleBase _dest;

            /// <summary>
            /// VarWatchobject the event was fired from
            /// </summary>
            public VarWatch VarWatchObj
            {
                get
                {
                    return _varwatch;
                }
            }
            /// <summary>
            /// Variablename as it appears in the SystemOutput
            /// </summary>
            public string VarName
            {
                get
                {
                    return _varname;
                }
            }

            /// <summary>
            /// Variablevalue befor event
            /// </summary>
            public ArmaGenericType OldValue
            {
                get
                {
                    return _oldvalue;
                }
            }

            /// <summary>
            ///  Variablevalue after event
            /// </summary>
            public ArmaGenericType NewValue
            {
                get
                {
                    return _newvalue;
                }
            }

            /// <summary>
            /// Temporary created interactionobject. No further definitions needed.
            /// </summary>
            public Interaction InteractionObj
            {
                get
                {
                    // When no interaction was passed in, one is created on first access through
                    // the owner and cached, so later reads return the same object.
                    if (_iobj == null)
                    {
                        _iobj = _dest.CreateNewInteraction(_varwatch.VarName + " value changed");
                    }
                    return _iobj;
                }
            }

            /// <summary>
            /// Full Event
            /// </summary>
            /// <param name="name">Name of Varibale</param>
            /// <param name="oldv">Valiablevalue before event</param>
            /// <param name="newv">Variablevalue after event</param>
            /// <param name="destination">Owner of VarWatch-Object</param>
            /// <param name="IObj">Targeted Inderaction Object</param>
            /// <param name="VWObj">Varwatch Object that made the event</param>
            public VarWatchValueChangeArgs(string name, ArmaGenericType oldv, ArmaGenericType newv, ScriptModuleBase destination, Interaction IObj, VarWatch VWObj)
            {
                _varname = name;
                _varwatch = VWObj;
                _oldvalue = oldv;
                _newvalue = newv;
                _dest = destination;
                _iobj = IObj;
            }
        }
        #endregion VarValueChangedEvent

        /// <summary>
        /// History Entry of Variable (Value and when has it changed to this value)
        /// </summary>
        public class VariableHistoryEntry
        {
            ArmaGenericType _data;
            DateTime _timestamp;
            /// <summary>
            /// The value of this history entry
            /// </summary>
            public ArmaGenericType Value
            {
                get
                {
                    return _data;
                }
            }
            /// <summary>
            /// Time when entry was created
            /// </summary>
            public DateTime TimeStamp
            {
                get
                {
                    return _timestamp;
                }
            }
            /// <summary>
            /// Standard Contructor
            /// </summary>
            /// <param name="Data">Data to be used</param>
            public VariableHistoryEntry(ArmaGenericType Data)
            {
                _data = Data;
                // The timestamp is local time when the entry is created, not when the variable
                // actually changed.
                _timestamp = DateTime.Now;
            }

            /// <summary>
            /// Cloningconstructor
            /// </summary>
            /// <param name="vhe"></param>
            public VariableHistoryEntry(VariableHistoryEntry vhe)
            {
                // The copy shares the same value object as the source; only the reference and the
                // timestamp are copied.
                _data = vhe.Value;
                _timestamp = vhe.TimeStamp;
            }
        }
    }
}
