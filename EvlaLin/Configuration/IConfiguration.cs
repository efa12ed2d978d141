using EvlaLin.Parameter;

namespace EvlaLin.Configuration
{
    /// <summary>
    /// Base interface which a configuration class must implement.
    /// </summary>
    public interface IConfiguration : IParametersOwner
    {
        /// <summary>
        /// Name of the configuration, this must be unique, this is how other interfaces
        /// will look up this configuration, this name is what will be stored in save files
        /// this name cannot be changed once initialised. If need for user interface then use 
        /// displayName
        /// </summary>
        string Name { get; }

        /// <summary>
        /// User defined display name of the configuration.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// Manager in charge of this configuration object.
        /// Only one manager can manage a configuration at a time.
        /// </summary>
        ConfigurationManager TheManager { get; set; }

        /// <summary>
        /// Initialisation of this configuration.
        /// Called by the manager.
        /// Will only be called once.
        /// </summary>
        void Initialise();

        /// <summary>
        /// Configuration should reset to not being initialised.
        /// Called by the manager.
        /// Will only be called once. At the end of a run.
        /// </summary>
        void Close();
    }
}
