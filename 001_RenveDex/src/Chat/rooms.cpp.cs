/*
 * Declares the interop layouts and Cdecl callback signatures for chat rooms, room members,
 * messages, search results, thumbnails and typing indicators. Native code delivers this data
 * through those callbacks. Every struct is sequential with 4-byte packing, so each field must sit
 * exactly where the native definition expects it. List structs pair a count with a pointer to an
 * element array and carry a pointer named next to another list. Callbacks hand over raw pointers,
 * so handlers read the pointed-to structs themselves; each callback also receives an opaque
 * context pointer as its last argument.
 */
using RenveDex.ChimeServices;
using System;
using System.Runtime.InteropServices;

namespace RenveDex.Chat
{
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct room_member_t
    {
        /// <summary>
        /// The profile_t is embedded by value, so its whole size is part of this struct's layout,
        /// and any change to profile_t shifts room_role.
        /// </summary>
        public profile_t profile; //struct

        /// <summary>
        /// This is a 4-byte flag. Zero means false and any non-zero value means true.
        /// </summary>
        public UInt32 is_present; //boolean

        /// <summary>
        /// The enum travels as a 4-byte integer.
        /// </summary>
        public room_membership_role_t room_role; //enum
    }
    /// <summary>
    /// Native code keeps these delegates only as raw function pointers. The managed delegate must
    /// therefore stay referenced for as long as native code may call it, or the garbage collector
    /// can reclaim it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void room_list_event_handler_t(IntPtr rooms, IntPtr metadata, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void room_membership_delete_event_handler_t(IntPtr room, IntPtr metadata, IntPtr context);
   
    /// <summary>
    /// Values follow declaration order: non_member is 0, administrator_role is 1 and member_role is
    /// 2. They must match the native numbering.
    /// </summary>
    public enum room_membership_role_t
    {
        non_member = 0, /*!< User is not a member */
        administrator_role, /*!< User is an administrator*/
        member_role /*!< User is a member */
    }

    /// <summary>
    /// result carries the outcome and error_message is copied into a managed string for the call.
    /// message and request_token stay raw pointers for the handler to read.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void room_message_callback_t(IntPtr message, IntPtr request_token, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]String error_message, IntPtr context);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void room_message_event_callback_t(IntPtr message, IntPtr metaData, IntPtr context);

    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]

    public struct room_message_t
    {
        /// <summary>
        /// ByValTStr with SizeConst 37 stores the id inline as a 37-byte char array. The marshaler
        /// reserves one byte for the terminating null, so at most 36 characters fit and longer text
        /// is cut off.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string room_id;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string message_id;

        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public System.IntPtr content;

        /// <summary>
        /// The same rule applies here: the buffer is 21 bytes, so at most 20 characters fit.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        /// char[21]
        public string created_on_date;

        /// Return Type: boolean->unsigned int
        public uint is_edited;

        /// Return Type: boolean->unsigned int
        public uint is_mentioned;

        /// Return Type: boolean->unsigned int
        public uint is_system_message;

        /// <summary>
        /// sender, mentions_list and attachment are all embedded by value, so their sizes fix the
        /// offsets of everything that follows.
        /// </summary>
        public profile_t sender;

        /// Return Type: mentions_list_t
        public mentions_list_t mentions_list;

        /// Return Type: attachment_t->iam_attachment
        public attachment_t attachment;
    }

    /// <summary>
    /// The messages list arrives as a raw pointer together with the result and a copied error
    /// message.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void room_messages_list_callback_t(IntPtr messages, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]String error_message, IntPtr context);

    /// <summary>
    /// To walk the array, element i starts at messages + i *
    /// Marshal.SizeOf(typeof(room_message_t)). For example, with messages_count 3 and element size
    /// s, the reads start at offsets 0, s and 2s.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]

    public struct room_messages_list_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string room_id;

        /// unsigned int
        public uint messages_count;

        /// room_message_t*
        public System.IntPtr messages;

        /// Return Type: messages_list_t*
        public System.IntPtr next;
    }

    /// <summary>
    /// This holds only a pointer to the notification preferences. Its target must be read
    /// separately.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]

    public struct room_preferences_t
    {
        /// Return Type: notification_preferences_t*
        public System.IntPtr notification_preferences;
    }
    /// <summary>
    /// Numbering starts at 1, so a zero-filled room_t has a privacy value that matches no named
    /// member.
    /// </summary>
    public enum room_privacy_t
    {
        public_room = 1, /** <public room type */
        private_room = 2 /** <private room type */
    }

    /// <summary>
    /// members and members_count form a pointer-and-count pair, read the same way as the messages
    /// array. The unread counters are plain 4-byte values.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct room_t
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string room_id;

        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public System.IntPtr name;

        public room_privacy_t privacy;

        /// <summary>
        /// room_type_t also starts at 1, so 0 is unnamed here too.
        /// </summary>
        public room_type_t type;

        /// <summary>
        /// visibility_t starts with hidden = 0, so a zero-filled room reads as hidden.
        /// </summary>
        public visibility_t visibility;        

        public room_invite_preference_t invite_preference;

        /// unsigned int
        public uint members_count;

        /// room_members
        public System.IntPtr members;

        /// unsigned int
        public uint unread_count;

        /// unsigned int
        public uint unread_mention;

        /// Return Type: room_preferences_t*
        public System.IntPtr room_preferences;
    }

    public enum room_type_t
    {
        standard_room = 1, /** <standard chat room */
        meeting_room = 2, /** <meeting chat room */
        organization_room = 3 /** organization room */
    }

    /// <summary>
    /// This has the same count, array and next shape as room_messages_list_t, applied to rooms.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct rooms_list_t
    {
        /// unsigned int
        public uint rooms_count;

        /// index
        public System.IntPtr rooms;

        /// Return Type: room_list_t*
        public System.IntPtr next;
    }
    /// <summary>
    /// parent_type states what kind of resource parent_id names. The remaining fields repeat the
    /// message fields in a different order, so the order must follow the native struct rather than
    /// room_message_t.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]

    public struct search_message_result_t
    {
        public resource_type_t parent_type;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string parent_id;

        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public System.IntPtr name;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 37)]
        /// char[37]
        public string message_id;

        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public System.IntPtr content;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 21)]
        /// char[21]
        public string created_on_date;

        public profile_t sender;

        /// Return Type: attachment_t->iam_attachment
        public attachment_t attachment;

        /// unsigned int
        public uint members_count;

        /// room_members
        public System.IntPtr members;

        /// Return Type: boolean->unsigned int
        public uint is_mentioned;

        /// Return Type: mentions_list_t
        public mentions_list_t mentions_list;
    }
    /// <summary>
    /// The results arrive as a raw pointer together with the outcome and a copied error message.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void search_results_callback_t(IntPtr results, MESSAGING_RESULT result, [MarshalAs(UnmanagedType.LPStr)]String error_message, IntPtr context);

    /// <summary>
    /// Here next comes first, ahead of count and messages, unlike the other list structs. The order
    /// cannot be aligned with those structs without breaking the layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct search_results_t
    {
        public System.IntPtr next;
        public uint count;
        public System.IntPtr messages;
    }

    /// <summary>
    /// bits is a raw pointer left for the caller to read. content_type is copied into a managed
    /// string when the struct is marshaled from native memory.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]

    public struct thumbnail_t
    {
        /// unsigned int
        public uint width;

        /// unsigned int
        public uint height;

        /// unsigned int
        public uint length;

        /// char*
        public System.IntPtr bits;

        /// char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string content_type;
    }
    /// <summary>
    /// Both ids are char pointers, converted to and from managed strings by the marshaler.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Ansi)]
    public struct typing_indicator_t
    {
        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string profile_id;

        /// Return Type: char*
        [MarshalAs(UnmanagedType.LPStr)]
        public string conversation_id;
    }
    /// <summary>
    /// Here hidden is 2, while visibility_t.hidden is 0, so values cannot be cast between the two
    /// enums.
    /// </summary>
    public enum visibility_query_states
    {
        all = 0,
        visible = 1,
        hidden = 2
    }
    public enum visibility_t
    {
        hidden = 0, //!< not visible
        visible = 1 //!< visible
    }
}
