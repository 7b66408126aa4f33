using System;
using BravatoHelper.Core;
using FirstFloor.ModernUI.Windows;

namespace BravatoHelper
{
    /// <summary>
    /// 插件页面的加载器: a frame showing a plug-in's Source gets the instance the core started;
    /// every other page loads as usual.
    /// </summary>
    public class PluginContentLoader : DefaultContentLoader
    {
        public override object LoadContent(Uri uri)
        {
            return DefaultCore.Instance.GetPlugin(uri) ?? base.LoadContent(uri);
        }
    }
}
