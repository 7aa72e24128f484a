/*
 * Interop types for logging instrumentation events to a native client library. An event_t carries
 * a type name and two pointer-and-count pairs: one to an array of attribute_t name/value strings,
 * the other to an array of metric_t entries holding a name and a double. log_event_t passes a
 * handle and a pointer to such an event. Two status enums report library-loading problems and
 * client errors separately.
 */
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Instrumentation
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct attribute_t
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        [MarshalAs(UnmanagedType.LPStr)]
        public string value;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct event_t
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string type;
        /// <summary>
        /// attribute_count must equal the number of attribute_t structs at attributes. For example,
        /// a count of 2 means two structs laid back to back in unmanaged memory. metric_count works
        /// the same way.
        /// </summary>
        public uint attribute_count;
        public IntPtr attributes;
        public uint metric_count;
        public IntPtr metrics;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct metric_t
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string name;
        public double value;
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate int log_event_t(IntPtr handle,
                                                          IntPtr log_event);


    public enum instrumentation_interop_status_t
    {
        INSTRUMENTATION_INTEROP_OK = 0,
        INSTRUMENTATION_INTEROP_ERR = 1,
        INSTRUMENTATION_INTEROP_CANNOT_LOAD_LIBRARY = 2,
        INSTRUMENTATION_INTEROP_CANNOT_FIND_PROC = 3,
        INSTRUMENTATION_INTEROP_ILLEGAL_ARGUMENT = 4
    };



    public enum instrumentation_status_t
    {
        INSTRUMENTATION_CLIENT_OK = 0,
        INSTRUMENTATION_CLIENT_ERR = 1,

        INSTRUMENTATION_CLIENT_NAMESPACE_INVALID = 2,
        INSTRUMENTATION_CLIENT_INVALID_ARGUMENTS = 3,
        INSTRUMENTATION_CLIENT_OUT_OF_MEMORY = 4,
        INSTRUMENTATION_CLIENT_NAME_NOT_FOUND = 5
    };
}
