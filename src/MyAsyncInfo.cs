using System;
using System.IO;

/// <summary>
/// Pairs a buffer with a stream. Both can be set after construction, and null is not rejected.
/// </summary>
public class MyAsyncInfo
{
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="array">Byte array to read</param>
    /// <param name="stream">Stream to read</param>
    public MyAsyncInfo(Byte[] array, Stream stream)
    {
        ByteArray = array;
        MyStream = stream;
    }

    /// <summary>
    /// Byte array
    /// </summary>
    public Byte[] ByteArray { get; set; }

    /// <summary>
    /// Stream
    /// </summary>
    public Stream MyStream { get; set; }
}
