/*
 * Downloads an update installer from a URL into a temp folder, shows its progress, closes running
 * copies of the target app and starts the installer, then ends the updater. The constructor stores
 * the arguments and hooks Shown, which runs StartUpdateAsync; that method calls
 * DownloadPackageAsync, EnsureTargetAppClosedAsync and LaunchInstaller in that order. The
 * _isDownloading and _isCancelling flags, and the _webClient field, are shared between the
 * download path and the cancel path (the Cancel link or closing the form). Every path ends in
 * Application.Exit, whether it succeeds, fails or is cancelled.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PM360.Update
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// The install package URL, the app whose running copies must close before install, and an
        /// optional process id to close first (0 or less skips it).
        /// </summary>
        private readonly string _downloadUrl;
        private readonly string _targetExePath;
        private readonly int _targetPid;

        private string _tempRoot;
        private string _downloadFilePath;
        /// <summary>
        /// Held in a field so CancelUpdate can call CancelAsync on the download in progress.
        /// </summary>
        private WebClient _webClient;
        private bool _isCancelling;
        private bool _isDownloading;

        public Form1(string downloadUrl, string targetExePath, int targetPid)
        {
            InitializeComponent();

            _downloadUrl = downloadUrl;
            // A blank path falls back to PM360.App.exe in the updater's own base directory.
            _targetExePath = string.IsNullOrWhiteSpace(targetExePath)
                ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PM360.App.exe")
                : targetExePath;
            _targetPid = targetPid;

            // Work starts on Shown, so the window is already visible before the download begins;
            // StartUpdateAsync catches all its own exceptions.
            Shown += async (s, e) => await StartUpdateAsync();
            FormClosing += Form1_FormClosing;
        }

        private async Task StartUpdateAsync()
        {
            try
            {
                if (string.IsNullOrWhiteSpace(_downloadUrl))
                {
                    MessageBox.Show("Không có đường dẫn tải bộ cài.", "PM360.Update");
                    Close();
                    return;
                }

                // A fixed folder reused by every run, so the stale file of the same name is
                // deleted before downloading.
                _tempRoot = Path.Combine(Path.GetTempPath(), "PM360_Update");
                Directory.CreateDirectory(_tempRoot);

                var fileName = GetFileNameFromUrl(_downloadUrl);
                _downloadFilePath = Path.Combine(_tempRoot, fileName);

                TryDeleteFile(_downloadFilePath);

                lblTitle.Text = "Đang tải bản cập nhật PM360 Pro...";
                lblStatus.Text = "Chuẩn bị tải bộ cài...";
                lblDetail.Text = "Đang kết nối tới máy chủ...";
                progressBar1.Value = 0;

                await DownloadPackageAsync(_downloadUrl, _downloadFilePath);

                // Guards the case where cancellation was requested but the download still
                // completed without throwing.
                if (_isCancelling)
                    return;

                // The extension comes from the URL's file name, so a link such as setup.zip is
                // downloaded first and only then rejected.
                var ext = Path.GetExtension(_downloadFilePath).ToLowerInvariant();
                if (ext != ".exe" && ext != ".msi")
                {
                    MessageBox.Show("Bản cập nhật phải là file .exe hoặc .msi.", "PM360.Update");
                    Application.Exit();
                    return;
                }

                lblStatus.Text = "Đang đóng chương trình cũ...";
                lblDetail.Text = "Vui lòng chờ trong giây lát...";

                await EnsureTargetAppClosedAsync();

                if (_isCancelling)
                    return;

                lblStatus.Text = "Đang chạy bộ cài mới...";
                lblDetail.Text = "Vui lòng tiếp tục các bước cài đặt...";

                LaunchInstaller(_downloadFilePath);

                // Short pause before exiting, after Process.Start has returned.
                await Task.Delay(300);
                Application.Exit();
            }
            catch (OperationCanceledException)
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Cập nhật thất bại: " + ex.Message, "PM360.Update");
                Application.Exit();
            }
        }

        private async Task DownloadPackageAsync(string url, string savePath)
        {
            _isDownloading = true;

            // The client is disposed when this block ends; CancelUpdate only touches it while
            // _isDownloading is true, and the finally block clears that flag.
            using (_webClient = new WebClient())
            {
                _webClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;

                // A synchronous HEAD request made before the download; -1 (failure) or 0 leaves
                // the size line out. For example, 5,242,880 bytes shows as 5.00 MB.
                var fileSize = GetFileSizeSafe(url);
                if (fileSize > 0)
                {
                    lblDetail.Text = "Tổng dung lượng: " + (fileSize / 1024d / 1024d).ToString("0.00") + " MB";
                }

                try
                {
                    await _webClient.DownloadFileTaskAsync(new Uri(url), savePath);
                }
                catch (WebException wex)
                {
                    // Turns a cancelled request into OperationCanceledException so
                    // StartUpdateAsync exits quietly without the failure message box.
                    if (_isCancelling || wex.Status == WebExceptionStatus.RequestCanceled)
                        throw new OperationCanceledException();

                    throw;
                }
                finally
                {
                    _isDownloading = false;
                }
            }
        }

        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            try
            {
                // The progress event may be raised off the UI thread, so the update is posted to
                // the form's thread; errors such as posting to a closed form are ignored.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)(() => UpdateDownloadUi(e)));
                    return;
                }

                UpdateDownloadUi(e);
            }
            catch
            {
            }
        }

        private void UpdateDownloadUi(DownloadProgressChangedEventArgs e)
        {
            // Percentages outside 0–100 leave the bar as it is, since ProgressBar.Value rejects
            // them.
            if (e.ProgressPercentage >= 0 && e.ProgressPercentage <= 100)
            {
                progressBar1.Value = e.ProgressPercentage;
            }

            double receivedMb = e.BytesReceived / 1024d / 1024d;
            // When the server gives no total, only the received amount is shown; for example,
            // 1,572,864 of 3,145,728 bytes reads 1.50 MB / 3.00 MB.
            double totalMb = e.TotalBytesToReceive > 0 ? e.TotalBytesToReceive / 1024d / 1024d : 0;

            lblStatus.Text = "Đang tải bản cập nhật... " + e.ProgressPercentage + "%";
            lblDetail.Text = totalMb > 0
                ? string.Format("Đã tải {0:0.00} MB / {1:0.00} MB", receivedMb, totalMb)
                : string.Format("Đã tải {0:0.00} MB", receivedMb);
        }

        private async Task EnsureTargetAppClosedAsync()
        {
            // The given process is closed first; if it has already exited, GetProcessById throws
            // and the error is ignored.
            if (_targetPid > 0)
            {
                try
                {
                    var proc = Process.GetProcessById(_targetPid);
                    await TryCloseProcessAsync(proc, 8000);
                }
                catch
                {
                }
            }

            var targetExeName = Path.GetFileNameWithoutExtension(_targetExePath);

            // Also closes other processes whose name and full executable path match the target,
            // never this updater; processes whose MainModule cannot be read are skipped.
            var runningProcesses = Process.GetProcesses()
                .Where(p =>
                {
                    try
                    {
                        if (p.Id == Process.GetCurrentProcess().Id)
                            return false;

                        if (!string.Equals(p.ProcessName, targetExeName, StringComparison.OrdinalIgnoreCase))
                            return false;

                        return PathsEqual(p.MainModule.FileName, _targetExePath);
                    }
                    catch
                    {
                        return false;
                    }
                })
                .ToList();

            foreach (var proc in runningProcesses)
            {
                await TryCloseProcessAsync(proc, 8000);
            }
        }

        /// <summary>
        /// Asks the main window to close, pauses 1 s, waits up to waitMs, then kills the process
        /// and waits up to 5 s more; with 8000 ms a stubborn process is killed about 9 s after the
        /// close request. Any failure is swallowed.
        /// </summary>
        private async Task TryCloseProcessAsync(Process process, int waitMs)
        {
            if (process == null)
                return;

            try
            {
                if (process.HasExited)
                    return;

                try
                {
                    process.CloseMainWindow();
                }
                catch
                {
                }

                await Task.Delay(1000);

                bool exited = false;
                try
                {
                    exited = process.WaitForExit(waitMs);
                }
                catch
                {
                }

                if (!exited)
                {
                    try
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        private void LaunchInstaller(string installerPath)
        {
            var ext = Path.GetExtension(installerPath).ToLowerInvariant();

            var psi = new ProcessStartInfo
            {
                UseShellExecute = true,
                WorkingDirectory = Path.GetDirectoryName(installerPath)
            };

            // An .msi is passed to msiexec with /i and the path in quotes; an .exe is started
            // directly with no arguments.
            if (ext == ".msi")
            {
                psi.FileName = "msiexec.exe";
                psi.Arguments = "/i \"" + installerPath + "\"";
            }
            else
            {
                psi.FileName = installerPath;
                psi.Arguments = string.Empty;
            }

            Process.Start(psi);
        }

        private void lnkCancel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CancelUpdate();
        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The prompt appears only during a download that is not already being cancelled;
            // answering No keeps the form open.
            if (_isDownloading && !_isCancelling)
            {
                var result = MessageBox.Show(
                    "Bản cập nhật đang được tải. Bạn có muốn hủy không?",
                    "Xác nhận",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);

                if (result != DialogResult.Yes)
                {
                    e.Cancel = true;
                    return;
                }

                CancelUpdate();
            }
        }

        private void CancelUpdate()
        {
            try
            {
                // The flag is set before CancelAsync so the resulting WebException is treated as a
                // cancellation rather than a failure.
                _isCancelling = true;
                lblStatus.Text = "Đang hủy cập nhật...";
                lblDetail.Text = "Vui lòng chờ...";

                if (_webClient != null && _isDownloading)
                {
                    _webClient.CancelAsync();
                }
            }
            catch
            {
            }

            // The exit is queued through BeginInvoke, so it runs after the current click or
            // closing handler has returned.
            this.BeginInvoke((MethodInvoker)(() =>
            {
                Application.Exit();
            }));
        }

        private static void TryDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                    File.Delete(filePath);
            }
            catch
            {
            }
        }

        private static string GetFileNameFromUrl(string url)
        {
            try
            {
                // An invalid URL, or a path with no file name (for example one ending in "/"),
                // falls back to the default name below.
                var uri = new Uri(url);
                var fileName = Path.GetFileName(uri.LocalPath);
                if (!string.IsNullOrWhiteSpace(fileName))
                    return fileName;
            }
            catch
            {
            }

            return "PM360_Update_Setup.exe";
        }

        private static bool PathsEqual(string path1, string path2)
        {
            if (string.IsNullOrWhiteSpace(path1) || string.IsNullOrWhiteSpace(path2))
                return false;

            // Full paths are compared without case and without a trailing backslash, so
            // C:\App\PM360.App.exe matches c:\app\pm360.app.exe. Blank input returns false.
            var full1 = Path.GetFullPath(path1).TrimEnd('\\').ToUpperInvariant();
            var full2 = Path.GetFullPath(path2).TrimEnd('\\').ToUpperInvariant();

            return full1 == full2;
        }

        private static long GetFileSizeSafe(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Method = "HEAD";

                using (var response = request.GetResponse())
                {
                    long size;
                    // A missing or non-numeric Content-Length header, or any request error,
                    // results in -1.
                    if (long.TryParse(response.Headers.Get("Content-Length"), out size))
                        return size;
                }
            }
            catch
            {
            }

            return -1;
        }
    }
}
