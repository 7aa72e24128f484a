/*
 * Deep-copies a value by round-tripping it through DataContractSerializer in memory, so T must be
 * data-contract serializable.
 */
using System.IO;
using System.Runtime.Serialization;

namespace RenveDex.Helpers
{
    public static class CopyHelper
    {
        public static T Copy<T>(this T source)
        {
            var initial = new DataContractSerializer(typeof(T));

            using (Stream stream = new MemoryStream())
            {
                initial.WriteObject(stream, source);
                // Rewinds after writing, because reading from the end of the stream would find no
                // data.
                stream.Position = 0;
                return (T)initial.ReadObject(stream);
            }
        }
    }
}
