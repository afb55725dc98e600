/*
 * Runs a self-update in a window without a close box. On load, a background thread runs
 * UpdateApplication, which initialises, fetches an XML manifest, kills the main program, downloads
 * the files, backs up and replaces them, records the new version and restarts the main program. A
 * failing step shows an error and the button panel, then returns false, and the chain stops there.
 * The steps share fields filled early and read later, and all UI changes go through BeginInvoke or
 * Invoke because they run off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Fendanor.Utility;
using System.Threading;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.ServiceProcess;
using TalvaTro.Properties;
namespace TalvaTro
{
    /// <summary>
    /// downLoadSaveFolder and backupFolder sit under the application's base directory; backupFolder
    /// carries the date, so every run on the same day uses the same backup folder.
    /// </summary>
    public class UpdateForm : Form
    {
        /// <summary>
        /// 更新文件的下载地址
        /// </summary>
        private string downLoadUrl = string.Empty;

        /// <summary>
        /// 下载保存文件夹
        /// </summary>
        private string downLoadSaveFolder = AppDomain.CurrentDomain.BaseDirectory + "tempFile\\";

        /// <summary>
        /// 备份文件夹
        /// </summary>
        private string backupFolder = AppDomain.CurrentDomain.BaseDirectory + "backup_" + DateTime.Now.ToString("yyyy-MM-dd") + "\\";

        /// <summary>
        /// 更新文件地址
        /// </summary>
        private string updateXmlPath = string.Empty;

        /// <summary>
        /// 新版本号
        /// </summary>
        private string newsVersion = string.Empty;

        /// <summary>
        /// 当前版本号
        /// </summary>
        private string nowVersion = string.Empty;

        /// <summary>
        /// 待更新列表
        /// </summary>
        private List<string> updateFileList = new List<string>();

        /// <summary>
        /// 主程序名称
        /// </summary>
        private string mainAppName = "Fendanor";

        /// <summary>
        /// 数据库更新程序名称
        /// </summary>
        private string dataBaseUpdateExe = "DataBaseUpdate.exe";

        /// <summary>
        /// 更新文件扩展名
        /// </summary>
        private string updateActionName = "talvatro.php";

        /// <summary>
        /// Created in UpdateForm_Load; every step that logs depends on Load having run first.
        /// </summary>
        private Log log = null;

        private System.ComponentModel.IContainer components = null;
        private ProgressBar updateProBar;
        private Label labUpdateFile;
        private PictureBox picBoxState;
        private Panel paneButton;
        private Button btnExit;
        private Button btnExecMain;

        /// <summary>
        /// 构造函数
        /// </summary>
        public UpdateForm()
        {
            InitializeComponent();
            this.paneButton.Visible = false;
        }

        /// <summary>
        /// 禁用窗体关闭按钮
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                const int CS_NOCLOSE = 0x200;

                CreateParams cp = base.CreateParams;
                // With the close box gone, the buttons on paneButton, shown by ShowExitPanel, are
                // how the user leaves the window.
                cp.ClassStyle = cp.ClassStyle | CS_NOCLOSE;
                return cp;
            }
        }

        private void UpdateForm_Load(object sender, EventArgs e)
        {
            log = new Log("update_log.txt");
            // As a background thread, the worker does not keep the process alive after the form's
            // message loop ends.
            Thread thread = new Thread(new ThreadStart(UpdateApplication));
            thread.IsBackground = true;
            thread.Start();
        }

        private void btnExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnExecMain_Click(object sender, EventArgs e)
        {
            // Starts the main program and closes the updater whether or not the start worked.
            bool b = StartProcessByName(mainAppName);
            if (!b)
            {
                MessageBox.Show("启动主程序失败，请手动启动！");
            }
            Close();
        }



        /// <summary>
        /// 主程序更新
        /// </summary>
        private void UpdateApplication()
        {
            // Order matters: the main program is killed before its files are moved, and the
            // version is written only after the files were replaced, so a failed replace leaves
            // the old version number in config.
            if (!InitApplcation())
            {
                return;
            }
            if (!CheckUpdate())
            {
                return;
            }
            if (!CloseMainApp())
            {
                return;
            }
            if (!DownloadFile())
            {
                return;
            }
            if (!ReplaceFile())
            {
                return;
            }
            if (!UpdateVersion())
            {
                return;
            }
            StartMainApp();
        }

        /// <summary>
        /// 初始化程序
        /// </summary>
        /// <returns></returns>
        private bool InitApplcation()
        {
            try
            {
                SetUpdateLab("正在读取当前程序信息...", UpdateState.initializing);
                // Calling DbUtility here also runs its static constructor, which sets
                // MySqlHelper's connection string; a missing apiHost key yields an empty string.
                ApiConfig.ApiHost = DbUtility.GetValue("apiHost");
     
                var parms = new Dictionary<string,string>();
      
                updateXmlPath = ApiUtil.BuildGetRequest(parms, updateActionName);
                
                nowVersion = AppUtility.ReadAppConfig("softVersion");
                // nowVersion is only checked for being non-empty; whether an update exists is
                // decided later from the manifest's file list alone.
                if (updateXmlPath == string.Empty || nowVersion == string.Empty)
                {
                    SetUpdateLab("初始化主程序信息失败！", UpdateState.error);
                  
                    ShowExitPanel();
                    return false;
                }
            }
            catch (Exception ex)
            {
                log.log("初始化程序配置:" + ex.Message);
                SetUpdateLab("初始化主程序信息失败！", UpdateState.error);
               
                ShowExitPanel();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <returns></returns>
        private bool CheckUpdate()
        {
            try
            {
                SetUpdateLab("正在读取更新信息...", UpdateState.initializing);

                XmlDocument doc = new XmlDocument();
                // Clearing XmlResolver stops the document from fetching any DTD or external entity
                // the downloaded text refers to.
                doc.XmlResolver = null;
                XmlElement root;
                using (WebClient wc = new WebClient())
                {
                    doc.LoadXml(wc.DownloadString(updateXmlPath));
                    root = doc.DocumentElement;
                }

                // The manifest needs a root with a "version" child and a "filelist" child that has
                // a "path" attribute and one child per file with a "name" attribute; a missing
                // node or attribute throws, and the catch reports that as a check error.
                newsVersion = root.SelectSingleNode("version").InnerText;

                XmlNode fileListNode = root.SelectSingleNode("filelist");
                int childCount = fileListNode.ChildNodes.Count;
                // An empty filelist means there is nothing to update: the no-update message is
                // shown and the chain stops.
                if (childCount <= 0)
                {
                    SetUpdateLab("现在的版本已是最新版本，无需更新！", UpdateState.noupdate);
                 
                    ShowExitPanel();
                    return false;
                }
                // path is a plain prefix, and each file's URL is path + name with nothing between
                // them, so path must end with a separator; a path ending in "/files/" with name
                // "a.dll" gives ".../files/a.dll".
                downLoadUrl = fileListNode.Attributes["path"].Value;

                updateFileList = new List<string>();
                for (int i = 0; i < childCount; i++)
                {
                    XmlNode itemNode = fileListNode.ChildNodes[i];
                    string fileName = itemNode.Attributes["name"].Value;
                    updateFileList.Add(fileName);
                }
                return true;
            }
            catch (Exception ex)
            {
                log.log("检查更新:" + ex.Message);
                log.log(ex.StackTrace);
                SetUpdateLab("检查更新时出错！", UpdateState.error);
               
                ShowExitPanel();
                return false;
            }
        }

        /// <summary>
        /// 关闭旧的程序
        /// </summary>
        /// <returns></returns>
        private bool CloseMainApp()
        {
            bool isClosgProcess = true;
            try
            {
                SetUpdateLab("正在关闭主程序...", UpdateState.initializing);
                #region 根据进程名关闭进程
                System.Diagnostics.Process[] process = System.Diagnostics.Process.GetProcesses();
                foreach (System.Diagnostics.Process p in process)
                {
                    // Process names are compared case-insensitively and every match is killed;
                    // finding none still counts as success.
                    if (p.ProcessName.ToLower() == mainAppName.ToLower())
                    {
                        isClosgProcess = true;
                        p.Kill();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Only an exception while listing or killing processes makes this step fail.
                isClosgProcess = false;
                log.log("关闭主程序:" + ex.Message);
            }
            if (!isClosgProcess)
            {
                SetUpdateLab("关闭主程序失败！", UpdateState.error);
              
                ShowExitPanel();
            }
            return isClosgProcess;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        private bool DownloadFile()
        {
            if (!Directory.Exists(downLoadSaveFolder))
            {
                Directory.CreateDirectory(downLoadSaveFolder);
            }

            // The bar gets 100 units per file, and at least 100: with 3 files, Maximum is 300 and
            // each attempt adds 100, so the value never passes the maximum.
            SetUpdateProBar(100 * (updateFileList.Count > 0 ? updateFileList.Count : 1), true);
            SetUpdateLab("正在下载更新文件...", UpdateState.replacing);

            int i = 0;
            for (i = 0; i < updateFileList.Count; i++)
            {
                bool isSuccess = false;
                using (WebClient Client = new WebClient())
                {
                    try
                    {
                        SetUpdateLab(string.Format("正在下载第{0}个文件：{1}", (i + 1).ToString(), updateFileList[i]), UpdateState.downloading);
                        Client.DownloadFile(downLoadUrl + updateFileList[i], downLoadSaveFolder + updateFileList[i]);
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        log.log("下载文件:" + ex.Message);
                        SetUpdateLab("下载文件(" + updateFileList[i] + ")时出错！", UpdateState.error);
                       
                        ShowExitPanel();
                        isSuccess = false;
                    }
                }
                // The 100 units are added for a failed download too, before the loop breaks.
                SetUpdateProBar(100, false);
                Thread.Sleep(100);
                if (!isSuccess)
                {
                    break;
                }
            }

            // Success needs a non-empty list and a loop that passed every index without breaking;
            // otherwise the partly filled temp folder is deleted so that ReplaceFile never sees a
            // partial set.
            if (updateFileList.Count > 0 && i >= updateFileList.Count)
            {
                SetUpdateLab("下载文件完成！", UpdateState.replacing);
                return true;
            }
            else
            {
                if (Directory.Exists(downLoadSaveFolder))
                {
                    Directory.Delete(downLoadSaveFolder, true);
                }
                return false;
            }
        }



        /// <summary>
        /// 替换文件
        /// </summary>
        private bool ReplaceFile()
        {
            // These sleeps only pace the status text.
            Thread.Sleep(1000);
            SetUpdateLab("正在进行更新...", UpdateState.replacing);
            Thread.Sleep(500);
            try
            {
                ServiceController svcController = null;
                bool isRunning = false;
                try
                {
                    svcController = new ServiceController("AlraVan");
                    isRunning = false;
                    // The running state is kept so that every exit path below restarts the service
                    // only if this step stopped it.
                    if (svcController != null && svcController.Status == ServiceControllerStatus.Running)
                    {
                        isRunning = true;
                    }
                    if (isRunning)
                    {
                        AppUtility.StartCmd("", "net stop alravan", true);
                    }

                    // The dated backup folder is wiped and recreated, so a second update on the
                    // same day discards the first one's backups.
                    if (Directory.Exists(backupFolder))
                    {
                        Directory.Delete(backupFolder, true);
                    }
                    Directory.CreateDirectory(backupFolder);

                    #region 数据库更新
                    // Runs only when the downloaded set includes the database update program. The
                    // program is moved into the base directory, a mysqldump backup with a
                    // timestamped name is written into the backup folder from the bundled
                    // mysql\bin directory, and then the program is run and waited for.
                    if (File.Exists(downLoadSaveFolder + dataBaseUpdateExe))
                    {
                        try
                        {
                            File.Move(downLoadSaveFolder + dataBaseUpdateExe, AppDomain.CurrentDomain.BaseDirectory + dataBaseUpdateExe);
                            string workingDirectory = AppDomain.CurrentDomain.BaseDirectory + @"mysql\bin\"; string backFileName = backupFolder + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".fendanor";
                            string cmdTxt = string.Format(@"mysqldump --quick --host=127.0.0.1 --default-character-set=utf8 --lock-tables --verbose --force --port=3308 -R -u root -pYOUR_DB_PASSWORD queyou -r""{0}""", backFileName);
                            SetUpdateLab("正在备份数据...", UpdateState.initializing);
                            AppUtility.StartCmd(workingDirectory, cmdTxt, true);

                            ProcessStartInfo updateDbProcess = new ProcessStartInfo();
                            updateDbProcess.CreateNoWindow = true;
                            updateDbProcess.WindowStyle = ProcessWindowStyle.Hidden;
                            updateDbProcess.FileName = dataBaseUpdateExe;
                            SetUpdateLab("正在更新数据库...", UpdateState.initializing);
                            Process proc = Process.Start(updateDbProcess);
                            proc.WaitForExit();
                            // Only exit code 1 counts as success; any other code restarts the
                            // service, reports an error and stops, and the finally block still
                            // removes the temp folder and the update program.
                            if (proc.ExitCode != 1)
                            {
                                if (isRunning)
                                {
                                    AppUtility.StartCmd("", "net start alravan", true);
                                }
                                SetUpdateLab("更新数据库时发生未知错误！", UpdateState.error);
                                ShowExitPanel();
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            log.log("更新SQL语句:" + ex.Message);
                            log.log(ex.StackTrace);
                            // Rethrown after logging so that the outer catch reports the generic
                            // error and restarts the service.
                            throw;
                        }
                    }
                    #endregion

                    // For each listed file, the current copy is moved into the backup folder first
                    // and the downloaded copy is then moved into place; if either file is absent,
                    // that move is skipped.
                    foreach (string item in updateFileList)
                    {
                        string oldfile = AppDomain.CurrentDomain.BaseDirectory + item;
                        if (File.Exists(oldfile))
                        {
                            File.Move(oldfile, backupFolder + item);
                        }

                        if (File.Exists(downLoadSaveFolder + item))
                        {
                            File.Move(downLoadSaveFolder + item, oldfile);
                        }

                    }
                    if (isRunning)
                    {
                        AppUtility.StartCmd("", "net start alravan", true);
                    }
                    SetUpdateLab("更新完成！", UpdateState.success);
                    Thread.Sleep(500);
                    return true;
                }
                catch (Exception ex)
                {
                    log.log("替换文件:" + ex.Message);
                    log.log(ex.StackTrace);
                    SetUpdateLab("更新程序时发生未知错误！", UpdateState.error);
                    if (isRunning)
                    {
                        try
                        {
                            AppUtility.StartCmd("", "net start alravan", true);
                        }
                        catch (Exception ex2)
                        {
                            log.log("启动服务:" + ex2.Message);
                        }
                    }
                   
                    ShowExitPanel();
                    return false;
                }
            }
            finally
            {
                // Runs on success and on failure alike. The update program's existence is checked
                // by bare name, which is relative to the current directory.
                if (Directory.Exists(downLoadSaveFolder))
                {
                    Directory.Delete(downLoadSaveFolder, true);
                }

                if (File.Exists(dataBaseUpdateExe))
                {
                    File.Delete(dataBaseUpdateExe);
                }
            }

        }

        /// <summary>
        /// 更新版本号
        /// </summary>
        private bool UpdateVersion()
        {
            try
            {
                // Written only after ReplaceFile succeeded; later runs read it back as
                // softVersion.
                AppUtility.WriteAppConfig("softVersion", newsVersion);
            }
            catch (Exception ex)
            {
                log.log("更新版本号:" + ex.Message);
                SetUpdateLab("更新版本号时出现错误！", UpdateState.error);
               
                ShowExitPanel();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 启动主程序
        /// </summary>
        private void StartMainApp()
        {
            SetUpdateLab("正在重启主程序...", UpdateState.startmain);
            Thread.Sleep(1000);
            bool b = StartProcessByName(mainAppName);
            if (!b)
            {
                MessageBox.Show("启动主程序失败，请手动启动！");
            }
            Close();
        }

        /// <summary>
        /// 显示退出按钮
        /// </summary>
        private void ShowExitPanel()
        {
            // Invoke blocks the worker until the panel is visible; if the window handle does not
            // exist yet, the panel stays hidden.
            if (this.IsHandleCreated)
            {
                this.Invoke(new MethodInvoker(delegate
                {
                    paneButton.Visible = true;
                }));

            }

        }

        private void SetUpdateLab(string str, UpdateState state)
        {
            // BeginInvoke queues the change without waiting, so label updates run on the UI thread
            // in the order they were posted.
            this.BeginInvoke(new MethodInvoker(
            delegate
            {
                this.labUpdateFile.Text = str;

                Image bgImage = null;
                // Every state except success, noupdate and error, including any state not listed,
                // shows the loading image, so bgImage is never null here.
                switch (state)
                {
                    case UpdateState.success:
                    case UpdateState.noupdate:
                        bgImage = Resources.success;
                        break;
                    case UpdateState.error:
                        bgImage = Resources.error;
                        break;
                    case UpdateState.initializing:
                    case UpdateState.downloading:
                    case UpdateState.closeingmain:
                    case UpdateState.replacing:
                    case UpdateState.startmain:
                        bgImage = Resources.loading;
                        break;
                    default:
                        bgImage = Resources.loading;
                        break;
                }
                if (bgImage != null)
                {
                    this.picBoxState.Image = bgImage;
                }
            }));
        }

        private void SetUpdateProBar(int val, bool isMax)
        {
            this.BeginInvoke(new MethodInvoker(
             delegate
             {
                 if (!updateProBar.Visible) updateProBar.Visible = true;
                 // isMax set to true installs a new Maximum and resets Value to 0; false adds val
                 // to the current value, 100 per file in DownloadFile.
                 if (!isMax)
                 {
                     this.updateProBar.Value += val;
                 }
                 else
                 {
                     this.updateProBar.Maximum = val;
                     this.updateProBar.Value = 0;
                 }
             }));
        }

        /// <summary>
        /// 根据进程名运行进程
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private bool StartProcessByName(string name)
        {
            try
            {
                // The executable is name plus ".exe", looked up in the current directory; a failed
                // start is logged and returned as false.
                ProcessStartInfo info = new ProcessStartInfo()
                {
                    UseShellExecute = false,
                    WorkingDirectory = Environment.CurrentDirectory,
                    FileName = name + ".exe",
                    Verb = "runas"
                };

                Process.Start(info);
                return true;
            }
            catch (Exception ex)
            {
                log.log("开启进程:" + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// 释放所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose call, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UpdateForm));
            this.updateProBar = new System.Windows.Forms.ProgressBar();
            this.labUpdateFile = new System.Windows.Forms.Label();
            this.picBoxState = new System.Windows.Forms.PictureBox();
            this.paneButton = new System.Windows.Forms.Panel();
            this.btnExit = new System.Windows.Forms.Button();
            this.btnExecMain = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picBoxState)).BeginInit();
            this.paneButton.SuspendLayout();
            this.SuspendLayout();
            // 
            // updateProBar
            // 
            this.updateProBar.Location = new System.Drawing.Point(47, 72);
            this.updateProBar.Name = "updateProBar";
            this.updateProBar.Size = new System.Drawing.Size(327, 18);
            this.updateProBar.TabIndex = 11;
            // 
            // labUpdateFile
            // 
            this.labUpdateFile.AutoSize = true;
            this.labUpdateFile.Location = new System.Drawing.Point(74, 46);
            this.labUpdateFile.Name = "labUpdateFile";
            this.labUpdateFile.Size = new System.Drawing.Size(0, 12);
            this.labUpdateFile.TabIndex = 10;
            // 
            // picBoxState
            // 
            this.picBoxState.BackColor = System.Drawing.Color.Transparent;
            this.picBoxState.Image = ((System.Drawing.Image)(resources.GetObject("picBoxState.Image")));
            this.picBoxState.Location = new System.Drawing.Point(47, 44);
            this.picBoxState.Name = "picBoxState";
            this.picBoxState.Size = new System.Drawing.Size(16, 16);
            this.picBoxState.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picBoxState.TabIndex = 9;
            this.picBoxState.TabStop = false;
            // 
            // paneButton
            // 
            this.paneButton.Controls.Add(this.btnExit);
            this.paneButton.Controls.Add(this.btnExecMain);
            this.paneButton.Location = new System.Drawing.Point(196, 108);
            this.paneButton.Name = "paneButton";
            this.paneButton.Size = new System.Drawing.Size(197, 47);
            this.paneButton.TabIndex = 12;
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(12, 10);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(75, 26);
            this.btnExit.TabIndex = 0;
            this.btnExit.Text = "退出";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // btnExecMain
            // 
            this.btnExecMain.Location = new System.Drawing.Point(103, 10);
            this.btnExecMain.Name = "btnExecMain";
            this.btnExecMain.Size = new System.Drawing.Size(75, 26);
            this.btnExecMain.TabIndex = 0;
            this.btnExecMain.Text = "启动主程序";
            this.btnExecMain.UseVisualStyleBackColor = true;
            this.btnExecMain.Click += new System.EventHandler(this.btnExecMain_Click);
            // 
            // UpdateForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 167);
            this.Controls.Add(this.paneButton);
            this.Controls.Add(this.updateProBar);
            this.Controls.Add(this.labUpdateFile);
            this.Controls.Add(this.picBoxState);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "雀友管理系统更新";
            this.Load += new System.EventHandler(this.UpdateForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picBoxState)).EndInit();
            this.paneButton.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion 窗体设计器生成的代码
    }
}
