namespace EvlaLin.Process
{
    /// <summary>
    /// Some manager classes will use a common interface to receive notifications when
    /// events happen. This interface is for classes that implement this.
    /// </summary>
    public interface IProcessManager
    {
        /// <summary>
        /// This triggers an event on the manager classes. Invoke as follows.
        /// </summary>
        /// <!--  
        /// ProcessManagerEventArgs args = new ProcessManagerEventArgs();
        /// InvokeProgressOnManager(args); 
        /// -->
        /// <param name="args">Event arguments to use.</param>
        void InvokeProcessEvent(ProcessManagerEventArgs args);
    }
}
