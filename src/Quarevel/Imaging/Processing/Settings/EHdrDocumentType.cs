namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The kind of document that is tone-mapped.
    /// </summary>
    public enum EHdrDocumentType
    {
        Ldr = 0
    }
}
