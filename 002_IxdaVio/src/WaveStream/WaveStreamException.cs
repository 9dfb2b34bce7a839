#region using
using System;
#endregion
namespace WaveStream
{
    #region Exceptions
    /// <summary>
    /// thrown when there is a problem within the wave stream libary.
    /// </summary>
    public class WaveStreamException : Exception
    {
        #region Constructors
        public WaveStreamException()
            : base()
        { }
        public WaveStreamException(string message)
            : base(message)
        { }
        public WaveStreamException(string message, Exception innerException)
            : base(message, innerException)
        { }
        #endregion
    }
    #endregion
}
