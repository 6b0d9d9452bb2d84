using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXRORIO.Tests
{
    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }

    /// <summary>Starts the S3 stand-in (moto) and the SMS gateway stand-in (Python's smtpd) for the tests.</summary>
    public class StandIns : IDisposable
    {
        public const string SERVICE_URL = "http://127.0.0.1:4566";
        public static readonly string EXE_DIR = Path.GetDirectoryName(typeof(CLDSVC).Assembly.Location);

        private readonly Process S3_SERVER;
        private readonly Process SMTP_SERVER;
        private readonly StringBuilder MAIL = new StringBuilder();

        public StandIns()
        {
            string root = EXE_DIR;
            while (!File.Exists(Path.Combine(root, "stubs", "s3server.py")))
                root = Path.GetDirectoryName(root);

            S3_SERVER = Start(Path.Combine(root, "stubs", "s3server.py") + " -p 4566", 4566);
            SMTP_SERVER = Start("-u -m smtpd -n -c DebuggingServer 127.0.0.1:2525", 2525);

            // As the program's start does: an empty listing is an empty list.
            Amazon.AWSConfigs.InitializeCollections = true;
            Environment.CurrentDirectory = EXE_DIR;
        }

        private Process Start(string arguments, int port)
        {
            ProcessStartInfo info = new ProcessStartInfo("python3", arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            // The storage lists in pages of 2 keys, so that the tests' small buckets page as large ones do.
            info.EnvironmentVariables["MOTO_S3_DEFAULT_MAX_KEYS"] = "2";
            Process process = Process.Start(info);
            process.OutputDataReceived += (s, e) => { lock (MAIL) MAIL.AppendLine(e.Data); };
            process.BeginOutputReadLine();

            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port)) return process;
                }
                catch (SocketException)
                {
                    Thread.Sleep(200);
                }
            }
            throw new Exception("stand-in on port " + port + " did not start");
        }

        public static AmazonS3Client Client()
        {
            return new AmazonS3Client(new BasicAWSCredentials("testing", "testing"), new AmazonS3Config { ServiceURL = SERVICE_URL, ForcePathStyle = true });
        }

        /// <summary>A new bucket holding the given keys, each with as many bytes as given.</summary>
        public static string Bucket(string name, params (string key, int size)[] objects)
        {
            using (AmazonS3Client client = Client())
            {
                if (client.ListBuckets().Buckets.Exists(b => b.BucketName == name))
                {
                    foreach (S3Object o in client.ListObjects(new ListObjectsRequest { BucketName = name, MaxKeys = 1000 }).S3Objects)
                        client.DeleteObject(name, o.Key);
                }
                else
                {
                    client.PutBucket(name);
                }

                foreach (var (key, size) in objects)
                    client.PutObject(new PutObjectRequest { BucketName = name, Key = key, InputStream = new MemoryStream(new byte[size]) });
            }
            return name;
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ixrorio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>What the SMS gateway stand-in printed once it holds the text, or all of it after 10 s.</summary>
        public string Mail(string text)
        {
            for (int i = 0; i < 50 && !Mail().Contains(text); i++)
                Thread.Sleep(200);
            return Mail();
        }

        private string Mail()
        {
            lock (MAIL) return MAIL.ToString();
        }

        /// <summary>Once a window is open, does act on it on the window's thread; the answer tells what act threw.</summary>
        public static Func<Exception> OnWindow(Action<Form> act)
        {
            Exception failure = null;
            EventHandler idle = null;
            idle = (s, e) =>
            {
                Form form = Application.OpenForms.Count > 0 ? Application.OpenForms[Application.OpenForms.Count - 1] : null;
                if (form == null || !form.Visible)
                    return;

                Application.Idle -= idle;
                try
                {
                    act(form);
                }
                catch (Exception x)
                {
                    failure = x;
                    form.Close();
                }
            };
            Application.Idle += idle;
            return () => failure;
        }

        /// <summary>Runs the program's command, doing act on its window once it is open.</summary>
        public static int RunWithWindow(string[] args, Action<Form> act)
        {
            Func<Exception> failure = OnWindow(act);
            int code = Program.Run(args);
            if (failure() != null)
                throw new Exception("in the window", failure());
            return code;
        }

        /// <summary>Raises a control's event as the user's action would, through its protected On... method.</summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { args });
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public void Dispose()
        {
            foreach (Process process in new[] { S3_SERVER, SMTP_SERVER })
            {
                try { process.Kill(); } catch (Exception) { }
            }
        }
    }
}
