namespace EvlaLin
{
    /// <summary>
    /// Generic delegate for processing objects.
    /// </summary>
    /// <param name="anObject">Object to process</param>
    public delegate void ProcessObjectDelegate(object anObject);
}
