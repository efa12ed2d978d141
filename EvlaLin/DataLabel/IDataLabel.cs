using OpenTK;
using System;
using System.Collections.Generic;

namespace EvlaLin.DataLabel
{
    /// <summary>
    /// Interface for describing a generic data label.
    /// </summary>
    public interface IDataLabel
    {
        /// <summary>
        /// Unique Id of this datalabel
        /// </summary>
        Int32 Id { get; set; }

        /// <summary>
        ///  Id of the parent label, -1 for no parent.
        /// </summary>
        Int32 ParentId { get; set; }

        /// <summary>
        /// Name or display name of the label
        /// </summary>
        String Name { get; set; }

        /// <summary>
        /// True when the label's text can be edited in the assign tree
        /// false when not, as for labels the program finds by name.
        /// </summary>
        bool IsAssignEditable { get; set; }

        /// <summary>
        /// True when this data label is currently selected, so therefore
        /// any data relevant to this label should be highlighted to the user.
        /// </summary>
        bool IsSelected { get; set; }

        /// <summary>
        /// List of the objects that this label owns.
        /// </summary>
        List<IDataLabelObject> TheObjects { get; }

        /// <summary>
        /// Add an object to this label
        /// </summary>
        /// <param name="anObject">Object to add to this object.</param>
        void AddObject(IDataLabelObject anObject);

        /// <summary>
        /// Remove an object from this label
        /// </summary>
        /// <param name="anObject">Object to remove from this label</param>
        void RemoveObject(IDataLabelObject anObject);
    }
}
