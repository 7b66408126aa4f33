/*
 * A WPF plugin control that gathers file paths into a list, by drag-and-drop or a multi-select
 * dialog, and computes size, CRC32, MD5 and SHA1 for them on one shared BackgroundWorker.
 * Selecting an item stores its path in FilePath and runs TestHashCore, which fills the result text
 * boxes. Exporting runs BackgroundWorker_DoWork, which hashes every listed file and appends a
 * report to a chosen text file. The completion handler resets the shared state, detaches both
 * DoWork handlers and shows any error. Progress reaches pb_show through the dispatcher, and its
 * ValueChanged handler turns it into a percentage label.
 */
using log4net;
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.XPath;
using System.Data;
using System.IO;
using Microsoft.Win32;
using System.ComponentModel;
using BravatoHelper.Core.Model;
using BravatoHelper.Core.Interface;
using System.Configuration;
using PelroRia.CheckClass;

namespace PelroRia
{
    /// <summary>
    ///CheckToolkit.xaml 的交互逻辑
    /// </summary>
    [PluginInfo(GroupDisplayName = "星辰工具", GroupName = "PelroRia", GroupIndex = 5, DisplayName = "档案校验", Name = "CheckToolkit", DisplayIndex = 1, MainVersion = 1, SubVersion = 1, BuildNumber = 0, IsDefault = false, Memo = "档案校验", Type = PluginType.Normal)]
    public partial class CheckToolkit : UserControl, IPlugin
    {
        /// <summary>
        /// 多文件计算
        /// </summary>
        BackgroundWorker BackgroundWorker = new BackgroundWorker();
        /// <summary>
        /// 单计算
        /// </summary>
        string FilePath = null;
        /// <summary>
        /// Step counter for TestHashCore: its four post-increments set pb_show to 0, 1, 2 and 3. It
        /// is reset to 0 on completion so the next selection starts again at 0.
        /// </summary>
        int progressBarValue = 0;
        /// <summary>
        /// The completion handler is attached once for the control's lifetime, while a DoWork
        /// handler is attached separately before each run.
        /// </summary>
        public CheckToolkit()
        {
            InitializeComponent();
            this.BackgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(BackgroundWorker_RunWorkerCompleted);
            this.BackgroundWorker.WorkerReportsProgress = true;

        }

        #region IPlugin 成员

        public ICore CoreServices
        {
            get;
            set;
        }

        public IConfigurationManager ConfigurationManager
        {
            get;
            set;
        }

        public log4net.ILog Logger
        {
            get;
            set;
        }

        public void Start()
        {

        }

        public void End()
        {

        }

        #endregion
        #region 拖动
        /// <summary>
        /// Only file-drop data is accepted. Export is enabled as soon as files are dragged over,
        /// before they are actually dropped.
        /// </summary>
        private void list_file_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {

            }
            else
            {
                e.Effects = DragDropEffects.None;
                return;
            }
            btn_out.IsEnabled = true;
            e.Effects = DragDropEffects.All;
        }

        private void list_file_Drop(object sender, DragEventArgs e)
        {
            // Each dropped path is added as it stands, so a file dropped twice is listed and
            // hashed twice.
            for (int i = 0; i < ((Array)e.Data.GetData(DataFormats.FileDrop)).Length; i++)
            {
                list_file.Items.Add(((Array)e.Data.GetData(DataFormats.FileDrop)).GetValue(i));
            }
        }
        #endregion
        #region FileCheakSum
        /// <summary>
        /// Runs on the UI thread after either job ends. Buttons are restored here only on the error
        /// path; otherwise ShowNull or the final update in TestHashCore restores them.
        /// </summary>
        void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressBarValue = 0;
            FilePath = null;
            this.list_file.IsEnabled = true;
            // Detaching here, even when the work threw, lets the one shared worker be reused.
            // Selecting a file attaches TestHashCore instead, and only one DoWork handler may be
            // attached when RunWorkerAsync starts.
            BackgroundWorker.DoWork -= new DoWorkEventHandler(BackgroundWorker_DoWork);
            BackgroundWorker.DoWork -= new DoWorkEventHandler(TestHashCore);
            if (e.Error != null)
            {
                btn_out.Content = "导出";
                btn_out.IsEnabled = true;
                btn_null.IsEnabled = true;
                btn_borwser.IsEnabled = true;
                FirstFloor.ModernUI.Windows.Controls.ModernDialog.ShowMessage(e.Error.Message, "错误", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Runs on the worker thread. It builds the whole report in memory and writes it only after
        /// every file succeeds, so an exception in any file leaves the target file untouched.
        /// </summary>
        void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            FileStream fs = null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this.list_file.Items.Count; i++)
            {
                string path = null;
                // Invoke is synchronous, so the captured i is still the current index when the
                // lambda reads the item.
                Dispatcher.Invoke(new Action(() => path = this.list_file.Items[i].ToString()), DispatcherPriority.Send, new object[0]);
                sb.Append(Environment.NewLine);
                sb.Append("========================================" + Environment.NewLine);
                // Only the file name goes into the report, not the full path.
                Dispatcher.Invoke(new Action(() => sb.Append(string.Format("文件路径：{0}" + Environment.NewLine, System.IO.Path.GetFileName(path)))), new object[0]);
                CRC32 crc32 = new CRC32();
                uint crc = 0;
                fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
                // On a CRC failure the stream is closed and the exception is rethrown. This ends
                // the loop and reaches the completion handler as e.Error.
                try { crc = crc32.GetCrc32(fs); } catch { fs.Close(); throw; }
                // The length is read from the still-open stream before it is closed.
                sb.Append(string.Format("文件大小：{0}" + Environment.NewLine, fs.Length));
                sb.Append(string.Format("文件CRC32值：{0}" + Environment.NewLine, crc));
                fs.Close();
                sb.Append(string.Format("文件MD5值：{0}" + Environment.NewLine, Hash.HashFile(path, "MD5")));
                fs.Close();
                sb.Append(string.Format("文件SHA1值：{0}" + Environment.NewLine, Hash.HashFile(path, "SHA1")));
                sb.Append("========================================" + Environment.NewLine);
                sb.Append(Environment.NewLine);
                sb.Append(Environment.NewLine);
                // The bar's Maximum is Count - 1, so the last file reaches 100%. For example, with
                // 5 files Maximum is 4, and i = 4 gives 4/4 = 100%.
                Dispatcher.Invoke(new Action(() => pb_show.Value = i), new object[0]);
                fs.Close();
            }
            // The second argument is true, so the report is appended to any existing file, and the
            // file is created if it is missing.
            StreamWriter sw = new StreamWriter(e.Argument.ToString(), true);
            sw.Write(sb.ToString());
            sw.Close(); sw.Dispose();
            // Queued on the UI thread to reset the buttons and clear the list once the report is
            // written.
            Dispatcher.BeginInvoke(new Action(ShowNull), new object[0]);
        }

        private void btn_out_Click(object sender, RoutedEventArgs e)
        {
            // Used only to pick an output path. With CheckFileExists set to false, a new file name
            // can be typed in.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Title = "默认浏览路径";
            openFileDialog.Filter = "TXT Files (.txt)|*.txt";
            openFileDialog.DefaultExt = ".txt";
            openFileDialog.AddExtension = true;
            openFileDialog.CheckFileExists = false;
            if (openFileDialog.ShowDialog().Value)
            {
                // With a single file this sets Maximum to 0, which the percentage handler treats
                // as a special case.
                pb_show.Maximum = list_file.Items.Count - 1;
                pb_show.Value = 0;
                btn_out.Content = "正在导出...";
                BackgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
                btn_out.IsEnabled = false;
                btn_borwser.IsEnabled = false;
                this.list_file.IsEnabled = false;
                // The chosen file name becomes e.Argument in BackgroundWorker_DoWork.
                BackgroundWorker.RunWorkerAsync(openFileDialog.FileName);
            }

        }

        /// <summary>
        /// Clears the list and the result fields. Clearing the list also raises SelectionChanged
        /// with index -1.
        /// </summary>
        private void btn_null_Click(object sender, RoutedEventArgs e)
        {
            list_file.Items.Clear();
            btn_out.IsEnabled = false;
            Showtxt();
        }

        private void btn_borwser_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "所有文件 (*.*)|*.*";
            openFileDialog.Multiselect = true;
            if (openFileDialog.ShowDialog().Value)
            {
                // New selections are appended to the items already listed, and duplicates are
                // kept.
                foreach (string file_show in openFileDialog.FileNames)
                {
                    this.list_file.Items.Add(file_show);
                }
                btn_out.IsEnabled = true;

            }
        }
        #endregion
        #region CheckCheakSumThreadRun
        /// <summary>
        /// Reads the path from FilePath, which SelectionChanged sets before starting the worker.
        /// Each result is a preformatted label line, and the final UI update re-enables the
        /// controls that the selection disabled.
        /// </summary>
        private void TestHashCore(object sender, DoWorkEventArgs e)
        {
            CRC32 crc32 = new CRC32();
            uint crcValue = 0;
            //获得文件路径输入流  
            FileStream fs = new FileStream(FilePath, FileMode.Open, FileAccess.Read, FileShare.Read, 8192);
            try { crcValue = crc32.GetCrc32(fs); } catch { fs.Close(); throw; }
            string FileSize = string.Format("文件大小：{0}" + Environment.NewLine, fs.Length);
            Dispatcher.Invoke(new Action(() => pb_show.Value = progressBarValue++), new object[0]);
            string crc = string.Format("文件CRC32值：{0}" + Environment.NewLine, crcValue);
            Dispatcher.Invoke(new Action(() => pb_show.Value = progressBarValue++), new object[0]);
            fs.Close();

            string md5 = Hash.HashFile(FilePath, "MD5");
            Dispatcher.Invoke(new Action(() => pb_show.Value = progressBarValue++), new object[0]);
            fs.Close();

            string sha1 = Hash.HashFile(FilePath, "SHA1");
            Dispatcher.Invoke(new Action(() => pb_show.Value = progressBarValue++), new object[0]);

            //将影响UI的方法，传递到UI线程中操作，或者使用BackgroundWorker对象
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                txt_CRC32.Text = crc;
                txt_FileSize.Text = FileSize;
                txt_MD5.Text = md5;
                txt_SHA1.Text = sha1;
                this.list_file.IsEnabled = true;
                btn_out.IsEnabled = true;
                btn_null.IsEnabled = true;
                btn_borwser.IsEnabled = true;
            }), DispatcherPriority.Send, new object[0]);
        }

        /// <summary>
        /// 点击文件，自动计算CheakSum，无需手动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void list_file_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An index of -1 occurs when the list is cleared. Returning here avoids calling
            // ToString on a null SelectedItem.
            if (list_file.SelectedIndex == -1)
                return;
            Showtxt();
            txt_FileName.Text = list_file.SelectedItem.ToString();
            pb_show.Value = 0;
            // Four progress updates, 0 to 3, against a Maximum of 3, so the last step shows 100%.
            pb_show.Maximum = 3;
            list_file.IsEnabled = false;
            btn_out.IsEnabled = false;
            btn_null.IsEnabled = false;
            btn_borwser.IsEnabled = false;
            FilePath = list_file.SelectedItem.ToString();
            // Attaching happens before RunWorkerAsync, and the completion handler detaches it once
            // the work ends. If the worker is still busy, RunWorkerAsync throws, but the controls
            // disabled above normally prevent a new selection before then.
            BackgroundWorker.DoWork += new DoWorkEventHandler(TestHashCore);
            BackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// 清空显示栏目的文字
        /// </summary>
        private void Showtxt()
        {
            txt_FileSize.Text = "";
            txt_CRC32.Text = "";
            txt_MD5.Text = "";
            txt_SHA1.Text = "";
            txt_FileName.Text = "";
            txt_pshow.Text = "";
        }

        /// <summary>
        /// Runs after an export completes. btn_null is left alone because btn_out_Click never
        /// disables it.
        /// </summary>
        private void ShowNull()
        {
            btn_out.Content = "导出";
            btn_out.IsEnabled = true;
            btn_borwser.IsEnabled = true;
            list_file.Items.Clear();
            Showtxt();
        }
        #endregion
        /// <summary>
        /// The percentage is truncated to an int. For example, a value of 2 with Maximum 3 gives
        /// 2/3*100 = 66.67, which is shown as 66%.
        /// </summary>
        private void pb_show_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // This divides by Maximum. With a single file, Maximum is 0, and 0% is shown instead of
            // the NaN that the division would give.
            txt_pshow.Text = string.Format("{0}%", pb_show.Maximum > 0 ? (int)(e.NewValue / pb_show.Maximum * 100) : 0);
        }
    }
}
