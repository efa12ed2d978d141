namespace EvlaLin.Configuration
{
    /// <summary>
    /// Manager in charge of IConfiguration objects: it calls Initialise once and Close at the end
    /// of a run. Not System.Configuration.ConfigurationManager.
    /// </summary>
    public class ConfigurationManager
    {
    }
}
