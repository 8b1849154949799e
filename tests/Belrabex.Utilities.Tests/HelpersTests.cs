/*
 * Stand-alone tests of assorted utility helpers, with no shared fixture. The only shared state is
 * process-wide: Config.singleton, the instances kept by SingletonFactory, and the machine being
 * queried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Belrabex.Utilities.Configuration;
using Belrabex.Utilities.Localization;
using Belrabex.Utilities.Logging.StatsLog;
using Belrabex.Utilities.Policy;
using Xunit;

namespace Belrabex.Utilities.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void KnownFolderListYieldsEveryIdOnceInDeclarationOrder()
        {
            // The expected sequence comes from reflecting over the public static fields, so a
            // field left out of GetIDList fails this test.
            var fields = typeof(KnownFolderIds).GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (KnownFolderID)f.GetValue(null));
            Assert.Equal(fields, KnownFolderIds.GetIDList());
            Assert.Equal(new Guid("{B4BFCC3A-DB2C-424C-B029-7FE99A87C641}"), KnownFolderIds.Desktop.ID);
            Assert.Equal(new Guid("{69D2CF90-FC33-4FB7-9A0C-EBB0F0FCB43C}"), KnownFolderIds.PhotoAlbums.ID);
        }

        [Fact]
        public void MachineAndAgentInformationIsRead()
        {
            var machine = new MachineInfo();
            Assert.False(string.IsNullOrEmpty(machine.UserName));
            Assert.Equal(Dns.GetHostName(), machine.DnsHostName);
            // DnsIpAddresses holds address strings and leaves out the loopback address.
            Assert.DoesNotContain(IPAddress.Loopback.ToString(), machine.DnsIpAddresses);
            // Version comes from the assembly version, whatever key the constructor is given.
            Assert.Equal(typeof(AgentInfo).Assembly.GetName().Version.ToString(), new AgentInfo("key").Version);
            Assert.NotNull(AgentInfo.FileVersion);
        }

        [Fact]
        public void XmlSerializationRoundTrips()
        {
            // The non-ASCII user name checks that the text encoding survives the round trip.
            var settings = new ProxySettings { ProxyHost = "proxy.example", ProxyUsername = "Café", ProxyPort = "3128", CreateDate = new DateTime(2026, 12, 1) };
            var xml = settings.SerializeToXmlString();
            Assert.StartsWith("<?xml", xml);
            var back = xml.FromXMLToObject<ProxySettings>();
            Assert.Equal("proxy.example", back.ProxyHost);
            Assert.Equal("Café", back.ProxyUsername);
            Assert.Equal(new DateTime(2026, 12, 1), back.CreateDate);
            // XML whose root element is not ProxySettings makes the serializer throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => "<Language/>".FromXMLToObject<ProxySettings>());
        }

        [Fact]
        public void Md5HashHashesFromThePositionAndRewinds()
        {
            using (var folder = new TempFolder())
            using (var stream = File.OpenRead(folder.File("data.txt", "abc")))
            {
                // The first digest covers only the bytes from position 1 onward. The call then
                // rewinds to 0, so the second digest covers all three bytes of "abc". Digests are
                // uppercase hex.
                stream.Position = 1;
                Assert.Equal("5360AF35BDE9EBD8F01F492DC059593C", stream.Md5Hash());
                Assert.Equal(0, stream.Position);
                Assert.Equal("900150983CD24FB0D6963F7D28E17F72", stream.Md5Hash());
            }

            Assert.Equal("127.0.0.1;127.0.0.2", new List<IPAddress> { IPAddress.Loopback, IPAddress.Parse("127.0.0.2") }.ToString(";"));
            // A null list gives the NULL_LIST marker instead of throwing.
            Assert.Equal("NULL_LIST", ((List<IPAddress>)null).ToString(";"));
        }

        [Fact]
        public async Task WithExceptionHandlingReportsFaultedTasksOnly()
        {
            var errors = new List<Exception>();
            var statuses = new TaskCompletionSource<TaskStatus>();
            var failure = new InvalidOperationException("background failure");
            // The explicit Func<int> fixes which Task.Run overload is used, so the task is a
            // Task<int>.
            var faulted = Task.Run(new Func<int>(() => { throw failure; }))
                .WithExceptionHandling(errors.Add, s => statuses.SetResult(s));
            // The returned task still faults: the handler reports the failure without swallowing
            // it.
            await Assert.ThrowsAsync<InvalidOperationException>(() => faulted);
            Assert.Equal(TaskStatus.Faulted, await statuses.Task);
            // The handler receives the very exception thrown, not a wrapper around it.
            Assert.Equal(new Exception[] { failure }, errors);

            var called = new TaskCompletionSource<bool>();
            // For a task that succeeds, neither callback may fire. The test waits 200 ms and
            // expects the delay to finish first.
            await Task.Run(() => { }).WithExceptionHandling(e => called.SetResult(true), s => called.SetResult(true));
            Assert.NotSame(called.Task, await Task.WhenAny(called.Task, Task.Delay(200)));
        }

        /// <summary>
        /// This subclass exposes the protected GetWebRequest so the test can inspect the timeout on
        /// a built request.
        /// </summary>
        private class TimedDownload : Extensions.WebDownload
        {
            public TimedDownload() : base(1234) { }

            public WebRequest Request(Uri address) => GetWebRequest(address);
        }

        [Fact]
        public void WebDownloadAppliesItsTimeoutToEachRequest()
        {
            // The constructor argument is a timeout in milliseconds that is copied onto each
            // request; the parameterless constructor gives 60000.
            Assert.Equal(1234, new TimedDownload().Request(new Uri("http://localhost/")).Timeout);
            Assert.Equal(60000, new Extensions.WebDownload().Timeout);
        }

        [Fact]
        public void ConfigurationDataIsReadFromXmlAndStrings()
        {
            // Only PatchingException elements that carry a Version attribute are kept, in document
            // order. An empty Version is kept as "" (Editor), an element with no Version is
            // dropped (NoVersion), and other element names are ignored.
            Config.singleton.LoadFromXML(
                "<Config><Exceptions><PatchingException Name=\"Viewer\" Version=\"2.1\" /><PatchingException Name=\"NoVersion\" />" +
                "<Other Name=\"x\" Version=\"1\" /><PatchingException Name=\"Editor\" Version=\"\" /></Exceptions></Config>");
            Assert.Equal(new[] { new PatchingException("Viewer", "2.1"), new PatchingException("Editor", "") }, Config.singleton.ApplicationExceptions);
            Assert.Equal("", Config.singleton.ApplicationExceptions[1].Version);
            // PatchingException equality compares the version as well as the name.
            Assert.NotEqual(new PatchingException("Viewer", "2.2"), new PatchingException("Viewer", "2.1"));

            var list = ExceptionList.FromString("a.exe,b.exe");
            Assert.Equal(new[] { "a.exe", "b.exe" }, list);
            Assert.Equal("a.exe,b.exe", list.ToString());
            // A missing key gives null instead of throwing.
            Assert.Equal("one", new Configurations { { (Keys)1, "one" } }.GetValue((Keys)1));
            Assert.Null(new ConfigurationValues().GetValue((Keys)1));
            Assert.Equal(PolicyMatchOperator.Contains, "contains".ToEnum<PolicyMatchOperator>());
            // Text that matches no enum member throws ArgumentException.
            Assert.Throws<ArgumentException>(() => "nothing".ToEnum<PolicyMatchOperator>());
        }

        [Fact]
        public void LanguagesAreFoundByNameOrCode()
        {
            Assert.Equal("da-DK", Language.GetAvailableLanguage("Danish").Code);
            Assert.Equal("Danish", Language.GetAvailableLanguage("da-DK").Name);
            // Lookup by name is case-sensitive, so the lowercase name finds nothing.
            Assert.Null(Language.GetAvailableLanguage("danish"));
            Assert.Contains(Language.GetAllLanguages(), l => l.Code == Language.GetDefaultLanguage().Code);
        }

        [Fact]
        public void CatalogStatsMessagesCarryTheCatalogAndAStamp()
        {
            var message = new CatalogStatsMessage("agent-1", "bloomfilter", "abc123", "2026-12-01");
            Assert.Equal("CatalogLoaded", message.Event);
            Assert.Equal("agent-1", message.AgentId);
            Assert.Equal("bloomfilter", message.CatalogInfo.CatalogName);
            // The stamp is a UTC time to the second, ending in the literal " UTC".
            Assert.Matches(new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2} UTC$"), message.Stamp);
        }

        /// <summary>
        /// Private, so no other test can create this type's singleton entry before the first
        /// assertion below.
        /// </summary>
        private class Shared
        {
        }

        [Fact]
        public void SingletonFactoryHandsOutOneInstancePerType()
        {
            // GetInstance never creates anything. Separate factory objects share instances, so the
            // stored instance is per type, not per factory.
            Assert.Null(new SingletonFactory().GetInstance<Shared>());
            var created = new SingletonFactory().CreateInstance<Shared>();
            Assert.Same(created, new SingletonFactory().CreateInstance<Shared>());
            Assert.Same(created, new SingletonFactory().GetInstance<Shared>());
        }

        [Fact]
        public void JsonSurrogateCarriesDictionariesThroughDataContractSerializer()
        {
            // The arguments are no known types, an unlimited item count, extension data kept, no
            // reference preservation, and the surrogate. The last assertion shows that the
            // surrogate writes the dictionary out as JSON text.
            var serializer = new DataContractSerializer(typeof(Dictionary<string, object>), new Type[0], int.MaxValue, false, false, new JsonSurrogate());
            var stream = new MemoryStream();
            serializer.WriteObject(stream, new Dictionary<string, object> { { "groups", new[] { "admins" } }, { "count", 2 } });
            stream.Position = 0;
            var back = (Dictionary<string, object>)serializer.ReadObject(stream);
            // The int comes back as an int; the string array comes back as some enumerable and is
            // compared element by element.
            Assert.Equal(2, back["count"]);
            Assert.Equal(new object[] { "admins" }, ((System.Collections.IEnumerable)back["groups"]).Cast<object>());
            Assert.Contains("{\"groups\":[\"admins\"],\"count\":2}", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
