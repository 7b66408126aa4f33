/*
 * Tests the DefaultCore singleton end to end: plug-in discovery and startup, service calls,
 * notifications and unloading, plus ConfigurationManager persistence, Encrypter round trips and
 * the MD5 hash check. The attribute-marked CoreTest plug-in classes at the end of the file are the
 * plug-ins the core discovers. Load repeats the start-up order, in which LoadPluginsFromList runs
 * when PluginAndLibDownloaded fires. Every test shares the one DefaultCore.Instance, so each event
 * handler is removed right after use, which keeps one test's handlers from firing in another.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using BravatoHelper.Core;
using BravatoHelper.Core.Helper;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using BravatoHelper.Core.Services;
using Xunit;

namespace BravatoHelper.Tests
{
    public class CoreTests
    {
        private const string Source = "/BravatoHelper.Tests;component/CoreTestPlugin.xaml";

        /// <summary>
        /// Gathers and starts the plug-ins as MainWindow does: LoadPluginsFromList on PluginAndLibDownloaded.
        /// </summary>
        private static DefaultCore Load()
        {
            DefaultCore core = DefaultCore.Instance;
            // The handler is removed as soon as LoadPlugins returns, so loading relies on the
            // event being raised during that call.
            EventHandler downloaded = (s, e) => core.LoadPluginsFromList();
            core.PluginAndLibDownloaded += downloaded;
            core.LoadPlugins();
            core.PluginAndLibDownloaded -= downloaded;
            return core;
        }

        [Fact]
        public void DiscoveryBuildsMenuSettingsPagesAndDefaultLink()
        {
            // PluginsLoaded is counted so the test can check that a single discovery raises it
            // exactly once.
            int loaded = 0;
            EventHandler<PluginsLoadedEventArgs> onLoaded = (s, e) => loaded++;
            DefaultCore.Instance.PluginsLoaded += onLoaded;
            DefaultCore core = Load();
            DefaultCore.Instance.PluginsLoaded -= onLoaded;

            Assert.Equal(1, loaded);
            int first = core.LinkGroups.FindIndex(g => g.GroupName == "CoreTestFirst");
            int second = core.LinkGroups.FindIndex(g => g.GroupName == "CoreTestSecond");
            // CoreTestFirst has GroupIndex -2 and CoreTestSecond has -1, so the lower index is
            // expected to come first.
            Assert.True(first >= 0 && first < second);
            LinkGroup group = core.LinkGroups[first];
            Assert.Equal("测试组", group.DisplayName);
            // Links follow DisplayIndex (title 1, main 2), and each name is read from the last
            // segment of its Source; for example ".../CoreTestPlugin.xaml" gives "CoreTestPlugin".
            Assert.Equal(new[] { "CoreTestTitlePlugin", "CoreTestPlugin" }, group.Links.Select(l => l.Source.OriginalString.Split('/').Last().Replace(".xaml", "")));
            // Only the Horizontal-type plug-in is expected to become the group's title link.
            Assert.Equal(new[] { true, false }, group.Links.Select(l => l.IsTitleLink));
            Assert.Contains(core.ConfigurationPages, l => l.Source.OriginalString.EndsWith("/CoreTestConfigPlugin.xaml"));
            // The Use-type plug-in is expected only among the configuration pages, and the plug-in
            // whose Start throws must not show up as a menu link.
            Assert.DoesNotContain(core.LinkGroups.SelectMany(g => g.Links), l => l.Source.OriginalString.Contains("CoreTestConfigPlugin") || l.Source.OriginalString.Contains("CoreTestFailingPlugin"));
            Assert.Equal(Source, core.DefaultLink.OriginalString);

            // The "#x" fragment checks that GetPlugin still finds the plug-in when the URI carries
            // a fragment.
            var plugin = (CoreTestPlugin)core.GetPlugin(new Uri(Source + "#x", UriKind.Relative));
            Assert.True(plugin.Started);
            // Start is expected to run only after the core has filled in the core services,
            // configuration manager and logger.
            Assert.Same(core, plugin.CoreServices);
            Assert.NotNull(plugin.ConfigurationManager);
            Assert.NotNull(plugin.Logger);
        }

        [Fact]
        public void ServiceCallReachesMethodWithLeadingParameters()
        {
            DefaultCore core = Load();

            // Echo takes two parameters, so only the leading "a" and "b" are passed and "extra" is
            // dropped; the result carries Succeed as the string "True".
            var result = core.GetPluginResult("CoreTest", new ServiceArg { FunctionName = "Echo", Parameters = new[] { "a", "b", "extra" } });
            Assert.Equal("a+b", result["Echo"]);
            Assert.Equal("True", result["Succeed"]);
            // A service is also found by its page Source, not only by its Name "CoreTest".
            result = core.GetPluginResult(Source, new ServiceArg { FunctionName = "Echo", Parameters = new[] { "c", "d" } });
            Assert.Equal("c+d", result["Echo"]);

            // An unknown service name or function name gives Succeed "False" instead of an
            // exception.
            Assert.Equal("False", core.GetPluginResult("NoSuchService", new ServiceArg { FunctionName = "Echo" })["Succeed"]);
            Assert.Equal("False", core.GetPluginResult("CoreTest", new ServiceArg { FunctionName = "NoSuchFunction" })["Succeed"]);
        }

        [Fact]
        public void NotificationReachesPluginNotify()
        {
            string message = null;
            EventHandler<PluginNotificationEventArgs> handler = (s, e) => message = e.Message;
            DefaultCore.Instance.PluginNotify += handler;
            DefaultCore.Instance.SendNotification(this, "刷机完成");
            DefaultCore.Instance.PluginNotify -= handler;
            Assert.Equal("刷机完成", message);
        }

        [Fact]
        public void UnloadingEndsThePlugins()
        {
            DefaultCore core = Load();
            var plugin = (CoreTestPlugin)core.GetPlugin(new Uri(Source, UriKind.Relative));
            // UnloadPlugins is expected to call End on every loaded plug-in.
            core.UnloadPlugins();
            Assert.True(plugin.Ended);
        }

        [Fact]
        public void SettingsPersistAcrossInstancesWithDefaults()
        {
            // A fresh GUID key keeps values saved by earlier runs from meeting this run's reads.
            string key = Guid.NewGuid().ToString();
            var first = new ConfigurationManager();
            // Keys never set return the default passed in, for plug-in and core settings alike.
            Assert.Equal("def", first.GetPluginConfiguration("FinishedTasks", "SaveFile", key, "def"));
            Assert.True(first.GetCoreConfiguration(key, true));

            string changed = null;
            first.ConfigurationChanged += (s, e) => changed = e.Key;
            first.SetPluginConfiguration("FinishedTasks", "SaveFile", key, "tasks.dat");
            Assert.Equal(key, changed);
            first.SetCoreConfiguration(key, false);
            // A separate instance that writes with empty plug-in and group names must be readable
            // later through the two-argument GetPluginConfiguration.
            new ConfigurationManager().SetPluginConfiguration("", "", key, "27,161,226");

            // A new instance has to see what the other instances wrote, so settings outlive the
            // object that saved them.
            var second = new ConfigurationManager();
            Assert.Equal("tasks.dat", second.GetPluginConfiguration("FinishedTasks", "SaveFile", key, "def"));
            Assert.False(second.GetCoreConfiguration(key, true));
            Assert.Equal("27,161,226", second.GetPluginConfiguration(key, ""));
        }

        [Fact]
        public void EncryptedLineDecryptsToItself()
        {
            var e = new Encrypter("x");
            string s = e.Encrypt("a|60|b\nc");
            // The encrypted text has no newline, so a multi-line value can be stored as a single
            // line.
            Assert.DoesNotContain("\n", s);
            Assert.Equal("a|60|b\nc", e.Decrypt(s));
        }

        [Fact]
        public void HashCheckComparesTheFilesMd5()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "rom");
            string md5;
            using (MD5 hash = MD5.Create())
            {
                md5 = BitConverter.ToString(hash.ComputeHash(Encoding.UTF8.GetBytes("rom"))).Replace("-", "");
            }

            // The digest is given in lower case, while the test computes it in upper case, so
            // HashCheck must accept lower-case hex.
            Assert.True(DefaultCore.Instance.HashCheck(file, md5.ToLowerInvariant()));
            // A digest that does not match the file's must give false.
            Assert.False(DefaultCore.Instance.HashCheck(file, "00000000000000000000000000000000"));
            File.Delete(file);
        }
    }

    /// <summary>
    /// Records whether Start and End were called, so tests can see the core drive each plug-in's
    /// life cycle; the core sets the three service properties.
    /// </summary>
    public abstract class CoreTestPluginBase : IPlugin
    {
        public ICore CoreServices { get; set; }

        public IConfigurationManager ConfigurationManager { get; set; }

        public log4net.ILog Logger { get; set; }

        public bool Started { get; private set; }

        public bool Ended { get; private set; }

        public virtual void Start()
        {
            this.Started = true;
        }

        public void End()
        {
            this.Ended = true;
        }
    }

    /// <summary>
    /// Name "CoreTest" is the service name GetPluginResult looks up, and IsDefault makes this page
    /// the DefaultLink.
    /// </summary>
    [PluginInfo(Name = "CoreTest", DisplayName = "测试", GroupName = "CoreTestFirst", GroupDisplayName = "测试组", GroupIndex = -2, DisplayIndex = 2, IsDefault = true, Type = PluginType.UI)]
    public class CoreTestPlugin : CoreTestPluginBase
    {
        /// <summary>
        /// Joins its two arguments with "+", so ("a", "b") gives "a+b", and wraps them through
        /// MakeServicesResult, which adds the Succeed entry.
        /// </summary>
        public SerializableDictionary<string, string> Echo(string first, string second)
        {
            var data = new SerializableDictionary<string, string>();
            data["Echo"] = first + "+" + second;
            return this.CoreServices.MakeServicesResult(true, "", data);
        }
    }

    /// <summary>
    /// Horizontal type with DisplayIndex 1 puts this plug-in first in CoreTestFirst as its title
    /// link.
    /// </summary>
    [PluginInfo(Name = "CoreTestTitle", DisplayName = "标题", GroupName = "CoreTestFirst", GroupDisplayName = "测试组", GroupIndex = -2, DisplayIndex = 1, Type = PluginType.Horizontal)]
    public class CoreTestTitlePlugin : CoreTestPluginBase
    {
    }

    /// <summary>
    /// Gives a second group with a higher GroupIndex, used to check group order.
    /// </summary>
    [PluginInfo(Name = "CoreTestSecond", DisplayName = "其他", GroupName = "CoreTestSecond", GroupDisplayName = "其他组", GroupIndex = -1, Type = PluginType.Tool)]
    public class CoreTestSecondPlugin : CoreTestPluginBase
    {
    }

    /// <summary>
    /// Use type: this plug-in is expected among the configuration pages, not in the menu.
    /// </summary>
    [PluginInfo(Name = "CoreTestConfig", DisplayName = "设置", GroupName = "CoreTestFirst", Type = PluginType.Use)]
    public class CoreTestConfigPlugin : CoreTestPluginBase
    {
    }

    [PluginInfo(Name = "CoreTestFailing", DisplayName = "失败", GroupName = "CoreTestFirst", Type = PluginType.UI)]
    public class CoreTestFailingPlugin : CoreTestPluginBase
    {
        /// <summary>
        /// Throws from Start, so the core must survive a failing plug-in and leave it out of the
        /// menu.
        /// </summary>
        public override void Start()
        {
            throw new InvalidOperationException();
        }
    }
}
