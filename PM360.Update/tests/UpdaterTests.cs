/*
 * Tests the updater's whole run against a local HTTP server. The updater gets a download URL, a
 * target program path and a process id. The tests check that it saves the file under the temp
 * PM360_Update folder and starts it, that it ends the given processes, that it shows progress,
 * that it refuses bad input with a message, and that a download can be cancelled. Server state
 * lives in the file table that each test fills before starting the updater.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PM360.Update;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Runs the updater through its own entry point, against an HttpListener on 127.0.0.1 that serves
// files slowly enough for the progress to be seen; message boxes are answered from a timer.
public class UpdaterTests : IDisposable
{
    /// <summary>
    /// Where the updater is expected to save downloads. It is emptied for each test by the
    /// constructor.
    /// </summary>
    private static readonly string TempRoot = Path.Combine(Path.GetTempPath(), "PM360_Update");
    private readonly HttpListener _server = new HttpListener();
    private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>();
    private readonly string _baseUrl;
    private readonly List<string> _messages = new List<string>();

    public UpdaterTests()
    {
        // Binding to port 0 lets the OS choose a free port. The port is read and released, then
        // reused for the HttpListener.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _baseUrl = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
        probe.Stop();
        _server.Prefixes.Add(_baseUrl);
        _server.Start();
        // A background thread, so a blocked GetContext does not keep the test process alive.
        new Thread(Serve) { IsBackground = true }.Start();
        if (Directory.Exists(TempRoot))
            Directory.Delete(TempRoot, true);
    }

    /// <summary>
    /// Closing the listener makes GetContext throw, which ends the Serve loop.
    /// </summary>
    public void Dispose() => _server.Close();

    private void Serve()
    {
        while (_server.IsListening)
        {
            HttpListenerContext context;
            try { context = _server.GetContext(); } catch { return; }
            ThreadPool.QueueUserWorkItem(_ =>
            {
                var response = context.Response;
                try
                {
                    byte[] data;
                    if (!_files.TryGetValue(context.Request.Url.AbsolutePath, out data))
                    {
                        response.StatusCode = 404;
                        return;
                    }
                    // The length is set before the HEAD check, so a HEAD request learns the size
                    // without a body.
                    response.ContentLength64 = data.Length;
                    if (context.Request.HttpMethod == "HEAD")
                        return;
                    // Sends 64 KiB chunks with a 20 ms pause after each. A 20 MiB file is 320
                    // chunks, which takes at least 6.4 s.
                    for (var offset = 0; offset < data.Length; offset += 65536)
                    {
                        response.OutputStream.Write(data, offset, Math.Min(65536, data.Length - offset));
                        Thread.Sleep(20);
                    }
                }
                catch
                {
                }
                finally
                {
                    try { response.Close(); } catch { }
                }
            });
        }
    }

    /// <summary>
    /// Runs Program.Main with the arguments; onTick sees the updater's window every 50 ms.
    /// Message boxes are read and answered with answer.
    /// </summary>
    private void RunUpdater(string[] args, Action<Form> onTick = null, DialogResult answer = DialogResult.OK)
    {
        // A WinForms timer ticks on the UI thread inside the updater's own message loop, including
        // modal message boxes.
        using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
        {
            timer.Tick += (s, e) =>
            {
                // The forms are copied to a list first, because answering a box closes it and
                // changes OpenForms.
                foreach (var form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (form is Form1)
                    {
                        onTick?.Invoke(form);
                    }
                    else if (form.Visible)
                    {
                        // Any other visible form is treated as a message box. Its private
                        // msgbox_text field is read by reflection.
                        _messages.Add((string)form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form));
                        form.DialogResult = answer;
                    }
                }
            };
            timer.Start();
            // Runs Main on this thread. The call returns only when the updater's Application.Run
            // ends.
            typeof(Form1).Assembly.EntryPoint.Invoke(null, new object[] { args });
        }
    }

    /// <summary>
    /// Runs action once, outside the timer's tick, as soon as the download has made progress.
    /// </summary>
    private static Action<Form> OnceDownloading(Action<Form> action)
    {
        var done = false;
        return form =>
        {
            // Waits until the progress bar has moved off 0, then acts only once.
            if (done || Find<ProgressBar>(form, "progressBar1").Value == 0)
                return;
            done = true;
            // BeginInvoke queues the action so it runs after the tick handler has returned.
            form.BeginInvoke((MethodInvoker)(() => action(form)));
        };
    }

    /// <summary>
    /// Searches child controls too. A missing name throws on the [0] index.
    /// </summary>
    private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    /// <summary>
    /// A managed program, padded to a few MB, that leaves "&lt;its path&gt;.ran" when it runs.
    /// </summary>
    private static byte[] TraceProgram()
    {
        var path = Path.Combine(Path.GetTempPath(), "pm360-trace-" + Guid.NewGuid().ToString("N") + ".exe");
        var results = CodeDomProvider.CreateProvider("CSharp").CompileAssemblyFromSource(
            new CompilerParameters { GenerateExecutable = true, OutputAssembly = path },
            "class P { static void Main() { System.IO.File.WriteAllText(System.Reflection.Assembly.GetEntryAssembly().Location + \".ran\", \"\"); } }");
        Assert.False(results.Errors.HasErrors);
        var program = File.ReadAllBytes(path);
        File.Delete(path);
        // The 3 MiB of zeros spread the download over about 49 chunks, close to a second, so
        // progress shows between 0 and 100.
        return program.Concat(new byte[3 * 1024 * 1024]).ToArray();
    }

    private static bool WaitFor(Func<bool> condition)
    {
        var watch = Stopwatch.StartNew();
        // Polls every 100 ms for up to 15 s. The last check decides the result.
        while (!condition() && watch.ElapsedMilliseconds < 15000)
            Thread.Sleep(100);
        return condition();
    }

    [Fact]
    public void UpdatesWithAnExe()
    {
        _files["/setup.exe"] = TraceProgram();
        // Its id is passed as the process to end.
        var target = Process.Start("sleep", "60");
        var copyPath = Path.Combine(Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName, "pm360app");
        File.Copy("/bin/sleep", copyPath);
        // A second process runs from the target path passed to the updater. The assertions expect
        // the updater to have ended both.
        var copy = Process.Start(copyPath, "60");
        var progress = new HashSet<int>();
        var details = new HashSet<string>();

        RunUpdater(new[] { _baseUrl + "setup.exe", copyPath, target.Id.ToString() }, form =>
        {
            progress.Add(Find<ProgressBar>(form, "progressBar1").Value);
            details.Add(Find<Label>(form, "lblDetail").Text);
        });

        Assert.Empty(_messages);
        Assert.True(target.HasExited);
        Assert.True(copy.HasExited);
        Assert.Equal(_files["/setup.exe"], File.ReadAllBytes(Path.Combine(TempRoot, "setup.exe")));
        Assert.True(WaitFor(() => File.Exists(Path.Combine(TempRoot, "setup.exe.ran"))));
        // More than one value strictly between 0 and 100 must have been seen.
        Assert.True(progress.Count(x => x > 0 && x < 100) > 1, string.Join(",", progress));
        Assert.True(details.Count(x => x.StartsWith("Đã tải ") && x.EndsWith(" MB")) > 1, string.Join(" | ", details));
    }

    [Fact]
    public void UpdatesWithAnMsiThroughMsiexec()
    {
        var log = Path.Combine(Path.GetTempPath(), "msiexec-" + Guid.NewGuid().ToString("N") + ".log");
        // The file named by MSIEXEC_LOG is expected to get the arguments msiexec was started with.
        Environment.SetEnvironmentVariable("MSIEXEC_LOG", log);
        _files["/setup.msi"] = new byte[100000];

        RunUpdater(new[] { _baseUrl + "setup.msi" });

        Assert.Empty(_messages);
        Assert.True(WaitFor(() => File.Exists(log)));
        Assert.Equal(new[] { "/i", Path.Combine(TempRoot, "setup.msi") }, File.ReadAllLines(log));
    }

    [Fact]
    public void RefusesAMissingUrlAWrongFileTypeAndAFailedDownload()
    {
        _files["/setup.zip"] = new byte[1000];

        // The runs are: no URL, a .zip file, a path the server answers with 404, and port 1, where
        // nothing listens.
        RunUpdater(new string[0]);
        RunUpdater(new[] { _baseUrl + "setup.zip" });
        RunUpdater(new[] { _baseUrl + "missing.exe" });
        RunUpdater(new[] { "http://127.0.0.1:1/setup.exe" });

        Assert.Equal("Không có đường dẫn tải bộ cài.", _messages[0]);
        Assert.Equal("Bản cập nhật phải là file .exe hoặc .msi.", _messages[1]);
        Assert.Equal("Cập nhật thất bại: The remote server returned an error: (404) Not Found.", _messages[2]);
        Assert.StartsWith("Cập nhật thất bại: ", _messages[3]);
        // Exactly one message per run.
        Assert.Equal(4, _messages.Count);
    }

    [Fact]
    public void CancelsADownloadByTheLinkOrByClosingTheWindow()
    {
        // At the server's pace this takes at least 6.4 s to send.
        _files["/big.exe"] = new byte[20 * 1024 * 1024];
        // Calling OnLinkClicked by reflection acts as a click on the cancel link.
        var link = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
        var watch = Stopwatch.StartNew();

        RunUpdater(new[] { _baseUrl + "big.exe" }, OnceDownloading(form =>
        {
            var cancel = Find<LinkLabel>(form, "lnkCancel");
            link.Invoke(cancel, new object[] { new LinkLabelLinkClickedEventArgs(cancel.Links[0]) });
        }));
        // Closing the window asks for confirmation, which is answered Yes.
        RunUpdater(new[] { _baseUrl + "big.exe" }, OnceDownloading(form => form.Close()), DialogResult.Yes);

        // Only closing the window asks; the link cancels without a message box.
        Assert.Equal(new[] { "Bản cập nhật đang được tải. Bạn có muốn hủy không?" }, _messages);
        // Both runs together take under 10 s, less than two full 6.4 s downloads.
        Assert.True(watch.ElapsedMilliseconds < 10000, watch.ElapsedMilliseconds + " ms");
        // The partly downloaded file is left behind, shorter than the source.
        Assert.True(new FileInfo(Path.Combine(TempRoot, "big.exe")).Length < _files["/big.exe"].Length);
    }
}
