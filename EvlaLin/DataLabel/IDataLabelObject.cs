namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Interface for describing a dabalabel object, also manages the selection status of
    /// itself. This is because it may own multiple datalabels and each datalabel will
    /// have its own selection status.
    /// </summary>
    public interface IDataLabelObject
    {
        /// <summary>
        /// True when this object is currently displaying any relevant data from
        /// any of its owning datalabels.
        /// </summary>
        bool Selected { get; set; }

        /// <summary>
        /// The data label list this object is a member of.
        /// </summary>
        IDataLabelList DataLabelList { get; }

        /// <summary>
        /// Return the hash of the underlying object contained within the class
        /// that implements this interface. This is so we can store data associated
        /// with this object and reassociate it at a later date. This is currently a CRC32
        /// check of all the defining parameters of the underlying object.
        /// </summary>
        /// <returns></returns>
        string GetDataHash();

        /// <summary>
        /// Update the selection status of this object based
        /// on the datalabel lists collection of data labels.
        /// </summary>
        void UpdateSelected();
    }
}
