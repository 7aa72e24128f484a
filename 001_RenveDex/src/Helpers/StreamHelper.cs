/*
 * Returns a new MemoryStream holding buffer followed by the bytes of stream, disposes the input
 * stream in every case, and wraps any failure in ApplicationException.
 */
using System;
using System.IO;

namespace RenveDex.Helpers
{
public static class StreamHelper
{
    public static MemoryStream PrependToStream(MemoryStream stream, byte[] buffer)
    {
        MemoryStream returnValue = new MemoryStream();

        try
        {
            byte[] arrPreStreamBytes = stream.ToArray();

            returnValue.Write(buffer, 0, buffer.Length);
            returnValue.Write(arrPreStreamBytes, 0, arrPreStreamBytes.Length);
        }
        catch (Exception e)
        {
            throw new ApplicationException("An exception occurred while prepending to the stream.", e);
        }
        finally
        {
            stream.Dispose();
        }

        // Position is left at the end, e.g. 3 + 5 bytes leaves Position 8, so callers must seek to
        // 0 before reading.
        return returnValue;
    }

}
}
