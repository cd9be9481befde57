namespace ScriptModule
{
    /// <summary>
    /// Possible States of the ScriptModules
    /// </summary>
    public enum ScriptModuleState
    {
        /// <summary>
        /// Modul was just initialized
        /// </summary>
        Initialized,
        /// <summary>
        /// Modul is ready to and waiting for next event
        /// </summary>
        Ready,
        /// <summary>
        /// Modul is igh (!) working
        /// </summary>
        Working,
        /// <summary>
        /// Modul is working and can`t do ANYTHING else in this very moment :-)
        /// </summary>
        Busy,
        /// <summary>
        /// An Error occured in module. If another value (instead of "modul has crashed") is provided, this error shuld be recovered by using the Error-Method
        /// </summary>
        Error,
        /// <summary>
        /// Modul is stopped and waits some external event to continue
        /// </summary>
        Stopped
    }
}
