// Stand-in for the Outlook object model interop (Microsoft.Office.Interop.Outlook): only the interfaces,
// members and enum names that the add-in calls. The in-memory host is in InMemory.cs.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Outlook
{
    /// <summary>
    /// These enums number their names from zero, so their values differ from Outlook's, where
    /// olAppointmentItem is 1, olFolderCalendar 9, olRequired 1 and olOptional 2. Only the names
    /// match, and Recipient.Type holds 0 for olRequired here.
    /// </summary>
    public enum OlItemType { olAppointmentItem }
    public enum OlInspectorClose { olDiscard }
    public enum OlMeetingStatus { olMeeting }
    public enum OlMeetingRecipientType { olRequired, olOptional }
    public enum OlDefaultFolders { olFolderCalendar }
    public enum OlAddressEntryUserType { olSmtpAddressEntry, olExchangeDistributionListAddressEntry }

    public interface Application
    {
        object CreateItem(OlItemType ItemType);
        NameSpace Session { get; }
        Inspectors Inspectors { get; }
    }

    public interface NameSpace
    {
        Stores Stores { get; }
        Recipient CurrentUser { get; }
    }

    public interface Stores : IEnumerable { }

    public interface Store
    {
        MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType);
    }

    public interface MAPIFolder
    {
        Items Items { get; }
    }

    public interface Folder : MAPIFolder { }

    public interface Items : IEnumerable
    {
        int Count { get; }
        bool IncludeRecurrences { get; set; }
        Items Restrict(string Filter);
        void Sort(string Property);
    }

    public interface AppointmentItem
    {
        string Body { get; set; }
        string Mileage { get; set; }
        OlMeetingStatus MeetingStatus { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        Recipients Recipients { get; }
        NameSpace Session { get; }
        void Close(OlInspectorClose SaveMode);
        void Display(bool Modal);
    }

    public interface MeetingItem
    {
        Recipients Recipients { get; }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
        object WordEditor { get; }
    }

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    public interface Inspectors
    {
        event InspectorsEvents_NewInspectorEventHandler NewInspector;
    }

    public interface Recipients : IEnumerable
    {
        int Count { get; }
        Recipient this[int Index] { get; }
        Recipient Add(string Name);
        void Remove(int Index);
        bool ResolveAll();
    }

    public interface Recipient
    {
        string Address { get; }
        AddressEntry AddressEntry { get; }
        bool Sendable { get; }
        int Type { get; set; }
        PropertyAccessor PropertyAccessor { get; }
    }

    public interface PropertyAccessor
    {
        object GetProperty(string SchemaName);
    }

    public interface AddressEntry
    {
        string Address { get; }
        OlAddressEntryUserType AddressEntryUserType { get; }
        ExchangeUser GetExchangeUser();
        ExchangeDistributionList GetExchangeDistributionList();
    }

    public interface ExchangeUser
    {
        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeDistributionList
    {
        AddressEntries GetExchangeDistributionListMembers();
    }

    public interface AddressEntries : IEnumerable { }
}
