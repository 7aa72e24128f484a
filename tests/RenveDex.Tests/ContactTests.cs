using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RenveDex.Managers;
using RenveDex.Models;
using RenveDex.Models.Repositories;
using RenveDex.OnboardingTasks;
using RenveDex.ViewModels;
using Xunit;

namespace RenveDex.Tests
{
    public class ContactTests
    {
        private readonly LocalServer server = LocalServer.Instance;
        private const string TwoContacts = "[{\"id\":\"c1\",\"email\":\"ann@corp.test\",\"full_name\":\"Ann\"},{\"id\":\"c2\",\"email\":\"bob@corp.test\"}]";

        public ContactTests()
        {
            server.Reset();
            server.PointEndpoints();
            UserManager.Instance.SaveUserContacts(new List<Contact>());
        }

        private static T Wait<T>(TaskCompletionSource<T> done)
        {
            Assert.True(done.Task.Wait(5000));
            return done.Task.Result;
        }

        [Fact] // the contacts list loads from the server, asks their presence and is served from the cache next time
        public void ContactsAreLoadedWithPresenceThenServedFromTheCache()
        {
            server.Answer("GET", "/contacts", 200, TwoContacts);
            server.Answer("GET", "/presence", 200, "{\"Presences\":[]}");
            var done = new TaskCompletionSource<IList<Contact>>();
            UserManager.Instance.LoadUserContacts((contacts, error) => done.SetResult(contacts), fetchFromServer: true);

            server.Next("GET", "/contacts");
            var loaded = Wait(done);
            Assert.Equal(new[] { "c1", "c2" }, loaded.Select(c => c.Profile.Id));
            Assert.Equal("ann@corp.test", loaded[0].Profile.Email);
            Assert.Contains("profile-ids=c1,c2", System.Uri.UnescapeDataString(server.Next("GET", "/presence").Query));

            Assert.True(SpinWait.SpinUntil(() => UserManager.Instance.GetUserContacts().Count == 2, 5000));
            IList<Contact> cached = null;
            UserManager.Instance.LoadUserContacts((contacts, error) => cached = contacts);
            Assert.Equal(loaded, cached);
        }

        [Fact] // the loadResponse rule: the invite posts the e-mail and the reply fills the same invite
        public void InvitePostsTheEmailAndLoadsTheReplyIntoItself()
        {
            server.Answer("POST", "/invites", 201, "{\"id\":\"p7\",\"email\":\"cy@corp.test\",\"profile\":{\"id\":\"p7\",\"email\":\"cy@corp.test\",\"full_name\":\"Cy\"}}");
            var invite = new Invite { Profile = new Profile { Email = "cy@corp.test", FullName = "local" } };
            var done = new TaskCompletionSource<Invite>();
            invite.Create(ok => done.SetResult(ok), err => done.SetException(new System.Exception(err.Message)));

            Assert.Contains("\"email\":\"cy@corp.test\"", server.Next("POST", "/invites").Body);
            var result = Wait(done);
            Assert.Same(invite, result);
            Assert.Equal("p7", result.Id);
            Assert.Equal("Cy", result.Profile.FullName);
        }

        [Theory] // invite suggestions: offered only when nothing was sent or rejected before; the invite window loads them; a rejection posts the profile id
        [InlineData("[]", true)]
        [InlineData("[{\"id\":\"p3\"}]", false)]
        public void SuggestionsAreOfferedAndRejected(string rejectedBefore, bool offered)
        {
            server.Answer("GET", "/sent_invites", 200, "[]");
            server.Answer("GET", "/rejected_contact_suggestions", 200, rejectedBefore);
            server.Answer("GET", "/contact_suggestions", 200, "{\"suggestions\":[{\"id\":\"p9\",\"email\":\"dee@corp.test\"}],\"others\":[]}");
            Assert.Equal(offered, new SuggestedContactsTask().IsAvailable);
            server.Next("GET", "/contact_suggestions");
            var invite = new InviteViewModel();
            Assert.True(SpinWait.SpinUntil(() => invite.IsSuggestedContactsEnabled, 5000));

            server.Answer("POST", "/rejected_contact_suggestions", 201, "{}");
            var done = new TaskCompletionSource<bool>();
            EvmevoRepository<RejectedContactSuggestion>.Instance.Create(new RejectedContactSuggestion { Profile_Id = "p9" },
                ok => done.SetResult(true), err => done.SetResult(false));
            Assert.Contains("\"profile_id\":\"p9\"", server.Next("POST", "/rejected_contact_suggestions").Body);
            Assert.True(Wait(done));
        }

        [Fact] // the mobile-app tip is offered while no mobile client is registered
        public void MobileTipIsOfferedWithoutAMobileClient()
        {
            server.Answer("GET", "/clients", 200, "[{\"id\":\"cl1\",\"mobile?\":false}]");
            Assert.True(new GetEvmevoMobileTask().IsAvailable);
            server.Next("GET", "/clients");
        }

        [Fact] // adding a contact from a conversation invites the profile; deleting removes the contact by id
        public void ContactIsAddedAndDeleted()
        {
            server.Answer("POST", "/invites", 201, "{\"id\":\"p5\",\"profile\":{\"id\":\"p5\"}}");
            var added = new TaskCompletionSource<bool>();
            UserManager.Instance.AddContact(new Profile { Id = "p5", Email = "eve@corp.test" }, ok => added.SetResult(ok));
            Assert.Contains("\"email\":\"eve@corp.test\"", server.Next("POST", "/invites").Body);
            Assert.True(Wait(added));

            server.Answer("DELETE", "/contacts/c5", 200, "{}");
            var deleted = new TaskCompletionSource<bool>();
            UserManager.Instance.DeleteContact(new Contact { Id = "c5", Profile = new Profile { Id = "p5" } }, ok => deleted.SetResult(ok));
            server.Next("DELETE", "/contacts/c5");
            Assert.True(Wait(deleted));
        }

        [Fact] // a refused invite reports failure
        public void RefusedInviteReportsFailure()
        {
            server.Answer("POST", "/invites", 422, "{\"errors\":{\"email\":[{\"code\":1}]}}");
            var added = new TaskCompletionSource<bool>();
            UserManager.Instance.AddContact(new Profile { Id = "p6", Email = "bad@" }, ok => added.SetResult(ok));
            Assert.False(Wait(added));
        }

        [Theory] // deleting by profile id: with an empty cache the contacts are loaded, searched, then the match is deleted
        [InlineData("c2", true)]
        [InlineData("c9", false)]
        public void DeleteByProfileIdSearchesTheLoadedContacts(string profileId, bool found)
        {
            server.Answer("GET", "/contacts", 200, TwoContacts);
            server.Answer("DELETE", "/contacts/c2", 200, "{}");
            var deleted = new TaskCompletionSource<bool>();
            UserManager.Instance.DeleteContact(profileId, ok => deleted.SetResult(ok));

            Assert.Equal(found, Wait(deleted));
            if (found) server.Next("DELETE", "/contacts/c2");
            else Assert.DoesNotContain(server.Requests, r => r.Method == "DELETE");
            Assert.True(SpinWait.SpinUntil(() => UserManager.Instance.GetUserContacts().Count == 2, 5000));
        }

        [Fact] // the personalized link is read, created by name and deleted
        public void PersonalizedLinkIsReadCreatedAndDeleted()
        {
            server.Answer("GET", "/vanity_names", 200, "{\"name\":\"ann\",\"passcode\":\"1234\",\"vanity_url\":\"https://meet.test/ann\",\"profile_id\":\"p1\"}");
            var read = new TaskCompletionSource<VanityName>();
            EvmevoRepository<VanityName>.Instance.Get(new VanityName { ProfileId = "p1" }, null, ok => read.SetResult(ok), err => read.SetResult(null));
            var vanity = Wait(read);
            Assert.Equal("ann", vanity.Name);
            Assert.Equal("1234", vanity.Passcode);
            Assert.Equal("https://meet.test/ann", vanity.VanityUrl);

            server.Answer("POST", "/vanity_names", 201, "{\"name\":\"ann2\",\"vanity_url\":\"https://meet.test/ann2\"}");
            var created = new TaskCompletionSource<VanityName>();
            EvmevoRepository<VanityName>.Instance.Create(new VanityName { Name = "ann2" }, ok => created.SetResult(ok), err => created.SetResult(null));
            Assert.Contains("\"name\":\"ann2\"", server.Next("POST", "/vanity_names").Body);
            Assert.Equal("https://meet.test/ann2", Wait(created).VanityUrl);

            server.Answer("DELETE", "/vanity_names", 200, "{}");
            var deleted = new TaskCompletionSource<bool>();
            EvmevoRepository<VanityName>.Instance.Delete(new VanityName { ProfileId = "p1" }, () => deleted.SetResult(true), err => deleted.SetResult(false), useModelIdOnly: false);
            server.Next("DELETE", "/vanity_names");
            Assert.True(Wait(deleted));
        }

        [Fact] // the settings are put for the profile and this device
        public void ProfileSettingsArePutForThisDevice()
        {
            server.Answer("PUT", "/profile_settings/p-1", 200, "{\"settings\":{\"use_personalized_pin_setting\":true,\"preferred_dialin_iso\":\"Canada\"}}");
            var settings = new ProfileSettings { Profile = new Profile { Id = "p-1" }, UsePersonalizedPINSetting = true, PreferredDialinIso = "Canada", PreferredDialinTollFree = true };
            var done = new TaskCompletionSource<ProfileSettings>();
            EvmevoRepository<ProfileSettings>.Instance.Put(settings, ok => done.SetResult(ok), err => done.SetException(new System.Exception(err.Message)));

            var request = server.Next("PUT", "/profile_settings/p-1");
            Assert.Contains("client_static_id=" + settings.ClientStaticID + "&client_type=WindowsDevice", request.Query);
            Assert.Contains("\"use_personalized_pin_setting\":true", request.Body);
            Assert.Contains("\"preferred_dialin_iso\":\"Canada\"", request.Body);
            Assert.Contains("\"preferred_dialin_toll_free\":true", request.Body);
            Assert.True(Wait(done).UsePersonalizedPINSetting);
        }
    }
}
