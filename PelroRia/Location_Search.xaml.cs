/*
 * A WPF user control that works as a plugin for looking up regions. It uses a region view model as
 * its data context, calls the view model's load with null once the control is loaded, and calls it
 * again with the code and name typed by the user when the query button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using log4net;
using BravatoHelper.Core.Interface;
using BravatoHelper.Core.Model;
using PelroRia.ViewModel;

namespace PelroRia
{
    [PluginInfo(GroupDisplayName = "威智工具",
         GroupName = "PelroRia",
         GroupIndex = 5,
         DisplayName = "地区查询",
         Name = "Location_Search",
         DisplayIndex = 2,
         MainVersion = 1,
         SubVersion = 0,
         BuildNumber = 0,
         IsDefault = false,
         Memo = "地区查询", Type = PluginType.Plugin)]
    public partial class Location_Search : UserControl, IPlugin
    {
        /// <summary>
        /// ViewModel
        /// </summary>
        private LocaViewModel viewModel = new LocaViewModel();

        /// <summary>
        /// 构造函数
        /// </summary>
        public Location_Search()
        {
            InitializeComponent();

            // Bindings declared in the XAML resolve against viewModel from this point on.
            this.DataContext = viewModel;            
            // WPF can raise Loaded again when the control is re-added to the visual tree, so this
            // initial load may repeat.
            this.Loaded += (o, e) => viewModel.LoadLocaInfo(null);
        }

        /// <summary>
        /// These members are settable from outside, but nothing in this control reads them.
        /// </summary>
        public ICore CoreServices { get; set; }
        public IConfigurationManager ConfigurationManager { get; set; }
        public ILog Logger { get; set; }

        /// <summary>
        /// Start and End are empty, so these lifecycle calls have no effect on this control.
        /// </summary>
        public void Start()
        {
        }
        public void End()
        {
        }

        /// <summary>
        /// 查询地区
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void btn_select_Click(object sender, RoutedEventArgs e)
        {
            // 进行查询
            viewModel.LoadLocaInfo(new LocaInfo() { AreaCode = this.txt_locaCode.Text, AreaNameZH = this.txt_locaName.Text });
        }
    }
}
