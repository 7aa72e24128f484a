// In-memory stand-in for the Outlook host, for the example host that runs the add-in: one store whose
// calendar keeps appointments in a list, recipients addressed by SMTP address, and inspectors opened by
// Display. Nothing is sent, saved or shown.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook.InMemory
{
    public class OutlookApplication : Application
    {
        private readonly OutlookInspectors inspectors = new OutlookInspectors();

        public OutlookApplication(string currentUserAddress) { Session = new OutlookSession(currentUserAddress); }

        public NameSpace Session { get; }
        public Inspectors Inspectors => inspectors;
        /// <summary>
        /// Every call makes a new appointment whatever ItemType says, and the appointment is not
        /// added to the calendar.
        /// </summary>
        public object CreateItem(OlItemType ItemType) => new OutlookAppointment(Session, inspectors);
    }

    public class OutlookSession : NameSpace, Stores
    {
        public const string SmtpAddressProperty = "http://schemas.microsoft.com/mapi/proptag/0x39FE001E";
        private readonly List<OutlookStore> stores = new List<OutlookStore> { new OutlookStore() };

        public OutlookSession(string currentUserAddress)
        {
            var user = new OutlookRecipient(currentUserAddress);
            user.Properties[SmtpAddressProperty] = currentUserAddress;
            CurrentUser = user;
        }

        public Stores Stores => this;
        public Recipient CurrentUser { get; }
        public IEnumerator GetEnumerator() => stores.GetEnumerator();
    }

    /// <summary>A store that holds only its calendar folder.</summary>
    public class OutlookStore : Store, Folder
    {
        public OutlookItems Calendar { get; } = new OutlookItems(new List<object>());
        public MAPIFolder GetDefaultFolder(OlDefaultFolders FolderType) => this;
        public Items Items => Calendar;
    }

    /// <summary>Restrict understands clauses of the form [Property] op 'value' joined by AND.</summary>
    public class OutlookItems : Items
    {
        private static readonly Regex Clause = new Regex(@"\[(\w+)\]\s*(>=|<=|=|>|<)\s*'([^']*)'");
        private readonly List<object> items;

        public OutlookItems(List<object> items) { this.items = items; }

        public void Add(object item) => items.Add(item);
        public int Count => items.Count;
        public bool IncludeRecurrences { get; set; }
        public IEnumerator GetEnumerator() => items.GetEnumerator();

        public void Sort(string Property)
        {
            var sorted = items.OrderBy(i => Value(i, Property.Trim('[', ']'))).ToList();
            items.Clear();
            items.AddRange(sorted);
        }

        public Items Restrict(string Filter)
        {
            var clauses = Clause.Matches(Filter).Cast<Match>().ToList();
            // Text outside the clause pattern, such as OR or NOT, is skipped, so a filter with no
            // recognised clause returns every item. The result is a new collection, so sorting it
            // leaves this one's order unchanged.
            return new OutlookItems(items.Where(i => clauses.All(c => Holds(i, c))).ToList());
        }

        private static object Value(object item, string name) => item.GetType().GetProperty(name).GetValue(item);

        private static bool Holds(object item, Match clause)
        {
            var value = (IComparable)Value(item, clause.Groups[1].Value);
            var text = clause.Groups[3].Value;
            int cmp = value.CompareTo(value is DateTime ? (object)DateTime.Parse(text, CultureInfo.CurrentCulture) : text);
            switch (clause.Groups[2].Value)
            {
                case ">=": return cmp >= 0;
                case "<=": return cmp <= 0;
                case ">": return cmp > 0;
                case "<": return cmp < 0;
                default: return cmp == 0;
            }
        }
    }

    public class OutlookAppointment : AppointmentItem
    {
        private readonly OutlookInspectors inspectors;

        public OutlookAppointment(NameSpace session, OutlookInspectors inspectors)
        {
            Session = session;
            this.inspectors = inspectors;
        }

        public string Body { get; set; }
        public string Mileage { get; set; }
        public OlMeetingStatus MeetingStatus { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public Recipients Recipients { get; } = new OutlookRecipients();
        public NameSpace Session { get; }
        public void Close(OlInspectorClose SaveMode) => inspectors.Close(this);
        /// <summary>
        /// Modal is ignored. Each call opens another inspector and raises NewInspector, even for an
        /// item already open.
        /// </summary>
        public void Display(bool Modal) => inspectors.Open(this);
    }

    /// <summary>Indexes are 1-based, as in Outlook.</summary>
    public class OutlookRecipients : Recipients
    {
        private readonly List<Recipient> list = new List<Recipient>();

        public int Count => list.Count;
        public Recipient this[int Index] => list[Index - 1];
        public void Remove(int Index) => list.RemoveAt(Index - 1);
        /// <summary>
        /// Succeeds when every address contains @. Nothing is looked up, unlike Outlook, which
        /// resolves names against its address lists.
        /// </summary>
        public bool ResolveAll() => list.All(r => r.Address.Contains("@"));
        public IEnumerator GetEnumerator() => list.GetEnumerator();

        public Recipient Add(string Name)
        {
            var recipient = new OutlookRecipient(Name);
            list.Add(recipient);
            return recipient;
        }
    }

    /// <summary>An SMTP recipient: its own address entry, with no Exchange user or distribution list behind it.</summary>
    public class OutlookRecipient : Recipient, AddressEntry, PropertyAccessor
    {
        public OutlookRecipient(string address)
        {
            Address = address;
            Type = (int)OlMeetingRecipientType.olRequired;
        }

        public Dictionary<string, object> Properties { get; } = new Dictionary<string, object>();
        public string Address { get; }
        public AddressEntry AddressEntry => this;
        public bool Sendable => true;
        public int Type { get; set; }
        public PropertyAccessor PropertyAccessor => this;
        public OlAddressEntryUserType AddressEntryUserType => OlAddressEntryUserType.olSmtpAddressEntry;
        public ExchangeUser GetExchangeUser() => null;
        public ExchangeDistributionList GetExchangeDistributionList() => null;
        public object GetProperty(string SchemaName) => Properties[SchemaName];
    }

    public class OutlookInspectors : Inspectors
    {
        private readonly List<Inspector> open = new List<Inspector>();

        public event InspectorsEvents_NewInspectorEventHandler NewInspector;

        public Inspector Open(object item)
        {
            var inspector = new OutlookInspector(item);
            open.Add(inspector);
            NewInspector?.Invoke(inspector);
            return inspector;
        }

        public void Close(object item) => open.RemoveAll(i => i.CurrentItem == item);
    }

    /// <summary>There is no Word editor in memory (WordEditor is null), so the add-in writes the item's Body.</summary>
    public class OutlookInspector : Inspector
    {
        public OutlookInspector(object item) { CurrentItem = item; }

        public object CurrentItem { get; }
        public object WordEditor => null;
    }
}
