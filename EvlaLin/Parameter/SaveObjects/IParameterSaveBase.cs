namespace EvlaLin.Parameter.SaveObjects
{
    /// <summary>
    /// Interface for describing a parameter to be saved in isolation. The
    /// following information is stored.
    /// </summary>
    public interface IParameterSaveBase
    {
        /// <summary>
        /// Type of the parameter as used by the rapid parameter.
        /// </summary>
        RapidParameter.Types Type { get; }

        /// <summary>
        /// Display name of the rapid parameter.
        /// </summary>
        string DisplayName { get; set; }

        /// <summary>
        /// True if the parameter is settable.
        /// </summary>
        bool IsSettable { get; set; }

        /// <summary>
        /// Property name of the rapid parameter.
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Units of the parameter.
        /// </summary>
        string Units { get; set; }

        /// <summary>
        /// Description for the parameter.
        /// </summary>
        string Description { get; set; }
    }
}
