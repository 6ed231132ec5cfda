/*
 * Drives the application end to end through a Session, one test per user action. Each test opens a
 * session, optionally with a start marker, a culture or a stored login state. It then clicks,
 * types, drags, hovers and sets values through s.Host by element name, and asserts on elements
 * found by name, on the host's log of MessageBox and Eval entries, and on files written. Waiting
 * uses WaitForPage, whose argument matches how many faces the page then lists, or Until on a
 * condition. Tests that change gallery faces or grid files beside the assembly write the saved
 * originals back in a finally block, and generated GIFs are decoded with StbImageSharp to check
 * frames and the watermark corner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Morph.Resources;
using StbImageSharp;
using Xunit;

namespace Morph.Tests
{
    // One test for each thing a user does, each through MainPage as the host runs it.
    public class JobTests
    {
        /// <summary>
        /// One Strings instance supplies the resource texts, so assertions compare with the app's
        /// own messages rather than copied literals.
        /// </summary>
        private static readonly Strings Text = new Strings();

        /// <summary>
        /// Reads the Content of the first count labels in LabelContentList, in order; asking for
        /// more labels than the panel holds throws, so callers ask only for as many as the page
        /// should show.
        /// </summary>
        private static string[] Names(Session s, int count)
        {
            return Enumerable.Range(0, count).Select(i => (string)((Label)s.Find<StackPanel>("LabelContentList").Children[i]).Content).ToArray();
        }

        /// <summary>
        /// Copies the image's source into a WriteableBitmap and returns its pixel array, so two
        /// images can be compared by value with Assert.Equal.
        /// </summary>
        private static int[] Pixels(Image image)
        {
            return new WriteableBitmap((BitmapSource)image.Source).Pixels;
        }

        /// <summary>
        /// Gives null when the isolated-storage file doesn't exist, which the signup tests tell
        /// apart from a file that exists but is empty ("").
        /// </summary>
        private static string StoredFile(string name)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(name))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(store.OpenFile(name, FileMode.Open)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        // Runs `test` with the gallery's faces of the given names taken away (null) or replaced by
        // the given bytes, then puts them back.
        private static void WithFaces(Dictionary<string, byte[]> faces, Action test)
        {
            string folder = Path.Combine(AppContext.BaseDirectory, "GifFace");
            // Every original is read before any file is touched, so a name that isn't in the
            // folder throws here and leaves the gallery unchanged.
            Dictionary<string, byte[]> saved = faces.Keys.ToDictionary(n => n, n => File.ReadAllBytes(Path.Combine(folder, n)));
            try
            {
                foreach (KeyValuePair<string, byte[]> face in faces)
                {
                    if (face.Value == null)
                    {
                        File.Delete(Path.Combine(folder, face.Key));
                    }
                    else
                    {
                        File.WriteAllBytes(Path.Combine(folder, face.Key), face.Value);
                    }
                }
                test();
            }
            finally
            {
                // Writes back every saved file, which also recreates the deleted ones, whether or
                // not the test passed.
                foreach (KeyValuePair<string, byte[]> face in saved)
                {
                    File.WriteAllBytes(Path.Combine(folder, face.Key), face.Value);
                }
            }
        }

        // Step 3 opened with the whole photo and the auto grid loaded.
        private static void OpenStep3(Session s)
        {
            s.LoadPhoto();
            s.Host.Click("BtnNextStep");
            s.Host.Run(400);
        }

        private static List<AnimatedFrameResult> Generate(Session s, string path)
        {
            // Answers the save dialog with path before the click, then waits up to 60000 for the
            // finished status.
            s.Host.AnswerFile(path);
            s.Host.Click("btnGenerate");
            s.Until(() => s.Find<TextBlock>("tbStatus").Text == Text.strFinished, 60000);
            List<AnimatedFrameResult> frames = new List<AnimatedFrameResult>();
            using (FileStream stream = File.OpenRead(path))
            {
                foreach (AnimatedFrameResult frame in ImageResult.AnimatedGifFramesFromStream(stream, ColorComponents.RedGreenBlueAlpha))
                {
                    // Each frame is stored as a new object with a cloned data array, so every list
                    // entry keeps its own pixels rather than the object the enumerator yielded.
                    frames.Add(new AnimatedFrameResult { Width = frame.Width, Height = frame.Height, Data = (byte[])frame.Data.Clone() });
                }
            }
            return frames;
        }

        // How much lighter the bottom-right corner of the first frame is than the row beside it:
        // the white watermark lies there over the photo's dark bottom.
        private static int CornerLift(AnimatedFrameResult frame)
        {
            // Data is RGBA, four bytes per pixel, so index × 4 is a pixel's red byte. For a 320 ×
            // 241 frame row is 236 × 320 = 75520; the pixel 5 in from the right is at byte (75520
            // + 315) × 4 = 303340, the one 120 in at (75520 + 200) × 4 = 302880.
            int row = (frame.Height - 5) * frame.Width;
            return frame.Data[(row + frame.Width - 5) * 4] - frame.Data[(row + frame.Width - 120) * 4];
        }

        [Fact]
        public void GermanSystemGetsGermanMessages()
        {
            using (Session s = new Session(culture: "de-DE"))
            {
                s.WaitForPage(15);
                s.Host.Click("BtnNextStep");
                // Under de-DE the refusal for a missing face comes in German, checked as literal
                // text rather than through Strings.
                Assert.Equal("MessageBox: Bitte laden Sie zuerst ein Gesicht aus der Galerie herunter.", s.Host.Log.Last());
            }
        }

        [Fact]
        public void AdvertBrowserShowsForALROLOR1()
        {
            using (Session s = new Session("ALROLOR1"))
            {
                // With the ALROLOR1 marker the advert browser turns visible with no click at all.
                s.Until(() => s.Find<WebBrowser>("webBrowser1").Visibility == Visibility.Visible);
            }
        }

        [Fact]
        public void AdverWindowClosesIntoTheAdvertBrowser()
        {
            using (Session s = new Session("ALROLOR2"))
            {
                s.WaitForPage(15);
                Assert.Equal(Visibility.Collapsed, s.Find<WebBrowser>("webBrowser1").Visibility);
                // While the advert window is up, clicking the step button is expected to throw
                // from the host; after OKButton the browser shows and AdverText is gone, so Find
                // throws.
                Assert.Throws<InvalidOperationException>(() => s.Host.Click("BtnNextStep"));
                s.Host.Click("OKButton");
                Assert.Equal(Visibility.Visible, s.Find<WebBrowser>("webBrowser1").Visibility);
                Assert.Throws<InvalidOperationException>(() => s.Host.Find("AdverText"));
            }
        }

        [Fact]
        public void ForeverAdverRefusesToClose()
        {
            using (Session s = new Session("ALROLOR3"))
            {
                s.WaitForPage(15);
                // Two OKButton clicks don't close the ALROLOR3 window: its text stays and the
                // browser stays collapsed.
                s.Host.Click("OKButton");
                s.Host.Click("OKButton");
                Assert.NotNull(s.Host.Find("AdverText"));
                Assert.Equal(Visibility.Collapsed, s.Find<WebBrowser>("webBrowser1").Visibility);
            }
        }

        [Theory]
        [InlineData("ALROLOR", "2")]
        [InlineData("WELCOME", "1")]
        public void MarkerUnlocksTheGallery(string marker, string pageAfterNext)
        {
            using (Session s = new Session(marker))
            {
                s.WaitForPage(15);
                s.Host.Click("btnNext");
                s.Host.Run(500);
                Assert.Equal(pageAfterNext, s.Find<Label>("CurrentPage").Content);
                if (pageAfterNext == "1")
                {
                    s.Host.Click("LabelList[1]");
                    s.Host.DoubleClick("image10");
                    s.Host.Run(500);
                    Assert.Equal("Amy", Names(s, 1)[0]);
                    Assert.Equal(0.3, s.Find<Image>("image10").Opacity);
                }
            }
        }

        [Fact]
        public void GalleryShowsPagesOfFifteen()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                // The first page holds 15 faces in name order; the 17 faces in all leave 2 for
                // page 2.
                Assert.Equal(new[] { "Amy", "Anna lee", "Bob", "Clara", "Finn olaf", "Hugo", "Iris may", "Jonas", "Mei", "Olga", "Pedro", "Rosa maria", "Tom", "Uma", "Victor" }, Names(s, 15));
                // Range(10, 15) covers image10 to image24: each is expected at opacity 0.3 with a
                // 400-pixel-wide thumbnail.
                Assert.All(Enumerable.Range(10, 15), i => Assert.Equal((0.3, 400), (s.Find<Image>("image" + i).Opacity, ((BitmapSource)s.Find<Image>("image" + i).Source).PixelWidth)));
                s.Host.Click("btnNext");
                s.WaitForPage(2);
                Assert.Equal(new[] { "Wen li", "Zoe" }, Names(s, 2));
                // The third slot on the short page is hidden rather than removed.
                Assert.Equal(Visibility.Collapsed, s.Find<StackPanel>("LabelContentList").Children[2].Visibility);
                Assert.Equal("2", s.Find<Label>("CurrentPage").Content);
                s.Host.Click("btnPrev");
                s.WaitForPage(15);
                Assert.Equal(("1", "Amy"), ((string)s.Find<Label>("CurrentPage").Content, Names(s, 1)[0]));
            }
            // Amy alone in A–G.
            WithFaces(new[] { "Anna-lee.jpg", "Bob.jpg", "Clara.jpg", "Finn-olaf.jpg" }.ToDictionary(n => n, n => (byte[])null), () =>
            {
                using (Session s = new Session())
                {
                    // Taking four of the 17 faces away leaves 13, one page, and the next remaining
                    // face moves up into second place.
                    s.WaitForPage(13);
                    Assert.Equal(new[] { "Amy", "Hugo" }, Names(s, 2));
                }
            });
        }

        [Fact]
        public void LetterShowsOnlyItsFaces()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                // LabelList[0] filters to the first letter's two faces, LabelList[22] to one face,
                // and AllLabel returns to the full first page, whose 15th name is checked.
                s.Host.Click("LabelList[0]");
                s.WaitForPage(2);
                Assert.Equal(new[] { "Amy", "Anna lee" }, Names(s, 2));
                Assert.Equal(Visibility.Collapsed, s.Find<StackPanel>("LabelContentList").Children[2].Visibility);
                s.Host.Click("LabelList[22]");
                s.WaitForPage(1);
                Assert.Equal("Wen li", Names(s, 1)[0]);
                s.Host.Click("AllLabel");
                s.WaitForPage(15);
                Assert.Equal("Victor", Names(s, 15)[14]);
            }
        }

        [Fact]
        public void ClickMarksAndDoubleClickOrDownloadFetchesTheFace()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                // A single click only marks the thumbnail with ImageRectangle at the margin
                // expected for image16.
                s.Host.Click("image16");
                Rectangle mark = s.Find<Rectangle>("ImageRectangle");
                Assert.Equal((Visibility.Visible, new Thickness(-857 + 171, 158, 0, 0)), (mark.Visibility, mark.Margin));
                s.Host.DoubleClick("image16");
                Assert.Equal(Visibility.Visible, s.Find<StackPanel>("AnimationDownload").Visibility);
                // A double-click shows the download animation until the thumbnail reaches opacity
                // 1.0, and the fetched face then fills ClipImage with the same pixels.
                s.Until(() => s.Find<Image>("image16").Opacity == 1.0);
                Assert.Equal(Pixels(s.Find<Image>("image16")), Pixels(s.Find<Image>("ClipImage")));
                Assert.Equal(Visibility.Collapsed, s.Find<StackPanel>("AnimationDownload").Visibility);
                s.Host.Click("image13");
                s.Host.Click("DownloadStack");
                s.Until(() => s.Find<Image>("image13").Opacity == 1.0);
                Assert.Equal(Pixels(s.Find<Image>("image13")), Pixels(s.Find<Image>("ClipImage")));
                // Download again on page 2 fetches the same face.
                s.Host.Click("btnNext");
                s.WaitForPage(2);
                s.Host.Click("image11");
                s.Host.Click("DownloadStack");
                s.Until(() => s.Find<Image>("image11").Opacity == 1.0);
                // A second DownloadStack click on the same face shows the animation again, and it
                // clears by itself.
                s.Host.Click("DownloadStack");
                Assert.Equal(Visibility.Visible, s.Find<StackPanel>("AnimationDownload").Visibility);
                s.Until(() => s.Find<StackPanel>("AnimationDownload").Visibility == Visibility.Collapsed);
                // A face that fails to download is reported and ends the download.
                s.StopGallery();
                s.Host.DoubleClick("image10");
                s.Until(() => s.Find<StackPanel>("AnimationDownload").Visibility == Visibility.Collapsed);
                Assert.StartsWith("MessageBox: ", s.Host.Log.Last());
            }
            // A thumbnail that can't be decoded is reported and stops the chain, and faces can
            // still be downloaded.
            WithFaces(new Dictionary<string, byte[]> { { "Bob.jpg", new byte[] { 1, 2, 3 } } }, () =>
            {
                using (Session s = new Session())
                {
                    // The undecodable bytes in the third file by name produce the first log entry,
                    // while the first two faces are still listed and image10 can still be fetched.
                    s.Until(() => s.Host.Log.Count > 0);
                    Assert.StartsWith("MessageBox: ", s.Host.Log[0]);
                    Assert.Equal(new[] { "Amy", "Anna lee" }, Names(s, 2));
                    s.Host.DoubleClick("image10");
                    s.Until(() => s.Find<Image>("image10").Opacity == 1.0);
                }
            });
        }

        [Fact]
        public void StepsRefuseWithoutFaceOrPhoto()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                // With no face downloaded the step button refuses with strBgNotDownload; after
                // DownloadFace(0) it moves to step 2.
                s.Host.Click("BtnNextStep");
                Assert.Equal("MessageBox: " + Text.strBgNotDownload, s.Host.Log.Last());
                s.DownloadFace(0);
                s.Host.Click("BtnNextStep");
                Assert.Equal((Visibility.Visible, Visibility.Collapsed), (s.Find<Grid>("Step2Grid").Visibility, s.Find<Grid>("Step1Grid").Visibility));
                // Step 2 refuses without a photo and stays, and BtnPrevStep goes back to step 1.
                s.Host.Click("BtnNextStep");
                Assert.Equal("MessageBox: " + Text.strPhotoNotSel, s.Host.Log.Last());
                Assert.Equal(Visibility.Collapsed, s.Find<Grid>("Step3Grid").Visibility);
                s.Host.Click("BtnPrevStep");
                Assert.Equal(Visibility.Visible, s.Find<Grid>("Step1Grid").Visibility);
            }
        }

        [Fact]
        public void PhotoLoadsAndTheCropFrameMovesAndResizes()
        {
            using (Session s = new Session())
            {
                s.LoadPhoto();
                Image photo = s.Find<Image>("PhotoImg");
                // The 600-pixel photo is shown at 560 × 420, and the crop starts at that full
                // size.
                Assert.Equal((600, 560.0, 420.0), (((BitmapSource)photo.Source).PixelWidth, photo.ActualWidth, photo.ActualHeight));
                Assert.Equal("photo.png", s.Find<TextBox>("YourFileName").Text);
                UIElement frame = s.Find<Canvas>("PhotoCanvas").Children[0];
                Assert.InRange((double)frame.GetValue(Canvas.LeftProperty), -10.0, 0.0);
                Image clip = s.Find<Image>("ClipImage");
                Assert.Equal((560.0, 420.0), (clip.Width, clip.Height));
                // Dragging the bottom-right handle from (100, 100) to (60, 80) shrinks the crop by
                // 40 and 20: 560 × 420 becomes 520 × 400.
                s.Host.Drag("RightBottom", 100, 100, 60, 80);
                Assert.Equal((520.0, 400.0), (clip.Width, clip.Height));
                double left = (double)frame.GetValue(Canvas.LeftProperty);
                // Dragging the crop 30 to the right moves the frame's Canvas.Left by exactly 30.
                s.Host.Drag("ClipImage", 100, 100, 130, 90);
                Assert.Equal((left + 30, -70.0), ((double)frame.GetValue(Canvas.LeftProperty), (double)frame.GetValue(Canvas.TopProperty)));
                // Dragging the top-left handle 1000 past the other corner stops the frame at 50 ×
                // 100 rather than at a negative size.
                s.Host.Drag("LeftTop", 0, 0, 1000, 1000);
                Grid layoutRoot = (Grid)((UserControl)frame).Content;
                Assert.Equal((50.0, 100.0), (layoutRoot.Width, layoutRoot.Height));
            }
        }

        [Fact]
        public void Step3FitsPansAndExchangesThePictures()
        {
            using (Session s = new Session())
            {
                s.LoadPhoto();
                // The crop is shrunk before step 3, after which image1 holds a 442 × 334 bitmap
                // and image2 the same pixels as gallery thumbnail image11.
                s.Host.Drag("RightBottom", 300, 300, 100, 250);
                s.Host.Click("BtnNextStep");
                Image image1 = s.Find<Image>("image1");
                Image image2 = s.Find<Image>("image2");
                Assert.Equal((442, 334), (((BitmapSource)image1.Source).PixelWidth, ((BitmapSource)image1.Source).PixelHeight));
                Assert.Equal(Pixels(s.Find<Image>("image11")), Pixels(image2));
                int[] before = Pixels(image1);
                // Dragging image1 pans it, so its pixels change.
                s.Host.Drag("image1", 140, 120, 100, 100);
                Assert.NotEqual(before, Pixels(image1));
                object left = image1.Source;
                object right = image2.Source;
                // button6 swaps the two sources, checked by reference.
                s.Host.Click("button6");
                Assert.Equal((right, left), (image1.Source, image2.Source));
                // A crop wholly off the photo still opens step 3.
                s.Host.Click("BtnPrevStep");
                // Moving the crop 1900 to the right takes it off the photo; step 3 still opens
                // with its Next link collapsed and nothing logged.
                s.Host.Drag("ClipImage", 100, 100, 2000, 100);
                s.Host.Click("BtnNextStep");
                Assert.Equal(Visibility.Collapsed, s.Find<HyperlinkButton>("BtnNextStep").Visibility);
                Assert.Empty(s.Host.Log);
            }
        }

        [Fact]
        public void GridsTakeTheBuiltInPointsAndManualCounts()
        {
            // Grid files of the test's own, each with its middle point moved, stand beside the
            // assembly for this run.
            string folder = AppContext.BaseDirectory;
            // Both files are read first, so finally can always write the originals back.
            Dictionary<string, string> saved = new[] { "KeepDataNew.grid", "Data.grid" }.ToDictionary(n => n, n => File.ReadAllText(Path.Combine(folder, n)));
            try
            {
                foreach (KeyValuePair<string, string> file in saved)
                {
                    string moved = file.Key == "Data.grid" ? "0.25 0.75" : "0.75 0.25";
                    File.WriteAllText(Path.Combine(folder, file.Key), string.Join("\r\n", file.Value.Split("\r\n").Select((line, i) => i == 41 || i == 123 ? moved : line)));
                }
                using (Session s = new Session())
                {
                    OpenStep3(s);
                    Canvas canvas1 = s.Find<Canvas>("canvas1");
                    Canvas canvas2 = s.Find<Canvas>("canvas2");
                    // Takes child 144 + 40 = 184 of a canvas, adds 4 to its Canvas.Left and
                    // divides by the canvas width, giving that point's x as a fraction of the
                    // width; rounding to 6 places absorbs floating error.
                    Func<Canvas, double> middleX = c => ((double)c.Children[144 + 40].GetValue(Canvas.LeftProperty) + 4) / c.Width;
                    // The auto grid gives x 0.75 on both canvases, the value written into
                    // KeepDataNew.grid.
                    Assert.Equal((0.75, 0.75), (Math.Round(middleX(canvas1), 6), Math.Round(middleX(canvas2), 6)));
                    // button4 switches to manual counts: the count box enables and both tooltips
                    // show.
                    s.Host.Click("button4");
                    Assert.True(s.Find<NumericUpDown>("udGridCount").IsEnabled);
                    Assert.Equal((Visibility.Visible, Visibility.Visible), (s.Find<StackPanel>("Tootil1").Visibility, s.Find<StackPanel>("Tootil2").Visibility));
                    s.Host.Set("udGridCount", 5);
                    // A count of 5 leaves 96 children on each canvas.
                    Assert.Equal((96, 96), (canvas1.Children.Count, canvas2.Children.Count));
                    s.Host.Click("button3");
                    // button3 fills canvas1 with 225 children, and both middle points then read
                    // 0.25, the value written into Data.grid.
                    Assert.Equal(225, canvas1.Children.Count);
                    Assert.Equal((0.25, 0.25), (Math.Round(middleX(canvas1), 6), Math.Round(middleX(canvas2), 6)));
                }
            }
            finally
            {
                foreach (KeyValuePair<string, string> file in saved)
                {
                    File.WriteAllText(Path.Combine(folder, file.Key), file.Value);
                }
            }
        }

        [Fact]
        public void GenerateWritesTheWatermarkedGifAndCancelStopsIt()
        {
            using (Session s = new Session())
            {
                OpenStep3(s);
                s.Host.Set("udFramesBetween", 3);
                // The GIF goes beside the upload folder, named as the folder plus -saved.gif, and
                // is deleted in finally.
                string path = s.UploadFolder + "-saved.gif";
                try
                {
                    List<AnimatedFrameResult> frames = Generate(s, path);
                    // Three frames between gives 8 frames of 320 × 241, and a red lift of at least
                    // 60 in the corner shows the watermark.
                    Assert.Equal(8, frames.Count);
                    Assert.All(frames, f => Assert.Equal((320, 241), (f.Width, f.Height)));
                    Assert.InRange(CornerLift(frames[0]), 60, 255);
                    // With 50 between, StackProgress[2] is clicked during the run, and the status
                    // must then reach the canceled text.
                    s.Host.Set("udFramesBetween", 50);
                    s.Host.AnswerFile(path);
                    s.Host.Click("btnGenerate");
                    s.Host.Click("StackProgress[2]");
                    s.Until(() => s.Find<TextBlock>("tbStatus").Text == Text.strCanceled, 60000);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void PublishUploadsTheSavedGifUnderTheCleanedName()
        {
            using (Session s = new Session())
            {
                OpenStep3(s);
                s.Host.Set("udFramesBetween", 1);
                s.Host.Click("PublishCheck");
                s.Host.Type("FinalFileName", "My Morph!");
                string path = s.UploadFolder + "-saved.gif";
                try
                {
                    Generate(s, path);
                    // "My Morph!" comes back as "my-morph-": lowercased, with the space and the
                    // exclamation mark each turned into a hyphen.
                    Assert.Equal("my-morph-", s.Find<TextBox>("FinalFileName").Text);
                    s.Until(() => s.Find<TextBox>("UploadAddress").Text.Length > 0);
                    string address = s.Find<TextBox>("UploadAddress").Text;
                    Assert.StartsWith("http://www.facegallery.example/testing/Upload/my-morph-", address);
                    // The address's last segment names a file in UploadFolder whose bytes must
                    // equal the saved GIF.
                    Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Path.Combine(s.UploadFolder, address.Substring(address.LastIndexOf('/') + 1))));
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void SignupStoresTheLoginAndDropsTheWatermark()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                s.Host.Click("btnSignup");
                s.Host.Type("UserNameBox", "ann");
                s.Host.Click("SignupOKButton");
                // Without a password the dialog stays open and states what is missing.
                Assert.Equal("Please enter a user name and a password.", s.Find<TextBlock>("SignupState").Text);
                s.Host.Type("PasswordBox1", "secret");
                s.Host.Click("SignupOKButton");
                s.Until(() => s.App.App_LoginState);
                // A successful signup stores True and UserName=ann; in isolated storage and closes
                // the dialog, so SignupState can no longer be found.
                Assert.Equal(("True", "UserName=ann;"), (StoredFile("LoginState.txt"), StoredFile("Data.txt")));
                Assert.Equal("ann", ((MainPage)s.App.RootVisual).strUserName);
                Assert.Throws<InvalidOperationException>(() => s.Host.Find("SignupState"));
                OpenStep3(s);
                s.Host.Set("udFramesBetween", 1);
                string path = s.UploadFolder + "-saved.gif";
                try
                {
                    // Once logged in the corner lift stays within ±30, so no watermark is drawn.
                    Assert.InRange(CornerLift(Generate(s, path)[0]), -30, 30);
                }
                finally
                {
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void FailedSignupIsShownAndStoresNothing()
        {
            using (Session s = new Session())
            {
                s.WaitForPage(15);
                // StopGallery is called before signing up, and the signup then fails: the login
                // state stays false and both stored files are empty strings, not missing.
                s.StopGallery();
                s.Host.Click("btnSignup");
                s.Host.Type("UserNameBox", "ann");
                s.Host.Type("PasswordBox1", "secret");
                s.Host.Click("SignupOKButton");
                s.Until(() => s.Find<TextBlock>("SignupState").Text.StartsWith("Sign up failed"));
                Assert.False(s.App.App_LoginState);
                Assert.Equal(("", ""), (StoredFile("LoginState.txt"), StoredFile("Data.txt")));
            }
        }

        [Fact]
        public void TooltipsFollowTheHover()
        {
            using (Session s = new Session())
            {
                OpenStep3(s);
                s.Host.Hover("button3", 200, 300);
                // Hovering button3 shows the auto-mode text in the tooltip label and in the first
                // content presenter.
                Assert.Equal((Text.strAutoMode, Visibility.Visible, Text.strAutoMode), (s.Find<Label>("Tooltip2").Content, s.Find<StackPanel>("Tooltip").Visibility, s.Find<ContentPresenter>("Tooltip[0]").Content));
                s.Host.Leave("button3");
                Assert.Equal(Visibility.Collapsed, s.Find<StackPanel>("Tooltip").Visibility);
                s.Host.Hover("btnSignup", 400, 300);
                int n = Text.strSignUp.Length;
                // For btnSignup hovered at (400, 300) the tip sits 20 lower and 6 per character
                // further left: a 7-letter text would give a left of 358.
                Assert.Equal((Text.strSignUp, new Thickness(400 - n * 6, 320, 0, 0), Text.strSignUp), (s.Find<Label>("Tooltip2").Content, s.Find<StackPanel>("Tooltip").Margin, s.Find<ContentPresenter>("Tooltip[0]").Content));
            }
        }

        [Fact]
        public void StartFailureIsReportedToThePage()
        {
            using (Session s = new Session(loginState: "Maybe"))
            {
                s.Until(() => s.Host.Log.Count > 0);
                // A stored login state of Maybe can't be parsed as a Boolean, and the failure
                // reaches the page as an Eval that throws an Error carrying the parse message.
                Assert.StartsWith("Eval: throw new Error(\"Unhandled Error in Silverlight Application String 'Maybe' was not recognized as a valid Boolean.", s.Host.Log[0]);
            }
        }
    }
}
