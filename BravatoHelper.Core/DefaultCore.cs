/*
 * Runs plug-ins in two steps. LoadPlugins scans the assemblies in the program folder and keeps the
 * concrete IPlugin classes that carry PluginInfo. LoadPluginsFromList then creates each one, hands
 * it this core, the shared settings and a logger, starts it, and turns its PluginInfo into a menu
 * link, a settings page or the default page. Started plug-ins are stored under a pack-style Source
 * path; GetPlugin uses it to give a frame its plug-in, and GetPluginResult uses it to call a
 * plug-in method by name. The two load steps must run in that order, and StartWorking,
 * PluginAndLibDownloaded, WorkFinished and PluginsLoaded announce their progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using BravatoHelper.Core.Helper;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Logger;
using BravatoHelper.Core.Model;
using BravatoHelper.Core.Services;
using log4net;

namespace BravatoHelper.Core
{
    /// <summary>
    /// The host's core: finds the plug-ins beside the exe, starts them, builds the menu from their
    /// PluginInfo and carries services and notifications between them.
    /// </summary>
    public class DefaultCore : ICore
    {
        /// <summary>
        /// The notices shown in the banners, one BBCode line each, beside the exe.
        /// </summary>
        public const string NotificationsFile = "Notifications.txt";

        /// <summary>
        /// Created once when the type is first used. The constructor is private, so Instance is the
        /// only way to reach the core.
        /// </summary>
        private static readonly DefaultCore instance = new DefaultCore();

        /// <summary>
        /// One settings store is handed to every plug-in, so all of them read and write the same
        /// Configuration.xml through one object.
        /// </summary>
        private readonly IConfigurationManager configurationManager = new ConfigurationManager();

        /// <summary>
        /// Filled by LoadPlugins and read by LoadPluginsFromList. It holds types only, so no
        /// plug-in is created until the second step.
        /// </summary>
        private readonly List<Type> pluginTypes = new List<Type>();

        /// <summary>
        /// The started plug-ins by their Source.
        /// </summary>
        private readonly Dictionary<string, IPlugin> plugins = new Dictionary<string, IPlugin>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The Encrypter comes from a fixed password, so text it encrypts in one run decrypts in
        /// any later run. Notifications, LinkGroups and ConfigurationPages start empty rather than
        /// null, so readers need no null check before the first load.
        /// </summary>
        private DefaultCore()
        {
            this.Log = LogHelper.GetLogger(typeof(DefaultCore));
            this.Encrypter = new Encrypter("BravatoHelper");
            this.Notifications = new List<string>();
            this.LinkGroups = new List<LinkGroup>();
            this.ConfigurationPages = new List<Link>();
        }

        #region 事件

        public event EventHandler<PluginsLoadedEventArgs> PluginsLoaded;

        public event EventHandler<StartWorkingEventArgs> StartWorking;

        public event EventHandler<WorkFinishedEventArgs> WorkFinished;

        public event EventHandler<PluginNotificationEventArgs> PluginNotify;

        public event EventHandler PluginAndLibDownloaded;

        #endregion

        #region 属性

        public static DefaultCore Instance
        {
            get { return instance; }
        }

        public ILog Log { get; private set; }

        public List<string> Notifications { get; private set; }

        public List<LinkGroup> LinkGroups { get; private set; }

        public List<Link> ConfigurationPages { get; private set; }

        public Uri DefaultLink { get; private set; }

        public Encrypter Encrypter { get; private set; }

        #endregion

        #region 方法

        /// <summary>
        /// Gathers the plug-in types of the assemblies beside the exe, then raises PluginAndLibDownloaded.
        /// </summary>
        public void LoadPlugins()
        {
            // StartWorking is raised before the folder is read, so a listener can show its message
            // for the whole scan.
            if (this.StartWorking != null)
            {
                this.StartWorking(this, new StartWorkingEventArgs { Message = "正在加载插件..." });
            }

            // Cleared so that calling LoadPlugins again does not list a type twice.
            this.pluginTypes.Clear();
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Every .dll and then every .exe in the program folder is tried, the host's own exe
            // included. A file that is not a managed assembly makes GetAssemblyName or Load throw,
            // and the outer catch skips it with a debug entry.
            foreach (string file in Directory.GetFiles(folder, "*.dll").Concat(Directory.GetFiles(folder, "*.exe")))
            {
                try
                {
                    // Load by name, so an assembly already loaded is not loaded twice.
                    Assembly assembly = Assembly.Load(AssemblyName.GetAssemblyName(file));
                    Type[] types;
                    try
                    {
                        types = assembly.GetExportedTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        // The types that did load are taken from the exception's Types with the
                        // nulls removed, so the rest of the assembly is still scanned.
                        types = ex.Types.Where(t => t != null).ToArray();
                    }

                    foreach (Type type in types)
                    {
                        try
                        {
                            // A plug-in must be a public, concrete class that implements IPlugin
                            // and carries PluginInfo; GetExportedTypes already limits the list to
                            // public types. A check that throws skips only that type.
                            if (type.IsClass && !type.IsAbstract && typeof(IPlugin).IsAssignableFrom(type) && Attribute.IsDefined(type, typeof(PluginInfo)))
                            {
                                this.pluginTypes.Add(type);
                            }
                        }
                        catch (Exception ex)
                        {
                            this.Log.Debug(string.Format("跳过类型 {0}: {1}", type.FullName, ex.Message));
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.Log.Debug(string.Format("跳过文件 {0}: {1}", file, ex.Message));
                }
            }

            // Raised once the type list is complete, so LoadPluginsFromList can create the
            // plug-ins from it.
            if (this.PluginAndLibDownloaded != null)
            {
                this.PluginAndLibDownloaded(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Creates and starts the gathered plug-ins and builds the menu, the settings pages and the default link.
        /// </summary>
        public void LoadPluginsFromList()
        {
            // Everything the previous load built is cleared first, so a second call rebuilds the
            // menu rather than adding to it. Plug-ins from an earlier call are removed from
            // plugins without End being called here.
            this.plugins.Clear();
            this.LinkGroups.Clear();
            this.ConfigurationPages.Clear();
            this.DefaultLink = null;

            // Started plug-ins bound for the menu are kept with their PluginInfo, so they can be
            // grouped and sorted once all have started.
            var started = new List<KeyValuePair<PluginInfo, Link>>();
            foreach (Type type in this.pluginTypes)
            {
                PluginInfo info = (PluginInfo)Attribute.GetCustomAttribute(type, typeof(PluginInfo));
                // The key and page address are built from the assembly's simple name and the class
                // name without its namespace. For class Demo.Pages.HomePage in assembly Demo this
                // gives /Demo;component/HomePage.xaml, which names a HomePage.xaml resource at the
                // root of Demo.
                string source = string.Format("/{0};component/{1}.xaml", type.Assembly.GetName().Name, type.Name);
                try
                {
                    // Creation needs a public parameterless constructor. The core, the shared
                    // settings and a logger named after the type are set before Start, so Start
                    // can already use them. If creation or Start throws, the plug-in is logged,
                    // left out of plugins and gets no link.
                    IPlugin plugin = (IPlugin)Activator.CreateInstance(type);
                    plugin.CoreServices = this;
                    plugin.ConfigurationManager = this.configurationManager;
                    plugin.Logger = LogHelper.GetLogger(type);
                    plugin.Start();
                    // The indexer is used rather than Add, so a second type with the same Source
                    // replaces the first instead of throwing.
                    this.plugins[source] = plugin;
                }
                catch (Exception ex)
                {
                    this.Log.Error(string.Format("插件 {0} 加载失败", type.FullName), ex);
                    continue;
                }

                var link = new Link
                {
                    DisplayName = info.DisplayName,
                    Source = new Uri(source, UriKind.Relative),
                    IsTitleLink = info.Type == PluginType.Horizontal
                };
                // Only the first IsDefault plug-in in scan order becomes the default, whatever its
                // type, settings pages included.
                if (info.IsDefault && this.DefaultLink == null)
                {
                    this.DefaultLink = link.Source;
                }

                // Use plug-ins become settings pages and never appear in the menu groups.
                if (info.Type == PluginType.Use)
                {
                    this.ConfigurationPages.Add(link);
                }
                else
                {
                    started.Add(new KeyValuePair<PluginInfo, Link>(info, link));
                }
            }

            // Groups are ordered by the smallest GroupIndex among their members, and links within
            // a group by DisplayIndex. For example, group A with indexes 3 and 1 (smallest 1)
            // comes before group B with index 2. The group's display name comes from its first
            // member in scan order.
            foreach (var group in started.GroupBy(p => p.Key.GroupName).OrderBy(g => g.Min(p => p.Key.GroupIndex)))
            {
                var linkGroup = new LinkGroup { GroupName = group.Key, DisplayName = group.First().Key.GroupDisplayName };
                linkGroup.Links.AddRange(group.OrderBy(p => p.Key.DisplayIndex).Select(p => p.Value));
                this.LinkGroups.Add(linkGroup);
            }

            // With no IsDefault plug-in, the first link of the first group is used; every group
            // has at least one link, so Links[0] exists. If only settings pages started,
            // DefaultLink stays null.
            if (this.DefaultLink == null && this.LinkGroups.Count > 0)
            {
                this.DefaultLink = this.LinkGroups[0].Links[0].Source;
            }

            // Both events are raised only after LinkGroups, ConfigurationPages and DefaultLink are
            // complete, WorkFinished first.
            if (this.WorkFinished != null)
            {
                this.WorkFinished(this, new WorkFinishedEventArgs());
            }

            if (this.PluginsLoaded != null)
            {
                this.PluginsLoaded(this, new PluginsLoadedEventArgs());
            }
        }

        /// <summary>
        /// The started plug-in a frame shows for the Source, or null.
        /// </summary>
        public object GetPlugin(Uri source)
        {
            IPlugin plugin;
            // Anything from # on is dropped, so /Demo;component/HomePage.xaml#tab finds the same
            // plug-in as the plain path. The lookup uses OriginalString with case ignored, so the
            // Uri must be in the same relative form as the key. An unknown path leaves plugin
            // null.
            this.plugins.TryGetValue(source.OriginalString.Split('#')[0], out plugin);
            return plugin;
        }

        public void UnloadPlugins()
        {
            // Ends every plug-in that started. The dictionary is kept, so GetPlugin still returns
            // them afterwards.
            foreach (IPlugin plugin in this.plugins.Values)
            {
                plugin.End();
            }
        }

        public void LoadNotifications()
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, NotificationsFile);
            // The list is replaced, not filled in place, so a reader holding the old list keeps
            // it. Blank and whitespace-only lines are dropped, and a missing file gives an empty
            // list.
            this.Notifications = File.Exists(file)
                ? File.ReadAllLines(file).Where(l => l.Trim().Length > 0).ToList()
                : new List<string>();
        }

        /// <summary>
        /// Calls the public method arg.FunctionName of the plug-in whose Source or Name is serviceName,
        /// with as many leading arg.Parameters as the method takes.
        /// </summary>
        public SerializableDictionary<string, string> GetPluginResult(string serviceName, ServiceArg arg)
        {
            IPlugin plugin;
            // The name is first tried as a Source key with case ignored. Otherwise it is compared
            // with each started plug-in's PluginInfo.Name by exact, case-sensitive match, and the
            // first match in dictionary order wins.
            if (!this.plugins.TryGetValue(serviceName, out plugin))
            {
                plugin = this.plugins.Values.FirstOrDefault(p => ((PluginInfo)Attribute.GetCustomAttribute(p.GetType(), typeof(PluginInfo))).Name == serviceName);
            }

            if (plugin == null)
            {
                // A missing service is answered rather than thrown: the result has Succeed set to
                // False and a message.
                return this.MakeServicesResult(false, string.Format("服务 {0} 不存在", serviceName), new SerializableDictionary<string, string>());
            }

            // Takes the first public method with that name, inherited and static ones included;
            // among overloads, the first one listed is used.
            MethodInfo method = plugin.GetType().GetMethods().FirstOrDefault(m => m.Name == arg.FunctionName);
            if (method == null)
            {
                return this.MakeServicesResult(false, string.Format("服务 {0} 没有方法 {1}", serviceName, arg.FunctionName), new SerializableDictionary<string, string>());
            }

            // Parameters are matched by position. For a method taking three parameters and a
            // Parameters array of one string, args becomes that string, null, null; surplus
            // strings are ignored. Every argument is a string or null, so the method's parameters
            // must accept them.
            string[] parameters = arg.Parameters ?? new string[0];
            object[] args = new object[method.GetParameters().Length];
            Array.Copy(parameters, args, Math.Min(parameters.Length, args.Length));
            // The method must return this dictionary type or the cast throws. An exception inside
            // the method reaches the caller wrapped in TargetInvocationException.
            return (SerializableDictionary<string, string>)method.Invoke(plugin, args);
        }

        /// <summary>
        /// Puts the outcome and the message into data and returns it.
        /// </summary>
        public SerializableDictionary<string, string> MakeServicesResult(bool succeed, string message, SerializableDictionary<string, string> data)
        {
            // The caller's dictionary is changed and returned, not copied. Succeed holds True or
            // False, and any earlier Succeed or Message entry is overwritten.
            data["Succeed"] = succeed.ToString();
            data["Message"] = message;
            return data;
        }

        public void SendNotification(object sender, string message)
        {
            // Logged even when nobody listens. The event passes on the plug-in's sender, not the
            // core.
            this.Log.Info(string.Format("{0}: {1}", sender, message));
            if (this.PluginNotify != null)
            {
                this.PluginNotify(sender, new PluginNotificationEventArgs { Message = message });
            }
        }

        public bool HashCheck(string filePath, string md5)
        {
            using (MD5 hash = MD5.Create())
            using (FileStream stream = File.OpenRead(filePath))
            {
                // BitConverter writes bytes as upper-case hex pairs with dashes, such as 0A-BC.
                // Dropping the dashes gives 0ABC, which equals 0abc because case is ignored. A
                // missing file throws from OpenRead rather than returning false.
                return string.Equals(BitConverter.ToString(hash.ComputeHash(stream)).Replace("-", string.Empty), md5, StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion
    }
}
