using System;

namespace Quarevel.Misc.Exceptions
{
    /// <summary>
    /// Raised when a picture file is missing or cannot be read as an image.
    /// </summary>
    public class CantOpenImageException : Exception
    {
        public CantOpenImageException(string fileName, Exception innerException = null)
            : base(string.Format("Cannot open the image file {0}", fileName), innerException)
        {
        }
    }
}
