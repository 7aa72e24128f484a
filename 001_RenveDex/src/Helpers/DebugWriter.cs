/*
 * A StringWriter that throws text away: each Write and WriteLine overload overridden here has an
 * empty body, so calls through them neither format nor store anything, and the buffer is left
 * unchanged. Overloads not overridden here, such as Write(char), keep StringWriter's own behavior
 * and still append to the buffer.
 */
using System.IO;

namespace RenveDex.Helpers
{
    public class DebugWriter : StringWriter
    {
        public override void Write(string format, object arg0)
        {
        }

        public override void Write(string format, object arg0, object arg1)
        {
        }

        public override void Write(string format, object arg0, object arg1, object arg2)
        {
        }

        /// <summary>
        /// Since nothing is formatted, a format string that does not match its arguments raises no
        /// FormatException through these overloads.
        /// </summary>
        public override void Write(string format, params object[] arg)
        {
        }

        public override void Write(object value)
        {
        }

        public override void Write(string value)
        {
        }
        public override void Write(char[] buffer)
        {
        }

        public override void Write(char[] buffer, int index, int count)
        {
        }

        public override void WriteLine(string value)
        {
        }

        public override void WriteLine(object value)
        {
        }

        public override void WriteLine(string format, object arg0)
        {
        }

        public override void WriteLine(string format, object arg0, object arg1)
        {
        }

        public override void WriteLine(string format, object arg0, object arg1, object arg2)
        {
        }

        public override void WriteLine(string format, params object[] arg)
        {
        }
        public override void WriteLine(char[] buffer)
        {
        }

        public override void WriteLine(char[] buffer, int index, int count)
        {
        }

        public override void WriteLine()
        {
        }
    }
}
