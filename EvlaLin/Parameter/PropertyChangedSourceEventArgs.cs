using System.ComponentModel;

namespace EvlaLin.Parameter
{
    /// <summary>
    /// PropertyChanged arguments that also tell where a change came from and which parameter
    /// changed, so listeners can leave out changes that they caused themselves.
    /// </summary>
    public class PropertyChangedSourceEventArgs : PropertyChangedEventArgs
    {
        public PropertyChangedSourceEventArgs(Sources aSource, string aParameterName, string aPropertyName)
            : base(aPropertyName)
        {
            Source = aSource;
            ParameterName = aParameterName;
        }

        /// <summary>
        /// What caused the change.
        /// </summary>
        public Sources Source { get; }

        /// <summary>
        /// ParameterName of the RapidParameter that changed.
        /// </summary>
        public string ParameterName { get; }
    }
}
