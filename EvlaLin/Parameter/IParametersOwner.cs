namespace EvlaLin.Parameter
{
    /// <summary>
    /// Since a RapidParameter is always owned by something, that something needs to provide some 
    /// things so the GUI knows how to handle the changed parameters, and a reference back to its 
    /// parameters for the GUI, callback introspection etc.
    /// </summary>
    public interface IParametersOwner
    {
        /// <summary>
        /// Parameter list for the owning object.
        /// </summary>
        RapidParameterList ParameterList { get; }
    }
}
