/*
 * Starts a fresh application for one test. It runs a GalleryServer on a free loopback port, which
 * every WebRequest reaches through the default proxy. It also empties isolated storage, optionally
 * writing LoginState.txt, sets the thread culture and starts App in a HostEngine. Tests drive the
 * UI through Find, Until and the step helpers, each building on the one before: WaitForPage,
 * DownloadFace, LoadPhoto. Dispose undoes it all in turn: host, server, cultures, upload folder.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using FaceGallery;
using Microsoft.AspNetCore.Builder;
using Silverlight.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Morph.Tests
{
    // The application as a user meets it: the gallery stand-in on loopback, reached through the
    // proxy setting, and Morph started by the host engine on this thread, with isolated storage
    // cleared first (or holding the given login state).
    public sealed class Session : IDisposable
    {
        public static readonly string DataFolder = Path.Combine(AppContext.BaseDirectory, "Data");
        /// <summary>
        /// Both cultures are saved at construction and put back in Dispose.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        public readonly HostEngine Host;
        /// <summary>
        /// A new folder per session, deleted with its contents in Dispose.
        /// </summary>
        public readonly string UploadFolder = Path.Combine(Path.GetTempPath(), "morph-upload-" + Guid.NewGuid().ToString("N"));
        private WebApplication _gallery;

        public Session(string marker = "ALROLOR0", string culture = "en-US", string loginState = null)
        {
            // Binding to port 0 lets the system pick a free port, which is read and released for
            // the server to take.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            _gallery = GalleryServer.Start(port, marker, UploadFolder);
            // Every WebRequest that uses the default proxy now goes to the local server.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Files from earlier sessions are deleted, so each session starts from empty
                // storage or from just the given login state.
                foreach (string name in store.GetFileNames())
                {
                    store.DeleteFile(name);
                }
                if (loginState != null)
                {
                    using (StreamWriter writer = new StreamWriter(store.CreateFile("LoginState.txt")))
                    {
                        writer.Write(loginState);
                    }
                }
            }
            Thread.CurrentThread.CurrentCulture = new CultureInfo(culture);
            Host = new HostEngine();
            Host.Start(typeof(App));
        }

        public App App
        {
            get { return (App)Application.Current; }
        }

        public T Find<T>(string name) where T : UIElement
        {
            return (T)Host.Find(name);
        }

        public void Until(Func<bool> condition, int timeoutMilliseconds = 10000)
        {
            Assert.True(Host.RunUntil(condition, timeoutMilliseconds), "timed out");
        }

        public void WaitForPage(int faces)
        {
            // The page counts as shown when btnNext is enabled or the label in slot faces - 1 is
            // visible; with 15 faces that is Children[14].
            Until(() => Find<Button>("btnNext").IsEnabled || ((Label)Find<StackPanel>("LabelContentList").Children[faces - 1]).Visibility == Visibility.Visible);
        }

        // Step 1 with the first page shown and the face in slot `slot` downloaded.
        public void DownloadFace(int slot)
        {
            WaitForPage(15);
            // Slot 1 is image11.
            Host.DoubleClick("image" + (10 + slot));
            Until(() => Find<Image>("image" + (10 + slot)).Opacity == 1.0);
        }

        // Step 2 with the photo loaded and the crop frame at rest.
        public void LoadPhoto()
        {
            DownloadFace(1);
            Host.Click("BtnNextStep");
            // The file answer is set before btnLoad1 is clicked, so it is in place for that click.
            Host.AnswerFile(Path.Combine(DataFolder, "photo.png"));
            Host.Click("btnLoad1");
            Until(() => Find<StackPanel>("ToolStack").Visibility == Visibility.Visible);
        }

        // Off the UI thread, whose synchronization context the server's shutdown must not wait on.
        public void StopGallery()
        {
            // The field is copied so the task stops this server whatever _gallery holds later.
            // Until keeps the host running while the task finishes, and clearing _gallery keeps
            // Dispose from stopping the server a second time.
            WebApplication gallery = _gallery;
            Task stopping = Task.Run(() => GalleryServer.Stop(gallery));
            Until(() => stopping.IsCompleted, 60000);
            _gallery = null;
        }

        public void Dispose()
        {
            // The host goes first, then the server, unless StopGallery has already stopped it.
            Host.Dispose();
            if (_gallery != null)
            {
                GalleryServer.Stop(_gallery);
            }
            Thread.CurrentThread.CurrentCulture = _culture;
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            if (Directory.Exists(UploadFolder))
            {
                Directory.Delete(UploadFolder, true);
            }
        }
    }
}
