/*
 * The constructor only builds the request address and keeps the GIF stream; nothing is sent until
 * Loaded fires, so the upload starts when the window is shown. Sending is a chain of asynchronous
 * steps: the request stream, the copy of the GIF, then the response, each begun from the previous
 * step's callback. An exception in either callback ends the chain with a failure message. Every
 * outcome reaches the two text blocks through ShowResult.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;

namespace Morph
{
    /// <summary>
    /// Publishes a finished GIF: once shown, it posts the GIF to the gallery under the cleaned name
    /// followed by the second, and shows the address that the gallery answers, or the error.
    /// </summary>
    public partial class UploadImageWindow : ChildWindow
    {
        private Stream _gif;
        private string strUploadUrl;

        public UploadImageWindow(int second, Stream gif, string name, string user, string password)
        {
            InitializeComponent();
            _gif = gif;
            // The second is appended before escaping, so name face and second 3 ask for face3;
            // user and password travel in the query string, while the body carries only the GIF.
            strUploadUrl = "http://www.facegallery.example/testing/upload.php?name=" + Uri.EscapeDataString(name + second.ToString())
                + "&user=" + Uri.EscapeDataString(user) + "&password=" + Uri.EscapeDataString(password);
        }

        private void ChildWindow_Loaded(object sender, RoutedEventArgs e)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(strUploadUrl, UriKind.Absolute));
            request.Method = "POST";
            request.BeginGetRequestStream(new AsyncCallback(RequestStreamReady), request);
        }

        // The callbacks come on a worker thread; the answer is shown on the UI thread.
        private void RequestStreamReady(IAsyncResult result)
        {
            HttpWebRequest request = (HttpWebRequest)result.AsyncState;
            try
            {
                using (Stream stream = request.EndGetRequestStream(result))
                {
                    // Rewinding sends the whole GIF even when the caller left the stream at its
                    // end after writing it; the stream must therefore support seeking.
                    _gif.Seek(0, SeekOrigin.Begin);
                    _gif.CopyTo(stream);
                }
                request.BeginGetResponse(new AsyncCallback(ResponseReady), request);
            }
            catch (Exception error)
            {
                ShowResult("Upload failed: " + error.Message, "");
            }
        }

        private void ResponseReady(IAsyncResult result)
        {
            try
            {
                using (WebResponse response = ((HttpWebRequest)result.AsyncState).EndGetResponse(result))
                {
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    // The whole reply body is shown as the address, without any check of its form.
                    ShowResult("Your GIF is published at:", sr.ReadToEnd());
                }
            }
            catch (Exception error)
            {
                ShowResult("Upload failed: " + error.Message, "");
            }
        }

        private void ShowResult(string strState, string strAddress)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                UploadState.Text = strState;
                UploadAddress.Text = strAddress;
            }));
        }

        private void UploadCloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
