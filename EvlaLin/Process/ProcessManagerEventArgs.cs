namespace EvlaLin.Process
{
    /// <summary>
    /// Arguments of IProcessManager.InvokeProcessEvent; message and time come from the base class.
    /// </summary>
    public class ProcessManagerEventArgs : RapidEventsArgsBase
    {
    }
}
