/*
 * Runs a three-step face-morph page. Step 1 pages through a gallery of faces fetched over HTTP,
 * step 2 loads a local photo and crops it with a draggable clip frame, and step 3 fits both
 * pictures to a 442x334 frame, lays morph grids over them and hands everything to a MorphBuilder
 * on a BackgroundWorker that writes a GIF to a file the user picks. Startup downloads a page whose
 * marker text sets _bIsUse, and FindTitle then raises _bIsStartReadTotalFace. The per-frame
 * CompositionTarget_Rendering handler turns that flag and _bIsStartDownloadThumbnail into web
 * requests, so thumbnails load one at a time, each completion re-arming the flag for the next
 * until a page of 15 is full. Most handlers first check the shared flags _bIsUse, _bIsNowDownload
 * and _bIsAniNow, and the step buttons move iStepIndex between 1 and 3, after which setDisplayGrid
 * shows the matching panel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Win32;
using System.IO;
using MorphLib;
using System.Windows.Media.Imaging;
using System.Net;
using System.ComponentModel;
using System.Windows.Resources;
using Face_Photo;
using System.Windows.Threading;
using System.IO.IsolatedStorage;

namespace Morph
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// Grid over canvas1, the cropped-photo side; SaveSource passes it to MorphBuilder as
        /// SourceGrid. Rebuilt whenever the photo or the grid count changes, which discards any
        /// points already placed.
        /// </summary>
        private MorphGrid _grid1;
        /// <summary>
        /// Grid over canvas2, the gallery-face side, passed as TargetGrid. image2_SizeChanged,
        /// loadMorphFace and udGridCount_ValueChanged each replace it with a fresh grid.
        /// </summary>
        private MorphGrid _grid2;
        private bool _bIsNeedLogin;
        /// <summary>
        /// Created anew on every SaveSource call and then used by bw_DoWork on the worker thread.
        /// </summary>
        private MorphBuilder _mb;
        private WriteableBitmap _src;
        private WriteableBitmap _dst;
        private WriteableBitmap sel1_FinalBitmap;
        /// <summary>
        /// Holds the slot (0 to 14) picked by a single click on a thumbnail. A double click or the
        /// download button turns it into an index into the whole face list. InitIndexData resets it
        /// to 0.
        /// </summary>
        private int iMorphIndex;
        private int _iClickCount;
        /// <summary>
        /// Set when a photo is loaded; image1_SizeChanged consumes it once to rebuild _grid1 at the
        /// new size.
        /// </summary>
        private bool _bIsAddYourFace;
        /// <summary>
        /// In-memory copy of the last generated GIF, handed to the upload window. SaveSource
        /// disposes it before the next run.
        /// </summary>
        private Stream fstemp;
        /// <summary>
        /// File stream from the save dialog. It stays open while the worker writes and is disposed
        /// in bw_RunWorkerCompleted on every outcome.
        /// </summary>
        private Stream save_Stream;
        /// <summary>
        /// Set only in FindTitle, and only when a marker is found in the startup page. Until then
        /// gallery, paging and step handlers return at once.
        /// </summary>
        private bool _bIsUse;
        private bool _bIsDisplayAdver;
        /// <summary>
        /// One-shot request polled each frame by CompositionTarget_Rendering. FindTitle sets it;
        /// the handler clears it before sending the list request so the request goes out once.
        /// </summary>
        private bool _bIsStartReadTotalFace;
        /// <summary>
        /// Request flag for the next thumbnail. It is cleared when the request is sent and set
        /// again by each successful thumbnail except the last on a page, so at most one thumbnail
        /// request from this path is pending.
        /// </summary>
        private bool _bIsStartDownloadThumbnail;
        private bool _bIsStopDownloadThumbnail;
        /// <summary>
        /// True between mouse down and up on the clip image, while the whole clip frame is being
        /// dragged.
        /// </summary>
        private bool _bIsMoveClipImage;
        /// <summary>
        /// Size the crop was scaled to by getFinalBitmap when Checkbox1 is checked.
        /// </summary>
        private double LeftWidth;
        private double LeftHeight;
        /// <summary>
        /// Horizontal step per slide-in tick, one fiftieth of the clip frame width, so the slide
        /// covers the frame width in about 50 ticks.
        /// </summary>
        private double anioffsetX;
        private bool _bMoveImage;
        /// <summary>
        /// Current left position of the slide-in animation. SetPosition places the frame 10 px to
        /// the left of it.
        /// </summary>
        private double curPosition;
        /// <summary>
        /// True while the clip frame slides in after a photo is loaded. Both step buttons ignore
        /// clicks until SetPosition clears it.
        /// </summary>
        private bool _bIsAniNow;
        private int iIndex2;
        private bool _bIsConnectHttp = true;
        /// <summary>
        /// Runs MorphBuilder.Process off the UI thread; its three handlers are wired in the
        /// constructor.
        /// </summary>
        private BackgroundWorker _bw = new BackgroundWorker();
        private List<Rect> left_rectList = new List<Rect>();
        private List<Rect> right_rectList = new List<Rect>();
        /// <summary>
        /// Current wizard step, 1 to 3. Changed only by the step buttons, which then call
        /// setDisplayGrid.
        /// </summary>
        private int iStepIndex = 1;
        private int _iOldTime = 20000;
        private int _iCurrentTime = 30000;
        /// <summary>
        /// Full-size face file names in gallery order, indexed by whole-list position, as is
        /// DownloadFaceList.
        /// </summary>
        private List<string> GIFFaceNameList = new List<string>();
        /// <summary>
        /// Thumbnail file names in the same order as GIFFaceNameList. ResetData and ResetAllData
        /// fill both lists with the same names.
        /// </summary>
        private List<string> SmallGIFFaceNameList = new List<string>();
        /// <summary>
        /// One-shot 5 s timer that hides ToolStack after the slide-in ends.
        /// </summary>
        private DispatcherTimer _showTimer = new DispatcherTimer();
        /// <summary>
        /// One-shot 5 s timer that hides the two manual-mode tips shown by button4_Click.
        /// </summary>
        private DispatcherTimer _showTimer2 = new DispatcherTimer();
        /// <summary>
        /// One-shot 200 ms timer that loads the built-in grid points after step 3 is shown in auto
        /// mode.
        /// </summary>
        private DispatcherTimer _AutoDataTimer = new DispatcherTimer();
        /// <summary>
        /// When true, entering step 3 rebuilds image1 and image2 from the current crop. Any move or
        /// resize of the clip frame, a new photo, or a Checkbox1 click sets it, and setDisplayGrid
        /// clears it after rebuilding, so a later return to step 3 keeps the images and grid edits.
        /// </summary>
        private bool _bIsResetRect = true;
        /// <summary>
        /// 50 ms tick that drives the clip frame slide-in.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        private bool _checkValue = true;
        /// <summary>
        /// Per-face record parallel to GIFFaceNameList. Its flag marks faces whose full-size image
        /// has been downloaded, and their thumbnails are drawn at full opacity.
        /// </summary>
        private List<DownloadFace> DownloadFaceList = new List<DownloadFace>();
        /// <summary>
        /// Auto grid mode: when true, step 3 loads built-in grid points via _AutoDataTimer.
        /// button3_Click and button4_Click switch it.
        /// </summary>
        private bool _bIsUseAuto = true;
        /// <summary>
        /// Face names from the downloaded list, split into four buckets by the code of their first
        /// character.
        /// </summary>
        private FaceNameClass facenameclass = new FaceNameClass();
        private Signup signup = new Signup();

        public string MessageContent
        {
            get
            {
                return (Application.Current as App)._AppMessageContent;
            }
        }
        /// <summary>
        /// Wires the worker, the thumbnail slots, the clip frame handles and the timers.
        /// CompositionTarget_Rendering is attached last and starts polling the download flags on
        /// every frame.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            
            // Initialize background worker
            _bw.WorkerReportsProgress = true;
            _bw.WorkerSupportsCancellation = true;
            _bw.DoWork += new DoWorkEventHandler(bw_DoWork);
            _bw.ProgressChanged += new ProgressChangedEventHandler(bw_ProgressChanged);
            _bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);

            // Slot order matters: index i is thumbnail slot i on a page, which the thumbnail
            // handler fills as face index % 15 and image_MouseLeftButtonDown maps back to a grid
            // position. The 15 slots match _iCountEachPage.
            ImageList.Add(image10);
            ImageList.Add(image11);
            ImageList.Add(image12);
            ImageList.Add(image13);
            ImageList.Add(image14);
            ImageList.Add(image15);
            ImageList.Add(image16);
            ImageList.Add(image17);
            ImageList.Add(image18);
            ImageList.Add(image19);
            ImageList.Add(image20);
            ImageList.Add(image21);
            ImageList.Add(image22);
            ImageList.Add(image23);
            ImageList.Add(image24);
            // _bDetectionLoginState starts true, so the stored login state and user name are read
            // during construction.
            if (_bDetectionLoginState)
            {
                _bDetectionLoginState = false;
                DetectionLoginState();
                DetectionUserLoginState();
            }
           


            // All four corner handles share one set of handlers; Circle_MouseLeftButtonDown tells
            // them apart by sender.
            ClipRectangle.LeftTop.MouseLeftButtonDown  += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.LeftTop.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.LeftTop.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);


            ClipRectangle.LeftBottom.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.LeftBottom.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.LeftBottom.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);

            ClipRectangle.RightTop.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.RightTop.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.RightTop.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);

            ClipRectangle.RightBottom.MouseLeftButtonDown += new MouseButtonEventHandler(Circle_MouseLeftButtonDown);
            ClipRectangle.RightBottom.MouseMove += new MouseEventHandler(Circle_MouseMove);
            ClipRectangle.RightBottom.MouseLeftButtonUp += new MouseButtonEventHandler(Circle_MouseLeftButtonUp);

            // Dragging the clip image itself moves the whole frame without resizing it.
            ClipRectangle.ClipImage.MouseMove += new MouseEventHandler(ClipImage_MouseMove);
            ClipRectangle.ClipImage.MouseLeftButtonDown += new MouseButtonEventHandler(ClipImage_MouseLeftButtonDown);
            ClipRectangle.ClipImage.MouseLeftButtonUp += new MouseButtonEventHandler(ClipImage_MouseLeftButtonUp);

            // The frame stays hidden until a photo is loaded. It is added to PhotoCanvas so
            // Canvas.Left and Canvas.Top position it over the photo.
            ClipRectangle.Visibility = System.Windows.Visibility.Collapsed;
            PhotoCanvas.Children.Add(ClipRectangle);

            _showTimer.Interval = new TimeSpan(0, 0, 0, 5);
            _showTimer.Tick += new EventHandler(_showTimer_Tick);

            _showTimer2.Interval = new TimeSpan(0, 0, 0, 5);
            _showTimer2.Tick += new EventHandler(_showTimer2_Tick);

            timer.Interval = new TimeSpan(0, 0, 0, 0, 50);
            timer.Tick += new EventHandler(timer_Tick);


            // Also disables Prev and Next, which stay off until the first page of thumbnails
            // finishes loading.
            HideAllName();
            _AutoDataTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            _AutoDataTimer.Tick += new EventHandler(_AutoDataTimer_Tick);

            StackMessageBox.Visibility = System.Windows.Visibility.Collapsed;


            // Runs every frame and turns the request flags into web requests.
            CompositionTarget.Rendering  += new EventHandler(CompositionTarget_Rendering);

            ToolStack.MouseLeftButtonUp += new MouseButtonEventHandler(ToolStack_MouseLeftButtonUp);
        }
        /// <summary>
        /// Any click on the tool hint hides it before _showTimer does.
        /// </summary>
        private void ToolStack_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {

            ToolStack.Visibility = System.Windows.Visibility.Collapsed;

        }
    
        private void ClipImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            _bIsMoveClipImage = false;
        }
            
        /// <summary>
        /// Stores the pointer in PhotoCanvas coordinates as the start of an incremental drag.
        /// </summary>
        private void ClipImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            _iClipImagePointDown.X = args.GetPosition(PhotoCanvas).X;
            _iClipImagePointDown.Y = args.GetPosition(PhotoCanvas).Y;
            _bIsMoveClipImage = true;
            ToolStack.Visibility = System.Windows.Visibility.Collapsed;
            // Moving the crop means step 3 must rebuild image1 from it.
            _bIsResetRect = true;
        }
        /// <summary>
        /// Moves the frame by the pointer delta since the last event and then makes the current
        /// point the new start. Example: down at (100,50) and a move to (104,47) add 4 to
        /// Canvas.Left and subtract 3 from Canvas.Top.
        /// </summary>
        private void ClipImage_MouseMove(object sender, MouseEventArgs args)
        {
            if (_bIsMoveClipImage)
            {
                _iClipImagePointMove.X = args.GetPosition(PhotoCanvas).X;
                _iClipImagePointMove.Y = args.GetPosition(PhotoCanvas).Y;
                double XOffset = _iClipImagePointMove.X - _iClipImagePointDown.X;
                double YOffset = _iClipImagePointMove.Y - _iClipImagePointDown.Y;
                double left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + XOffset;
                double top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + YOffset;
                ClipRectangle.SetValue(Canvas.LeftProperty, left);
                ClipRectangle.SetValue(Canvas.TopProperty, top);
                _iClipImagePointDown.X = args.GetPosition(PhotoCanvas).X;
                _iClipImagePointDown.Y = args.GetPosition(PhotoCanvas).Y;
                // Marks the crop as smaller than the full photo, which enables panning inside
                // image1 in step 3.
                _bIsClipImage = true;
            }

        }
        /// <summary>
        /// Records which handle was grabbed: 1 top-left, 2 top-right, 3 bottom-left, 4
        /// bottom-right, 5 the rotate ellipse, -1 anything else. Circle_MouseMove reads this code.
        /// </summary>
        private void Circle_MouseLeftButtonDown(object sender, MouseButtonEventArgs args)
        {
            if (sender == ClipRectangle.LeftTop)
            {
                _iClipRectangle = 1;
            }
            else if (sender == ClipRectangle.LeftBottom)
            {
                _iClipRectangle = 3;
            }
            else if (sender == ClipRectangle.RightTop)
            {
                _iClipRectangle = 2;
            }
            else if (sender == ClipRectangle.RightBottom)
            {
                _iClipRectangle = 4;
            }
            else if (sender == ClipRectangle.RotateEllipse)
            {
                _iClipRectangle = 5;
            }
            else
            {
                _iClipRectangle = -1;
            }
            
            
                // Start point of an incremental resize, in PhotoCanvas coordinates.
                _iClipRectanglePointDown.X = args.GetPosition(PhotoCanvas).X;
                _iClipRectanglePointDown.Y = args.GetPosition(PhotoCanvas).Y;
           
            ((Shape)sender).CaptureMouse();
            ToolStack.Visibility = System.Windows.Visibility.Collapsed;
            // A resize changes the crop, so step 3 must rebuild image1.
            _bIsResetRect = true;
        }
        private void Circle_MouseLeftButtonUp(object sender, MouseButtonEventArgs args)
        {
            // -1 turns Circle_MouseMove into a no-op until the next handle press.
            _iClipRectangle = -1;
            ((Shape)sender).ReleaseMouseCapture();
        }

        /// <summary>
        /// Resizes so that the corner opposite the grabbed one stays fixed. Example: dragging
        /// top-left by (+10,+5) shrinks the frame by 10 wide and 5 tall and moves Left and Top by
        /// the same amounts. Bottom-right only changes size; the other two corners move one edge
        /// each.
        /// </summary>
        private void Circle_MouseMove(object sender, MouseEventArgs args)
        {
            if (_iClipRectangle != -1)
            {
            _iClipRectanglePointMove.X = args.GetPosition(PhotoCanvas).X;
            _iClipRectanglePointMove.Y = args.GetPosition(PhotoCanvas).Y;
            double XOffset = _iClipRectanglePointMove.X - _iClipRectanglePointDown.X;
            double YOffset = _iClipRectanglePointMove.Y - _iClipRectanglePointDown.Y;
            double Width = 0;
            double Height = 0;
            double left = 0;
            double top = 0;
                if (_iClipRectangle == 1)
                {
                    Width = ClipRectangle.LayoutRoot.Width  - XOffset;
                    Height = ClipRectangle.LayoutRoot.Height - YOffset;
                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + XOffset;
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + YOffset;
                    ClipRectangle.SetValue(Canvas.LeftProperty, left);
                    ClipRectangle.SetValue(Canvas.TopProperty, top);
                }

                if (_iClipRectangle == 2)
                {
                    Width = ClipRectangle.LayoutRoot.Width + XOffset;
                    Height = ClipRectangle.LayoutRoot.Height - YOffset;
                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty) + YOffset;
                    ClipRectangle.SetValue(Canvas.TopProperty, top);
                }
                if (_iClipRectangle == 4)
                {
                    Width = ClipRectangle.LayoutRoot.Width + XOffset;
                    Height = ClipRectangle.LayoutRoot.Height + YOffset;
                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty);
                }
                if (_iClipRectangle == 3)
                {
                    Width = ClipRectangle.LayoutRoot.Width - XOffset;
                    Height = ClipRectangle.LayoutRoot.Height + YOffset;
                    left = (double)ClipRectangle.GetValue(Canvas.LeftProperty) + XOffset;
                    top = (double)ClipRectangle.GetValue(Canvas.TopProperty);
                    ClipRectangle.SetValue(Canvas.LeftProperty, left);
                }
                // Keeps the frame at least 50 wide and 100 tall.
                if (Width < 50)
                {
                    Width = 50;
                }
                if (Height < 100)
                {
                    Height = 100;
                }

                ClipRectangle.LayoutRoot.Width = Width;
                ClipRectangle.LayoutRoot.Height = Height;

           
                // The current point becomes the start of the next increment, so each move applies
                // only the new delta.
                _iClipRectanglePointDown.X = args.GetPosition(PhotoCanvas).X;
                _iClipRectanglePointDown.Y = args.GetPosition(PhotoCanvas).Y;
                _bIsClipImage = true;
            }
        }
        /// <summary>
        /// Runs on each rendered frame. Each flag is cleared before its request is sent, so the
        /// request is not repeated on the next frame.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs args)
        {
            if (_bIsStartReadTotalFace)
            {
                _bIsStartReadTotalFace = false;
                WebClient webClientdownload = new WebClient();
                webClientdownload.OpenReadCompleted += new OpenReadCompletedEventHandler(webClientdownload_OpenReadCompleted);
                webClientdownload.OpenReadAsync(new Uri("http://www.facegallery.example/testing/GifFaceText/giffaceoffmaker.txt", UriKind.Absolute));
            }

            // Thumbnails are fetched only once the face list has set a positive count.
            if (!_bIsStartReadTotalFace && _iGifFaceCount > 0)
            {
                if (_bIsStartDownloadThumbnail)
                {
                     // Blocks gallery clicks, paging and step changes until the page of thumbnails
                     // finishes or a download fails.
                     _bIsNowDownload = true;
                    _bIsStartDownloadThumbnail = false;
                    WebClient webClientdownloadthumbnail = new WebClient();
                    webClientdownloadthumbnail.OpenReadCompleted += new OpenReadCompletedEventHandler(webClientdownloadthumbnail_OpenReadCompleted);
                    // Requests the thumbnail named at _iFaceIndex;
                    // webClientdownloadthumbnail_OpenReadCompleted advances the index.
                    webClientdownloadthumbnail.OpenReadAsync(new Uri("http://www.facegallery.example/testing/GifFace/" + SmallGIFFaceNameList[_iFaceIndex], UriKind.Absolute));
                }

            }
        }
        /// <summary>
        /// Puts the thumbnail into slot _iFaceIndex % 15 and decides whether to fetch the next one.
        /// Example: _iFaceIndex 17 fills slot 2 on page 2.
        /// </summary>
        private void webClientdownloadthumbnail_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // If the OpenReadCompleted event is occurred without error
            if (e.Error == null)
            {
                try
                {
                    // load the image from stream
                    StreamResourceInfo sri = new StreamResourceInfo(e.Result, null);
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(sri.Stream);
                    ImageList[_iFaceIndex % _iCountEachPage].Source = bi;
                    // Faces already downloaded at full size show at full opacity; the rest are
                    // dimmed to 0.3.
                    if (DownloadFaceList[_iFaceIndex]._bIsDownload)
                    {
                        ImageList[_iFaceIndex % _iCountEachPage].Opacity = 1.0;
                    }
                    else
                    {
                        ImageList[_iFaceIndex % _iCountEachPage].Opacity = 0.3;
                    }
                    (LabelContentList.Children[_iFaceIndex % _iCountEachPage] as Label).Content = ConvertString(SmallGIFFaceNameList[_iFaceIndex]);
                    (LabelContentList.Children[_iFaceIndex % _iCountEachPage] as Label).Visibility = System.Windows.Visibility.Visible;

                    // The index moves forward only after a successful load. Any exception inside
                    // the try leaves the start flag cleared, so the chain stops at that face with
                    // a message.
                    sri.Stream.Dispose();
                    sri.Stream.Close();
                    _iFaceIndex++;
                    iIndex2++;
                   
                    // Last face in the list: the chain stops, Next is disabled, and Prev is
                    // enabled only if a page was shown before this one. Example: with 20 faces,
                    // _iFaceIndex reaches 20 and Prev is enabled because 20 > 15.
                    if (_iFaceIndex > _iGifFaceCount - 1)
                    {
                        _bIsStopDownloadThumbnail = true;
                        _bIsStartDownloadThumbnail = false;
                        _bIsNowDownload = false;
                        btnNext.IsEnabled = false;
                        if (_iFaceIndex <= _iCountEachPage)
                        {
                            btnPrev.IsEnabled = false;
                        }
                        else
                        {
                            btnPrev.IsEnabled = true;
                        }
                        return;
                    }
                    // A page of 15 is full. Example: after the face at index 14 loads, _iFaceIndex
                    // is 15, the chain stops, Prev stays off (15 is not above 15) and Next is
                    // enabled.
                    if (_iFaceIndex % _iCountEachPage == 0)
                    {
                        _bIsStopDownloadThumbnail = true;
                        _bIsStartDownloadThumbnail = false;
                        if (_iFaceIndex > _iCountEachPage)
                        {
                            btnPrev.IsEnabled = true;
                        }
                        else
                        {
                            btnPrev.IsEnabled = false;
                        }
                        _bIsNowDownload = false;
                        btnNext.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        // Otherwise the next thumbnail is requested on the next frame.
                        _bIsStopDownloadThumbnail = false;
                        _bIsStartDownloadThumbnail = true;
                    }
                   
                }
            
                catch (Exception error)
                {
                    _bIsNowDownload = false;
                    MessageBox.Show(error.Message);
                }
                
            }
            else
            {
                // A failed request stops the chain at the current face and shows the error.
                _bIsNowDownload = false;
                MessageBox.Show(e.Error.ToString());
            }
        }
        /// <summary>
        /// Reads the whole face list as text and passes it to FindAndLoadData. On an error nothing
        /// happens, and since the start flag was already cleared, the gallery stays empty.
        /// </summary>
        private void webClientdownload_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // If the OpenReadCompleted event is occurred without error
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                string content = sr.ReadToEnd();
                sr.Dispose();
                FindAndLoadData(content);
                return;
            }
        }
        private void getTotalFace(string strValue)
        {
            try
            {
                _iGifFaceCount = Convert.ToInt32(strValue);
                if (_iGifFaceCount > 0)
                {
                    GIFFaceNameList.Clear();
                    for (int i = 1; i <= _iGifFaceCount; i++)
                    {
                        GIFFaceNameList.Add("gifface" + i.ToString() + ".jpg");
                        SmallGIFFaceNameList.Add("smallgifface" + i.ToString() + ".jpg");

                        DownloadFace face = new DownloadFace();
                        face._bIsDownload = false;
                        face._iCurrentIndex = i - 1;
                        DownloadFaceList.Add(face);

                    }
                    _bIsStartDownloadThumbnail = true;
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Loads a local photo into PhotoImg, shows the clip frame over it, resets image1 to a
        /// placeholder and restarts the slide-in animation.
        /// </summary>
        private void btnLoad1_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "Image files (*.jpg)|*.jpg;*.jpeg|Image files (*.png)|*.png";
            ofd.FilterIndex = 1;

            if ((bool)ofd.ShowDialog())
            {



                WriteableBitmap wbitmap = null;

                Stream fs = null;

                try
                {
                    fs = ofd.File.OpenRead();
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(fs);
                    // image1_SizeChanged consumes this to rebuild _grid1 once the placeholder is
                    // laid out.
                    _bIsAddYourFace = true;
                    wbitmap = new WriteableBitmap(bi);
                    wbitmap.Invalidate();
                    PhotoImg.Source = wbitmap;
                    // Pixel size of the photo. ComputeRatio divides it by the displayed size when
                    // PhotoImg_SizeChanged fires.
                    _PhotoWidth = wbitmap.PixelWidth;
                    _PhotoHeight = wbitmap.PixelHeight;
                    ClipRectangle.Visibility = System.Windows.Visibility.Visible;
                    canvas1.Width = image1.ActualWidth;
                    canvas1.Height = image1.ActualHeight;
                    canvas1.Children.Clear();
                    YourFileName.Text = ofd.File.Name;
                    // A new photo always needs a fresh crop and auto grid data in step 3.
                    _bIsResetRect = true;
                    _bIsUseAuto = true;
                    BitmapImage bi2 = new BitmapImage();
                    bi2.UriSource = new Uri("Images/back1.png", UriKind.RelativeOrAbsolute);
                    image1.Source = bi2;
                    // Tells timer_Tick to wait before sliding, and to restore the parked frame
                    // position on each tick until PhotoImg_SizeChanged clears this flag.
                    _bIsTimeStart = true;
                    // Stopping first restarts the animation when a photo is loaded while one is
                    // still running.
                    timer.Stop();
                    _bIsAniNow = true;
                    timer.Start();

                    // A new photo counts as uncropped until the frame is moved or resized.
                    _bIsClipImage=false;
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message);
                }
                finally
                {
                    // The file stream is released whether or not decoding succeeded.
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }


        }
        private void _showTimer_Tick(object sender, EventArgs args)
        {
            _showTimer.Stop();
            ToolStack.Visibility = System.Windows.Visibility.Collapsed;
        }
        private void getMonochromeBitmap(WriteableBitmap bitmap)
        {
        }

        private void InitImageEffect(WriteableBitmap bitmap)
        {
        }

        /// <summary>
        /// Loads a local JPEG straight into image2 and clears the grid canvas over it.
        /// </summary>
        private void btnLoad2_Click(object sender, RoutedEventArgs e)
        {

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "Image files (*.jpg)|*.jpg";
            ofd.FilterIndex = 1;

            if ((bool)ofd.ShowDialog())
            {
                Stream fs = null;

                try
                {
                    fs = ofd.File.OpenRead();
                    BitmapImage bi = new BitmapImage();
                    bi.SetSource(fs);
                    image2.Source = bi;
                    canvas2.Width = image2.ActualWidth;
                    canvas2.Height = image2.ActualHeight;
                    canvas2.Children.Clear();
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message);
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Dispose();
                    }
                }
            }

        }

        /// <summary>
        /// Rebuilds _grid1 at the new image size only on the first size change after a photo load,
        /// then clears the flag so later resizes keep the grid points.
        /// </summary>
        private void image1_SizeChanged(object sender, SizeChangedEventArgs e)
        {

            if (_bIsAddYourFace)
            {
                _bIsAddYourFace = false;
                canvas1.Width = e.NewSize.Width;
                canvas1.Height = e.NewSize.Height;
                canvas1.Children.Clear();
                _grid1 = new MorphGrid(canvas1, (int)udGridCount.Value);
                _grid1.Draw();
            }
           
        }

        /// <summary>
        /// The crop math treats ClipImage as sitting 10 px right of and 60 px below the control's
        /// own Canvas.Left and Canvas.Top.
        /// </summary>
        private Circle ClipRectangle = new Circle();
        /// <summary>
        /// Handle code set by Circle_MouseLeftButtonDown; -1 means no resize in progress.
        /// </summary>
        private int _iClipRectangle = -1;
        private Point _iClipRectanglePointDown = new Point();
        private Point _iClipRectanglePointMove = new Point();
        private Point _iClipImagePointDown = new Point();
        private Point _iClipImagePointMove = new Point();
        /// <summary>
        /// Rebuilds _grid2 on every size change of image2, so a new face resets the target grid
        /// points.
        /// </summary>
        private void image2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
           
                canvas2.Width = e.NewSize.Width;
                canvas2.Height = e.NewSize.Height;
                canvas2.Children.Clear();
                _grid2 = new MorphGrid(canvas2, (int)udGridCount.Value);
                _grid2.Draw();
        }

        /// <summary>
        /// Asks for a GIF file, configures a new MorphBuilder from the output controls, and starts
        /// the worker. Source and target are snapshots of image1 and image2 as currently displayed,
        /// so a swap by button6_Click also swaps the morph direction.
        /// </summary>
        private void SaveSource()
        {

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.DefaultExt = ".gif";
            dialog.Filter = "GIF files (*.gif)|*.gif";
            dialog.FilterIndex = 1;
            // The previous in-memory GIF is released before a new run replaces it.
            if (fstemp != null)
            {
                fstemp.Dispose();
                fstemp = null;
            }
            if (dialog.ShowDialog () == true)
            {
                try
                {
                    _mb = new MorphBuilder();
                    // Null when the stored login state is true; otherwise it holds the watermark
                    // loaded by AddLogoBitmap.
                    _mb.logo_bitmap = (Application.Current as App).App_Logobitmap;
                    save_Stream = dialog.OpenFile();
                    _mb.Outstream = save_Stream;
                    _mb.FrameRate = (int)udFrameRate.Value;
                    _mb.FramesBetween = (int)udFramesBetween.Value;
                    _mb.OutputWidth = (int)udWidth.Value;
                    _mb.OutputHeight = (int)udHeight.Value;
                    _mb.BackToOriginal = cbBack.IsChecked.Value;
                    _mb.Source = new WriteableBitmap(image1, null);
                    _mb.Target = new WriteableBitmap(image2, null);

                    _mb.SourceGrid = _grid1;
                    _mb.TargetGrid = _grid2;

                    // Locks step 3 and the Prev button while the worker runs;
                    // bw_RunWorkerCompleted unlocks them after a success.
                    StackProgress.Visibility = System.Windows.Visibility.Visible;
                    Grid3Stack.IsHitTestVisible = false;
                    BtnPrevStep.IsEnabled = false;
                    // Only one morph run can be active at a time.
                    if (!_bw.IsBusy)
                    {
                        tbStatus.Text = (Application.Current as App).strbinding.strProgress;
                        _bw.RunWorkerAsync();
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.Message);
                }
            }
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void btnSignup_Click(object sender, RoutedEventArgs e)
        {
            signup.PopupSignupDialog();
        }



        private void btnGenerate_Click(object sender, RoutedEventArgs e)
        {
            SaveSource();
        }
        /// <summary>
        /// Reads LoginState.txt from isolated storage; OpenOrCreate makes an empty file on first
        /// run. Text longer than 3 characters is parsed as a bool ("True" or "False"). Anything
        /// shorter, including an empty file, counts as logged out. A logged-out state loads the
        /// watermark that MorphBuilder receives as logo_bitmap.
        /// </summary>
        private void DetectionLoginState()
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream isStream;
          
            isStream=new IsolatedStorageFileStream("LoginState.txt",FileMode.OpenOrCreate,isoStore);
                    StreamReader sr = new StreamReader(isStream);
                    string str = sr.ReadToEnd();
                    isStream.Dispose();

                    if (str.Length > 3)
                    {
                        (Application.Current as App).App_LoginState = Convert.ToBoolean(str);
                        if ((Application.Current as App).App_LoginState)
                        {
                            (Application.Current as App).App_Logobitmap = null;
                        }
                        else
                        {
                            AddLogoBitmap();
                        }
                    }
                    else
                    {
                        (Application.Current as App).App_LoginState = false;
                        AddLogoBitmap();
                    }
            }
        }
        /// <summary>
        /// Passed to the upload window together with the final GIF.
        /// </summary>
        public string strUserName = "";
        private string strPassword = "";
        /// <summary>
        /// Reads Data.txt from isolated storage. The user name is the text from index 9 up to the
        /// first ';'. Example: with ';' at index 14 the name is the five characters at 9 to 13.
        /// With no ';' the name is empty.
        /// </summary>
        private void DetectionUserLoginState()
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                IsolatedStorageFileStream isStream;
                isStream = new IsolatedStorageFileStream("Data.txt", FileMode.OpenOrCreate, isoStore);
                StreamReader sr = new StreamReader(isStream);
                string str = sr.ReadToEnd();
                int nPos = str.IndexOf(';') ;
                if (nPos == -1)
                {
                    strUserName = "";
                }
                else
                {
                    strUserName = str.Substring(9, nPos-9);
                }
                isStream.Dispose();
                isStream.Close();
                isoStore.Dispose();
            }
         
        }
        /// <summary>
        /// Codes 48–57 are '0'–'9'. In IsCheckLetter, codes 97–122 are 'a'–'z'.
        /// </summary>
        private bool IsCheckNumber(char char1)
        {
            int nValue = Convert.ToInt32(char1);
            if (nValue >= 48 && nValue <= 57)
            {
                return true;
            }
            return false;
        }
        private bool IsCheckLetter(char char1)
        {
            int nValue = Convert.ToInt32(char1);
            if (nValue >= 97 && nValue <= 122)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Names longer than 20 characters are cut to 20. The name is lowercased, and any character
        /// that is not a digit or a lowercase letter becomes '-', so "My Morph!" becomes
        /// "my-morph-".
        /// </summary>
        private string CheckFinalName(string FinalName)
        {
            string strName = "";
            if (FinalName.Length > 20)
            {
                strName = FinalName.Substring(0, 20).ToLower();
            }
            else
            {
                strName = FinalName.ToLower();
            }
            int n = strName.Length;
            string strResult = "";
            for (int i = 0; i < n; i++)
            {
                char ch = Convert.ToChar(strName.Substring(i, 1));
                if (IsCheckNumber(ch))
                {
                    strResult += strName.Substring(i, 1);
                }
                else if (IsCheckLetter(ch))
                {
                    strResult += strName.Substring(i, 1);
                }
                else
                {
                    strResult += "-";
                }
            }
            return strResult;
        }
        /// <summary>
        /// Also rebuilds _grid1 after a photo load, but leaves _bIsAddYourFace set for
        /// image1_SizeChanged to clear.
        /// </summary>
        private void image1_ImageOpened(object sender, RoutedEventArgs e)
        {
            if (_bIsAddYourFace)
            {
                _grid1 = new MorphGrid(canvas1, (int)udGridCount.Value);
                _grid1.Draw();
            }
        }
        private void image2_ImageOpened(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Only requests cancellation; the outcome is reported in bw_RunWorkerCompleted.
        /// </summary>
        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_bw.WorkerSupportsCancellation)
            {
                _bw.CancelAsync();
            }
        }
        /// <summary>
        /// Runs on the worker thread. Setting e.Cancel from CancellationPending after Process
        /// returns is what makes the completion event report Cancelled.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            _mb.Process(Dispatcher, worker);
            e.Cancel = worker.CancellationPending;
        }
        /// <summary>
        /// On cancel or error it reports status and releases the file. On success it unlocks the
        /// UI, reads the written GIF back into a MemoryStream, closes the file, cleans the chosen
        /// name, and opens the upload window if publishing was checked.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                tbStatus.Text = (Application.Current as App).strbinding.strCanceled;
                save_Stream.Dispose();
                return;
            }
            if (e.Error != null)
            {
                tbStatus.Text = (Application.Current as App).strbinding.strError;
                save_Stream.Dispose();
                MessageBox.Show(e.Error.Message);
                return;
            }
            StackProgress.Visibility = System.Windows.Visibility.Collapsed;
            Grid3Stack.IsHitTestVisible = true;
            BtnPrevStep.IsEnabled = true;
            tbStatus.Text = (Application.Current as App).strbinding.strFinished;

            // Seeks to the start and copies the whole written file, so fstemp holds the GIF after
            // the file stream is closed.
            long nLength = save_Stream.Length;
            byte[] buffer = new byte[nLength];
            save_Stream.Seek(0, SeekOrigin.Begin);
            save_Stream.Read(buffer, 0, (int)nLength);
            fstemp = new MemoryStream(buffer, 0, (int)nLength);
            save_Stream.Dispose();
            save_Stream.Close();
            _mb.Outstream.Close();

            bool bPublish = false;
            if (PublishCheck.IsChecked == true)
            {
                bPublish = true;
            }
            string strFinalName = FinalFileName.Text;
            // The current second of the clock is passed to the upload window with the GIF.
            int nSecond = DateTime.Now.Second;
            strFinalName = CheckFinalName(strFinalName);
            // The cleaned name is written back so the user sees the name actually used.
            FinalFileName.Text = strFinalName;
            // Nothing is uploaded when the GIF is empty or publishing is unchecked.
            if (fstemp != null && fstemp.Length > 0)
            {
                if (bPublish)
                {
                    UploadImageWindow uploadWindow = new UploadImageWindow(nSecond, fstemp, strFinalName, strUserName, strPassword);
                    uploadWindow.Show();
                }
            }
        }
        /// <summary>
        /// Queues the progress bar update on the UI Dispatcher.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                progressProcess.Value = e.ProgressPercentage;
            }));
        }
        private void button1_Click(object sender, RoutedEventArgs e)
        {
        }
        private void canvas1_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void canvas2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void button2_Click(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// Goes back one step unless the page is not enabled, the slide-in is running, step 1 is
        /// current, or a download is in progress.
        /// </summary>
        private void BtnPrevStep_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }

            if (_bIsAniNow)
            {
                return;
            }
            if (iStepIndex == 1 || _bIsNowDownload)
            {
                return;
            }
            if (iMorphIndex != -1)
            {
                iStepIndex -= 1;
                setDisplayGrid();
            }
        }

        /// <summary>
        /// Goes forward one step. Step 1 cannot be left until a full-size face has been downloaded,
        /// and step 2 cannot be left without a photo. Each blocked case shows a message, except an
        /// active download or being on the last step.
        /// </summary>
        private void BtnNextStep_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }

            if (_bIsAniNow)
            {
                return;
            }

            if (iStepIndex == 3 || _wbCurrentFace == null || _bIsNowDownload)
            {
                if (_wbCurrentFace == null)
                {
                    MessageBox.Show((Application.Current as App).strbinding.strBgNotDownload);
                }
                return;
            }
            if (iStepIndex == 2)
            {
                if (PhotoImg.Source == null)
                {
                    MessageBox.Show((Application.Current as App).strbinding.strPhotoNotSel);
                    return;
                }
            }
            if (iMorphIndex != -1)
            {

                iStepIndex += 1;
                setDisplayGrid();
            }
            
        }

        /// <summary>
        /// Shows only the panel for iStepIndex. Step 3 first rebuilds image2 and _grid2 if a new
        /// face arrived, rebuilds the images from the crop if needed, and in auto mode starts
        /// _AutoDataTimer to load built-in grid points 200 ms later. The step buttons are updated
        /// last.
        /// </summary>
        private void setDisplayGrid()
        {
            HideAllGrid();
            Sellabel.Visibility = System.Windows.Visibility.Collapsed;
            LabelList.Visibility = System.Windows.Visibility.Collapsed;
            AllLabel.Visibility = System.Windows.Visibility.Collapsed;
            if (iStepIndex == 1)
            {
                Step1Grid.Visibility = System.Windows.Visibility.Visible;
                Sellabel.Visibility = System.Windows.Visibility.Visible;
                LabelList.Visibility = System.Windows.Visibility.Visible;
                AllLabel.Visibility = System.Windows.Visibility.Visible;
            }
            else if (iStepIndex == 2)
            {
                Step2Grid.Visibility = System.Windows.Visibility.Visible;
             
            }
            else if (iStepIndex == 3)
            {
                if (_bIsChangeFace)
                {
                    loadMorphFace();
                    _bIsChangeFace = false;
                }
                Step3Grid.Visibility = System.Windows.Visibility.Visible;
                RunTwoStep();
                // Cleared after the rebuild so returning to step 3 without touching the crop keeps
                // the images and grid edits.
                _bIsResetRect = false;
                if (_bIsUseAuto)
                {
                    _AutoDataTimer.Start();
                }
            }

            SetBtnState();
        }
        /// <summary>
        /// One-shot: stops itself, locks the grid count, and loads the built-in point set that
        /// matches the Checkbox1 fitting mode. LoadData fills both grids, so _grid1 and _grid2 must
        /// already exist.
        /// </summary>
        private void _AutoDataTimer_Tick(object sender, EventArgs args)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();
            udGridCount.IsEnabled = false;
            string str = "";
            if (Checkbox1.IsChecked == true)
            {
                str = "KeepDataNew.grid";
            }
            else
            {
                str = "Data.grid";
            }

            StreamResourceInfo info = Application.GetResourceStream(new Uri(str, UriKind.RelativeOrAbsolute));
            LoadData(info.Stream);
            info.Stream.Dispose();
            info.Stream.Close();
        }
        
        /// <summary>
        /// Puts the built-in points into _grid1, then _grid2, and redraws them. For each grid the
        /// text holds a line with its cell count, then (count+1)^2 lines "x y", fractions of the
        /// canvas size, row by row from the top left.
        /// </summary>
        private void LoadData(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            foreach (MorphGrid grid in new MorphGrid[] { _grid1, _grid2 })
            {
                int nCount = Convert.ToInt32(sr.ReadLine());
                List<Point> points = new List<Point>();
                // Example: a count of 4 cells per side means 5 x 5 = 25 point lines for that grid.
                for (int i = 0; i < (nCount + 1) * (nCount + 1); i++)
                {
                    // InvariantCulture makes '.' the decimal separator whatever the user's locale.
                    string[] strValues = sr.ReadLine().Split(' ');
                    points.Add(new Point(Convert.ToDouble(strValues[0], System.Globalization.CultureInfo.InvariantCulture), Convert.ToDouble(strValues[1], System.Globalization.CultureInfo.InvariantCulture)));
                }
                grid.SetPoints(nCount, points);
                grid.Draw();
            }
        }

        private void HideAllGrid()
        {
            Step1Grid.Visibility = System.Windows.Visibility.Collapsed;
            Step2Grid.Visibility = System.Windows.Visibility.Collapsed;
            Step3Grid.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Both buttons are shown, then Prev is hidden on step 1 and Next on step 3.
        /// </summary>
        private void SetBtnState()
        {
            DisplayAllbtn();
            if (iStepIndex == 1)
            {
                BtnPrevStep.Visibility = System.Windows.Visibility.Collapsed;
            }
            if (iStepIndex == 3)
            {
                BtnNextStep.Visibility = System.Windows.Visibility.Collapsed;
            }
        }

        private void DisplayAllbtn()
        {
            BtnNextStep.Visibility = System.Windows.Visibility.Visible;
            BtnPrevStep.Visibility = System.Windows.Visibility.Visible;
        }
        /// <summary>
        /// Full-size face chosen in the gallery; null until a download finishes and reset whenever
        /// the face list is rebuilt.
        /// </summary>
        private WriteableBitmap _wbCurrentFace = null;
        /// <summary>
        /// True while any thumbnail page or full-size face is downloading; most gallery and step
        /// handlers return at once while it is set.
        /// </summary>
        private bool _bIsNowDownload = false;
        /// <summary>
        /// Set when a new face arrives, so the next step 3 visit rebuilds image2 and _grid2.
        /// </summary>
        private bool _bIsChangeFace = false;
        /// <summary>
        /// Puts the fitted face into image2 and gives it a fresh grid with the current cell count;
        /// does nothing when no face is loaded.
        /// </summary>
        private void loadMorphFace()
        {
            if (_wbCurrentFace != null)
            {
                image2.Source = right_Style();
                canvas2.Width = image2.ActualWidth;
                canvas2.Height = image2.ActualHeight;
                canvas2.Children.Clear();
                _grid2 = new MorphGrid(canvas2, (int)udGridCount.Value);
                _grid2.Draw();
            }
        }

        /// <summary>
        /// A single click selects a slot and moves the highlight over it. A double click downloads
        /// that face at full size. The first click of a double click arrives with ClickCount 1 and
        /// has already stored the slot.
        /// </summary>
        private void image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }
            if (_bIsNowDownload)
            {
                return;
            }
            if (e.ClickCount == 2)
            {
                if (!_bIsUse)
                {
                    return;
                }

                if (_bIsNowDownload)
                {
                    return;
                }
                if (iMorphIndex != -1)
                {
                    try
                    {
                        // Turns the slot into a whole-list index using the page shown. Example:
                        // slot 3 on page 2 becomes 3 + 15 = 18.
                        iMorphIndex = iMorphIndex + (Convert.ToInt32(CurrentPage.Content.ToString()) - 1) * _iCountEachPage;
                        _bIsNowDownload = true;

                        WebClient c = new WebClient();
                        c.OpenReadAsync(new Uri("http://www.facegallery.example/testing/GifFace/" + GIFFaceNameList[iMorphIndex], UriKind.RelativeOrAbsolute));
                        c.OpenReadCompleted += new OpenReadCompletedEventHandler(web_DownloadFace_OpenReadCompleted);
                        c.DownloadProgressChanged += new DownloadProgressChangedEventHandler(web_DownloadFace_DownloadProgressChanged);

                        AnimationDownload.Visibility = Visibility.Visible;
                        ProgressText.Text = "0%";
                        AnimationScale.Stop();
                        AnimationScale.Begin();
                    }
                    catch
                    {
                        _bIsNowDownload = false;
                        AnimationDownload.Visibility = Visibility.Collapsed;
                        AnimationScale.Stop();
                    }
                    return;
                }
            }
            else
            {
                // Slots form three rows of five, 171 px apart, with tops at 25, 158 and 290.
                // Example: slot 7 is row 2, column 2, so its left margin is -857 + 2*171 = -515.
                iMorphIndex = ImageList.IndexOf((Image)sender);
                if (iMorphIndex != -1)
                {
                    if (iMorphIndex < 5)
                    {
                        ImageRectangle.Margin = new Thickness(-857 + iMorphIndex * 171, 25, 0, 0);
                    }
                    else if (iMorphIndex >= 5 && iMorphIndex < 10)
                    {
                        ImageRectangle.Margin = new Thickness(-857 + (iMorphIndex - 5) * 171, 158, 0, 0);
                    }
                    else
                    {
                        ImageRectangle.Margin = new Thickness(-857 + (iMorphIndex - 10) * 171, 290, 0, 0);
                    }
                    ImageRectangle.Visibility = Visibility.Visible;
                }
            }
        }
        private void image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
           
        }
        private void DownloadStack_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void DownloadStack_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Downloads the selected face at full size. Taking the slot modulo 15 first gives the same
        /// result whether iMorphIndex holds a slot or a whole-list index. Example: 18 on page 2
        /// gives 18 % 15 + 15 = 18.
        /// </summary>
        private void DownloadStack_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }

            if (_bIsNowDownload)
            {
                return;
            }
            if (iMorphIndex != -1)
            {
                try
                {
                    iMorphIndex = iMorphIndex % _iCountEachPage + (Convert.ToInt32(CurrentPage.Content.ToString()) - 1) * _iCountEachPage;
                    _bIsNowDownload = true;

                    WebClient c = new WebClient();
                    c.OpenReadAsync(new Uri("http://www.facegallery.example/testing/GifFace/" + GIFFaceNameList[iMorphIndex], UriKind.RelativeOrAbsolute));
                    c.OpenReadCompleted += new OpenReadCompletedEventHandler(web_DownloadFace_OpenReadCompleted);
                    c.DownloadProgressChanged += new DownloadProgressChangedEventHandler(web_DownloadFace_DownloadProgressChanged);

                    AnimationDownload.Visibility = Visibility.Visible;
                    ProgressText.Text = "0%";
                    AnimationScale.Stop();
                    AnimationScale.Begin();
                }
                catch
                {
                    _bIsNowDownload = false;
                    AnimationDownload.Visibility = Visibility.Collapsed;
                    AnimationScale.Stop();
                }
            }
        }

        private void web_DownloadFace_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs args)
        {
            ProgressText.Text = args.ProgressPercentage.ToString() + "%";
        }
        /// <summary>
        /// Keeps the downloaded face as _wbCurrentFace, also shows it in the clip image, marks it
        /// downloaded so its thumbnail stays at full opacity, and flags step 3 to rebuild image2.
        /// Any error clears the busy state and shows the message.
        /// </summary>
        private void web_DownloadFace_OpenReadCompleted(object sender, OpenReadCompletedEventArgs args)
        {
            if (args.Error == null)
            {
                // load the image from stream
                StreamResourceInfo sri = new StreamResourceInfo(args.Result, null);
                BitmapImage bi = new BitmapImage();
                bi.SetSource(sri.Stream);
                _wbCurrentFace = new WriteableBitmap(bi);
                _wbCurrentFace.Invalidate();
                ClipRectangle.ClipImage.Source = _wbCurrentFace;
                ImageList[iMorphIndex % _iCountEachPage].Opacity = 1.0;
                DownloadFaceList[iMorphIndex]._bIsDownload = true;
                _bIsNowDownload = false;
                sri.Stream.Dispose();
                sri.Stream.Close();
                _bIsChangeFace=true;
                AnimationDownload.Visibility = Visibility.Collapsed;
                AnimationScale.Stop();
            }
            else
            {
                _bIsNowDownload = false;
                AnimationDownload.Visibility = Visibility.Collapsed;
                AnimationScale.Stop();
                MessageBox.Show(args.Error.Message);
            }
        }
        /// <summary>
        /// Startup page text goes to FindTitle. On an error FindTitle never runs, so _bIsUse stays
        /// false and the face list is never requested.
        /// </summary>
        private void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // If the OpenReadCompleted event is occurred without error
            if (e.Error == null)
            {
                StreamReader sr = new StreamReader(e.Result);
                string content = sr.ReadToEnd();
                sr.Dispose();
                FindTitle(content);
                return;
            }

        }
        /// <summary>
        /// Marker found by FindTitle; empty until one is found.
        /// </summary>
        private string _strTitle="";
        /// <summary>
        /// Scans the page text one character at a time and compares the last eight characters
        /// against the marker strings. The first marker found decides _bIsUse, which nearly every
        /// gallery and step handler checks before acting, and decides whether the advert browser
        /// and the Adver window are shown. The scan then stops.
        /// </summary>
        private void FindTitle(string strValue)
        {
            int n=strValue.Length ;
            string str = "";
            _strTitle = "";
            for (int i = 0; i < n; i++)
            {
                str += strValue.Substring(i, 1);
                int nLength = str.Length;
                string strTemp = "";
                if (str.Length > 7)
                {
                    strTemp = str.Substring(nLength - 8, 8);
                }
                if (strTemp == "ALROLOR<")
                {
                    _strTitle = "ALROLOR";
                }
                else if (strTemp == "ALROLOR0")
                {
                    _strTitle = "ALROLOR0";
                }
                else if (strTemp == "ALROLOR1")
                {
                    _strTitle = "ALROLOR1";
                }
                else if (strTemp == "ALROLOR2")
                {
                    _strTitle = "ALROLOR2";
                }
                else if (strTemp == "ALROLOR3")
                {
                    _strTitle = "ALROLOR3";
                }


                // All markers are seven or eight characters long, so a length above 5 means one
                // was found on this character.
                if (_strTitle.Length > 5)
                {
                    if (_strTitle == "ALROLOR")
                    {
                        _bIsUse = true;
                    }
                    else if (_strTitle == "ALROLOR0")
                    {
                        _bIsDisplayAdver = false;
                        _bIsUse = true;
                    }
                    else if (_strTitle == "ALROLOR1")
                    {
                        _bIsUse = true;
                        _bIsDisplayAdver = true;
                    }
                    else if (_strTitle == "ALROLOR2")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;

                    }
                    else if (_strTitle == "ALROLOR3")
                    {
                        _bIsDisplayAdver = true;
                        _bIsUse = true;

                    }
                    else
                    {
                        _bIsUse = false;
                    }
                    if (_bIsDisplayAdver)
                    {
                        // For the two markers that open an Adver window, the browser is left as it
                        // is until adver_Closed shows it.
                        if (_strTitle != "ALROLOR2" && _strTitle != "ALROLOR3")
                        {
                            webBrowser1.Visibility = System.Windows.Visibility.Visible;
                        }
                      }
                    else
                    {
                        webBrowser1.Visibility = System.Windows.Visibility.Collapsed;
                    }

                    if (_strTitle == "ALROLOR2")
                    {
                        Adver page = new Adver();
                        page.Show();
                        page.Closed += new EventHandler(adver_Closed);
                    }

                    if (_strTitle == "ALROLOR3")
                    {
                        Adver page = new Adver();
                        page.Show();
                        // Set after Show, on the window that is already open.
                        page._bForeverNotClose = true;
                        page.Closed += new EventHandler(adver_Closed);
                    }
                    break;
                }
            }

            // Armed whether or not a marker was found, so the face list is always requested once
            // the page text is read.
            _bIsStartReadTotalFace = true;
        }
        /// <summary>
        /// Shows the browser once the advert window closes.
        /// </summary>
        private void adver_Closed(object sender, EventArgs args)
        {
            webBrowser1.Visibility = System.Windows.Visibility.Visible;
        }


        /// <summary>
        /// Starts the whole download chain once the layout is loaded.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            WebClient webClientdownload = new WebClient();
            webClientdownload.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
            string strTrueUrl = "http://www.facegallery.example/myoindex.php?pcode=gifmorph";
            webClientdownload.OpenReadAsync(new Uri(strTrueUrl, UriKind.Absolute));
        }


        /// <summary>
        /// Changing the cell count rebuilds both grids and discards their points. This happens only
        /// in step 3 and only when _grid1 is not in auto mode; _grid1 must exist.
        /// </summary>
        private void udGridCount_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (iStepIndex != 3)
            {
                return;
            }
            if (_grid1.IsAutoDraw)
            {
                return;
            }
            canvas1.Children.Clear();
            _grid1 = new MorphGrid(canvas1, (int)udGridCount.Value);
            _grid1.Draw();

            canvas2.Children.Clear();
            _grid2 = new MorphGrid(canvas2, (int)udGridCount.Value);
            _grid2.Draw();
        }

        /// <summary>
        /// The 15 thumbnail slots, in the order added by the constructor.
        /// </summary>
        private List<Image> ImageList = new List<Image>();

        /// <summary>
        /// Moves back one page. _iFaceIndex points just past the last thumbnail shown, so it steps
        /// back over the current page and one more. Example: page 3 fully loaded leaves 45, and 45
        /// - 30 = 15 reloads page 2. With 38 faces the last page holds 38 % 15 = 8, so 38 - 8 - 15
        /// = 15.
        /// </summary>
        private void btnPrev_Click(object sender, RoutedEventArgs e)
        {

            if (!_bIsUse)
            {
                return;
            }

            if (_bIsStartDownloadThumbnail)
            {
                return;
            }

            if (_bIsNowDownload)
            {
                return;
            }
            HideAllName();
            ImageRectangle.Visibility = System.Windows.Visibility.Collapsed;

            if (_iFaceIndex >= _iGifFaceCount)
            {
                int nValue = _iGifFaceCount % _iCountEachPage;
                if (nValue == 0)
                {
                    _iFaceIndex = _iFaceIndex - (_iCountEachPage * 2);
                }
                else
                {
                    _iFaceIndex = _iFaceIndex - nValue - _iCountEachPage;
                }
            }
            else
            {
                _iFaceIndex = _iFaceIndex - (_iCountEachPage * 2);
            }
            if (_iFaceIndex <= 0)
            {
                // Never goes below the first face.
                _iFaceIndex = 0;
            }
            if (_iFaceIndex <= _iCountEachPage)
            {
                btnPrev.IsEnabled = false;
                btnNext.IsEnabled = true;
            }

            InitPageData();
            InitIndexData();
            // Both buttons end disabled; webClientdownloadthumbnail_OpenReadCompleted enables them
            // when the new page is loaded.
            btnNext.IsEnabled = false;
            btnPrev.IsEnabled = false;
        }
        /// <summary>
        /// If faces remain from _iFaceIndex on, updates the page label, empties all 15 slots and
        /// starts fetching thumbnails from that index.
        /// </summary>
        private void InitPageData()
        {
            if (_iFaceIndex < _iGifFaceCount)
            {
                ComputeCurrentPage();
                for (int i = 0; i < _iCountEachPage; i++)
                {
                    ImageList[i].Source = null;
                }

                _bIsStartDownloadThumbnail = true;
                return;
            }
        }
        /// <summary>
        /// After a full page loads, _iFaceIndex already points at the first face of the next page,
        /// so InitPageData continues from there. At the end of the list it loads nothing.
        /// </summary>
        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }
            if (_bIsStartDownloadThumbnail)
            {
                return;
            }
            if (_bIsNowDownload)
            {
                return;
            }
            HideAllName();
            InitPageData();
            if (_iFaceIndex >= _iGifFaceCount)
            {
                _bIsStopDownloadThumbnail = true;
                btnNext.IsEnabled = false;
            }
            if (_iFaceIndex > _iCountEachPage)
            {
                btnPrev.IsEnabled = true;
            }
            InitIndexData();
            btnNext.IsEnabled = false;
            btnPrev.IsEnabled = false;
        }
        /// <summary>
        /// A page change drops the selection and falls back to slot 0.
        /// </summary>
        private void InitIndexData()
        {
           ImageRectangle.Visibility = System.Windows.Visibility.Collapsed;
            iMorphIndex = 0;
        }

        /// <summary>
        /// Auto mode: both grids become auto-drawn and always take Data.grid, whatever Checkbox1
        /// says. LoadData needs both grids to exist.
        /// </summary>
        private void button3_Click(object sender, RoutedEventArgs e)
        {

            if (_grid1 != null)
            {
                 _grid1.IsAutoDraw = true;
            }
            if (_grid2 != null)
            {
                _grid2.IsAutoDraw = true;
            }

            _bIsUseAuto = true;
            udGridCount.IsEnabled = false;
            StreamResourceInfo info = Application.GetResourceStream(new Uri("Data.grid", UriKind.RelativeOrAbsolute));
            LoadData(info.Stream);
            info.Stream.Dispose();
            info.Stream.Close();
        }

        /// <summary>
        /// Manual mode: enables the grid count, which udGridCount_ValueChanged then honours, and
        /// shows the tips that _showTimer2 hides after 5 s.
        /// </summary>
        private void button4_Click(object sender, RoutedEventArgs e)
        {
            if (_grid1 != null)
            {
                _grid1.IsAutoDraw = false;
            }
            if (_grid2 != null)
            {
                _grid2.IsAutoDraw = false;
            }

            _bIsUseAuto = false;
            udGridCount.IsEnabled = true;
            Tootil1.Visibility = System.Windows.Visibility.Visible;

            Tootil2.Visibility = System.Windows.Visibility.Visible;

            _showTimer2.Stop();
            _showTimer2.Start();
        }

        private void DownloadStack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_bIsNowDownload)
            {
                return;
            }
        }

        /// <summary>
        /// Page label for _iFaceIndex, equal to ceil((index+1)/15). Example: index 0 or 14 gives
        /// page 1, and index 15 gives page 2.
        /// </summary>
        private void ComputeCurrentPage()
        {
            int nPage = (_iFaceIndex + 1) / _iCountEachPage;
            int nCount = (_iFaceIndex+1) % _iCountEachPage;
            if (nCount == 0)
            {
                CurrentPage.Content = nPage.ToString();
                return;
            }

            CurrentPage.Content = (nPage + 1).ToString();
        }

        /// <summary>
        /// Calls ClipRectangle.UpdateData on each layout pass once a photo has been loaded as a
        /// WriteableBitmap.
        /// </summary>
        private void Grid_LayoutUpdated(object sender, EventArgs e)
        {
            if ((PhotoImg.Source) is WriteableBitmap)
            {
                ClipRectangle.UpdateData();
            }
        }

        /// <summary>
        /// Matches the canvas to the displayed photo, sets the display-to-pixel ratios, and parks
        /// the clip frame just left of the photo, 20 px wider and 70 px taller. Example: a 400x300
        /// display gives a 420x370 frame at Left -430, Top -60, moving 8.4 px per tick.
        /// </summary>
        private void PhotoImg_SizeChanged(object sender, SizeChangedEventArgs e)
        {
                PhotoCanvas.Width = e.NewSize.Width;
         PhotoCanvas.Height = e.NewSize.Height;
         ComputeRatio(PhotoCanvas.Width, PhotoCanvas.Height);
         double nWidth = e.NewSize.Width + 20;
         double nHeight = e.NewSize.Height + 70;
                ClipRectWidth = nWidth;
                ClipRectHeight = nHeight;
                anioffsetX = ClipRectWidth / 50;
                ClipRectangle.LayoutRoot.Width = nWidth;
                ClipRectangle.LayoutRoot.Height = nHeight;
                ClipRectangle.SetValue(Canvas.LeftProperty, -1.0 * 10.0 - nWidth);
                ClipRectangle.SetValue(Canvas.TopProperty, -1.0 * 60.0);
                curPosition =  (double)ClipRectangle.GetValue(Canvas.LeftProperty);
                prevPosition = curPosition;
                // The photo has its display size now, so the slide can run without the restore in
                // timer_Tick.
                _bIsTimeStart = false;
        }
        /// <summary>
        /// True from photo load until PhotoImg_SizeChanged fires.
        /// </summary>
        private bool _bIsTimeStart = false;
        private double ClipRectWidth;
        private double ClipRectHeight;
        private int Waittime;
        /// <summary>
        /// Parked start position; SetPosition returns curPosition to it when the slide ends.
        /// </summary>
        private double prevPosition;
        /// <summary>
        /// True while the left button is held on image1, which enables panning the crop.
        /// </summary>
        private bool _bIsResetPos = false;
        /// <summary>
        /// True once the crop differs from the full photo. Panning in image1 is only allowed while
        /// it is set.
        /// </summary>
        private bool _bIsClipImage = false;
        /// <summary>
        /// While _bIsTimeStart is set, ticks do nothing until Waittime reaches 15. After that, each
        /// tick restores the stored frame size and parked position before stepping. Once the flag
        /// clears, each tick just steps.
        /// </summary>
        private void timer_Tick(object sender, EventArgs args)
        {
           
            if (_bIsTimeStart)
            {
                Waittime++;
                if (Waittime < 15)
                {
                    return;
                }
                ClipRectangle.LayoutRoot.Width = ClipRectWidth;
                ClipRectangle.LayoutRoot.Height = ClipRectHeight;
                ClipRectangle.SetValue(Canvas.TopProperty, -1.0 * 60.0);
                ClipRectangle.SetValue(Canvas.LeftProperty, -1.0 * 10.0 - ClipRectWidth);
                SetPosition(sender);
                return;
            }
                SetPosition(sender);
        }
        /// <summary>
        /// Advances the slide by anioffsetX and places the frame 10 px left of curPosition. Once
        /// curPosition reaches 0 it stops the timer, shows the tool hint and rewinds curPosition.
        /// Example: from -430 in 8.4 px steps, tick 52 reaches 6.8, so the frame ends at Left -3.2.
        /// </summary>
        private void SetPosition(object sender)
        {

            curPosition = curPosition + anioffsetX;
            if (curPosition >= 0)
            {
                DispatcherTimer timer = sender as DispatcherTimer;
                timer.Stop();
                _bIsAniNow = false;
                ClipRectangle.SetValue(Canvas.LeftProperty, curPosition - 1 * 10);
                curPosition = prevPosition;
                ToolStack.Visibility = System.Windows.Visibility.Visible;
                _showTimer.Stop();
                _showTimer.Start();
                
            }
            else
            {
                ClipRectangle.SetValue(Canvas.LeftProperty, curPosition - 1 * 10);
            }

        }
        private double _PhotoWidth;
        private double _PhotoHeight;
        private void PhotoImg_ImageOpened(object sender, RoutedEventArgs e)
        {

        }
        private double _RatioX;
        private double _RatioY;
        /// <summary>
        /// Pixels of photo per displayed pixel. Example: a 1600x1200 photo shown at 400x300 gives 4
        /// on both axes.
        /// </summary>
        private void ComputeRatio(double Width, double Height)
        {
            _RatioX = _PhotoWidth / Width;
            _RatioY = _PhotoHeight / Height;
        }
        /// <summary>
        /// Crop origin in photo pixels. getCurrentClipPhoto sets it and getCurrentClipPhoto2 shifts
        /// it while panning.
        /// </summary>
        private double leftOffsetX=0;
        private double leftOffsetY=0;
        private WriteableBitmap _ClipBitmap;
        /// <summary>
        /// Maps the clip image rectangle from canvas units to photo pixels, clamps it to the photo,
        /// and renders that region into a new bitmap. Example: Left 30 with ratio 4 gives a pixel
        /// left of (30+10)*4 = 160, and a 100-wide clip image covers 400 px.
        /// </summary>
        private WriteableBitmap getCurrentClipPhoto()
        {
            Image TempImg = new Image();
            TempImg.Source = PhotoImg.Source as WriteableBitmap;
            TempImg.Width = (PhotoImg.Source as WriteableBitmap).PixelWidth;
            TempImg.Height = (PhotoImg.Source as WriteableBitmap).PixelHeight;
            double left = ((double)ClipRectangle.GetValue(Canvas.LeftProperty) + 10) * _RatioX;
            double top = ((double)ClipRectangle.GetValue(Canvas.TopProperty) + 60) * _RatioY;
            double Width = ClipRectangle.ClipImage.Width * _RatioX;
            double Height = ClipRectangle.ClipImage.Height * _RatioY;

            // Trimmed at the photo's right and bottom edges first, then at the left and top edges.
            if (Width > (PhotoImg.Source as WriteableBitmap).PixelWidth - left)
            {
                Width = (PhotoImg.Source as WriteableBitmap).PixelWidth - left;
            }

            if (Height > (PhotoImg.Source as WriteableBitmap).PixelHeight - top)
            {
                Height = (PhotoImg.Source as WriteableBitmap).PixelHeight - top;
            }
          if (left < 0)
            {
                Width = Width + left;
                left = 0;
            }

            if (top < 0)
            {
                Height = Height + top;
                top = 0;
            }
            // A crop within 5 px of the whole photo on both axes counts as uncropped, which turns
            // off panning.
            if (Math.Abs((PhotoImg.Source as WriteableBitmap).PixelWidth - Width) <= 5 && Math.Abs((PhotoImg.Source as WriteableBitmap).PixelHeight - Height) <= 5)
            {
                _bIsClipImage = false;
            }
            // A crop wholly outside the photo keeps one pixel.
            WriteableBitmap TempBit = new WriteableBitmap((int)Math.Max(Width, 1), (int)Math.Max(Height, 1));

            // Shifting by the negative origin brings the crop region to the bitmap's top left
            // corner.
            TranslateTransform translateTransform2 = new TranslateTransform();
            translateTransform2.X = -left;
            translateTransform2.Y = -top;

            leftOffsetX = left;
            leftOffsetY = top;
            TempBit.Render(TempImg, translateTransform2);
            TempBit.Invalidate();

            return TempBit;
        }

        private void btnLoad22_Click(object sender, RoutedEventArgs e)
        {
            ;
        }
        /// <summary>
        /// Runs only when the crop or fitting mode changed: sets the output height, then fills
        /// image1 from the crop and image2 from the face.
        /// </summary>
        private void RunTwoStep()
        {
            if (_bIsResetRect)
            {
                double Width = 442;
                double Height = 334;
                getOutputRatio(Width, Height);
                image1.Source = getFinalBitmap();

                image2.Source = right_Style(); 
            }
        }
        /// <summary>
        /// Clicking a tip hides both tips and cancels the pending auto-hide.
        /// </summary>
        private void Tootil1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Tootil1.Visibility = System.Windows.Visibility.Collapsed;

            Tootil2.Visibility = System.Windows.Visibility.Collapsed;

            _showTimer2.Stop();
        }
        private void _showTimer2_Tick(object sender, EventArgs args)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            timer.Stop();

            Tootil1.Visibility = System.Windows.Visibility.Collapsed;

            Tootil2.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// With Checkbox1 checked, scales the crop to fit a 442x334 frame, centred, keeping its
        /// aspect ratio. A crop within 0.05 of the frame's aspect is returned unscaled. Example: an
        /// 800x400 crop shrinks a pixel at a time to 442x221 and is placed (334-221)/2 = 56.5 px
        /// down. With the box unchecked the crop is returned as is.
        /// </summary>
        private WriteableBitmap getFinalBitmap()
        {
            double Width = 442;
            double Height = 334;
            double ratio = Width / Height;
            WriteableBitmap _bitmap = getCurrentClipPhoto();
            _ClipBitmap = _bitmap;
            int _width = _bitmap.PixelWidth;
            int _height = _bitmap.PixelHeight;
            double ratio2 = (double)_width / _height;
            if (Checkbox1.IsChecked == true)
            {
                if(Math.Abs(ratio-ratio2)<0.05)
                {
                    return _bitmap;
                }
                int nWidth=(int)Width;
                int nHeight=(int)Height;

                // Too big on either axis: width drops one pixel at a time, with height recomputed
                // from the aspect, until both fit.
                if (_width > nWidth)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -=1;
                        _height =Convert.ToInt32(_width /ratio2);
                    }
                }
                else if (_height > nHeight)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -= 1;
                        _height =Convert.ToInt32( _width /ratio2); 
                    }
                }
                else
                {
                    // Smaller on both axes: width grows until one side reaches the frame, then
                    // backs off one step so both sides stay inside.
                    while (_width < nWidth && _height < nHeight)
                    {
                        _width += 1;
                        _height = Convert.ToInt32(_width / ratio2);
                    }
                    _width -= 1;
                    _height = Convert.ToInt32(_width / ratio2); 
                }

                Image TempElem2 = new Image();
                TempElem2.Stretch = Stretch.Fill;
                TempElem2.Source = _bitmap;
                TempElem2.Width = _width;
                TempElem2.Height = _height;
                // The fitted size is kept for later use in step 3.
                LeftWidth = _width;
                LeftHeight = _height;
                double left = (Width - _width) / 2;
                double top = (Height - _height) / 2;

                if (left < 0)
                {
                    left = 0;
                }
                if (top < 0)
                {
                    top = 0;
                }
                TranslateTransform translateTransform2 = new TranslateTransform();
                translateTransform2.X = left;
                translateTransform2.Y = top;
                // Each call draws onto a fresh 442x334 bitmap; the fitted image is drawn at the
                // centring offset.
                WriteableBitmap TempElem3 = new WriteableBitmap(nWidth, nHeight);
                  TempElem3.Render(TempElem2, translateTransform2);
                  TempElem3.Invalidate();
                  return TempElem3;
              
            }

            else
            {
                return _bitmap;
            }
        }
        private void Checkbox1_Checked(object sender, RoutedEventArgs e)
        {
           
        }

        /// <summary>
        /// A fitting mode change must refit both images on the next step 3 visit.
        /// </summary>
        private void Checkbox1_Click(object sender, RoutedEventArgs e)
        {
            _bIsResetRect = true;
        }
        /// <summary>
        /// Fits the downloaded face into the same 442x334 frame as getFinalBitmap and returns null
        /// when no face is loaded. Unchecked, it returns _wbCurrentFace itself rather than a new
        /// bitmap.
        /// </summary>
        private WriteableBitmap right_Style()
        {
            if (_wbCurrentFace == null)
            {
                return null;
            }
            double Width = 442;
            double Height = 334;
            double ratio = Width / Height;
            WriteableBitmap _bitmap = _wbCurrentFace;
            int _width = _bitmap.PixelWidth;
            int _height = _bitmap.PixelHeight;
            double ratio2 = (double)_width / _height;
            if (Checkbox1.IsChecked == true)
            {
                if (Math.Abs(ratio - ratio2) < 0.05)
                {
                    return _bitmap;
                }
                int nWidth=(int)Width;
                int nHeight=(int)Height;

                if (_width > nWidth)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -=1;
                        _height =Convert.ToInt32(_width /ratio2);
                    }
                }
                else if (_height > nHeight)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -= 1;
                        _height =Convert.ToInt32( _width /ratio2); 
                    }
                }
                else
                {
                    while (_width < nWidth && _height < nHeight)
                    {
                        _width += 1;
                        _height = Convert.ToInt32(_width / ratio2);
                    }
                    _width -= 1;
                    _height = Convert.ToInt32(_width / ratio2); 
                }

                Image TempElem2 = new Image();
                TempElem2.Stretch = Stretch.Fill;
                TempElem2.Source = _bitmap;
                TempElem2.Width = _width;
                TempElem2.Height = _height;
                double left = (Width - _width) / 2;
                double top = (Height - _height) / 2;

                if (left < 0)
                {
                    left = 0;
                }
                if (top < 0)
                {
                    top = 0;
                }
                TranslateTransform translateTransform2 = new TranslateTransform();
                translateTransform2.X = left;
                translateTransform2.Y = top;
                WriteableBitmap TempElem3 = new WriteableBitmap(nWidth, nHeight);
                  TempElem3.Render(TempElem2, translateTransform2);
                  TempElem3.Invalidate();
                  return TempElem3;
              
            }

            else
            {
                return _bitmap;
            }
        }

        private Point p_Down = new Point();
        private Point p_Move = new Point();
        /// <summary>
        /// Starts a pan of the crop inside image1, in image1 coordinates.
        /// </summary>
        private void image1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            p_Down.X = e.GetPosition(image1).X;
            p_Down.Y = e.GetPosition(image1).Y;
            _bIsResetPos = true;
        }

        private void image1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _bIsResetPos = false;
        }
        /// <summary>
        /// Flipped by each swap in button6_Click; panning is off while image1 shows the face.
        /// </summary>
        private bool _bIsAllowMove = true;
        /// <summary>
        /// Pans the crop opposite to the drag and redraws image1. Example: dragging 5 px right
        /// gives -5, moving the crop origin 5 photo pixels left. The delta is applied to photo
        /// pixels without scaling. If the crop becomes too small, image1 keeps its previous
        /// picture.
        /// </summary>
        private void image1_MouseMove(object sender, MouseEventArgs e)
        {
            if (_bIsResetPos)
            {
                if (_bIsClipImage == false)
                {
                    return;
                }
                if (!_bIsAllowMove)
                {
                    return;
                }
                p_Move.X = e.GetPosition(image1).X;
                p_Move.Y = e.GetPosition(image1).Y;

                double tempLeft = -p_Move.X + p_Down.X;
                double tempTop = -p_Move.Y + p_Down.Y;

                p_Down.X = e.GetPosition(image1).X;
                p_Down.Y = e.GetPosition(image1).Y;
                WriteableBitmap _bitmap = getFinalBitmap(tempLeft, tempTop);
                if (_bitmap != null)
                    {
                        image1.Source = _bitmap;
                    }
                  }
         
        }

        /// <summary>
        /// Same fitting as the parameterless getFinalBitmap, but the crop comes from
        /// getCurrentClipPhoto2 with the pan offsets. A null crop gives null.
        /// </summary>
        private WriteableBitmap getFinalBitmap(double curleft, double curtop)
        {
            double Width = 442;
            double Height = 334;
            double ratio = Width / Height;
            WriteableBitmap _bitmap = getCurrentClipPhoto2(curleft, curtop);
            if (_bitmap == null)
            {
                return null;
            }
            _ClipBitmap = _bitmap;
            int _width = _bitmap.PixelWidth;
            int _height = _bitmap.PixelHeight;
            double ratio2 = (double)_width / _height;
            if (Checkbox1.IsChecked == true)
            {
                if (Math.Abs(ratio - ratio2) < 0.05)
                {
                    return _bitmap;
                }
                int nWidth = (int)Width;
                int nHeight = (int)Height;

                if (_width > nWidth)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -= 1;
                        _height = Convert.ToInt32(_width / ratio2);
                    }
                }
                else if (_height > nHeight)
                {
                    while (_width > nWidth || _height > nHeight)
                    {
                        _width -= 1;
                        _height = Convert.ToInt32(_width / ratio2);
                    }
                }
                else
                {
                    while (_width < nWidth && _height < nHeight)
                    {
                        _width += 1;
                        _height = Convert.ToInt32(_width / ratio2);
                    }
                    _width -= 1;
                    _height = Convert.ToInt32(_width / ratio2);
                }

                Image TempElem2 = new Image();
                TempElem2.Stretch = Stretch.Fill;
                TempElem2.Source = _bitmap;
                TempElem2.Width = _width;
                TempElem2.Height = _height;
                LeftWidth = _width;
                LeftHeight = _height;
                double left = (Width - _width) / 2;
                double top = (Height - _height) / 2;

                if (left < 0)
                {
                    left = 0;
                }
                if (top < 0)
                {
                    top = 0;
                }
                TranslateTransform translateTransform2 = new TranslateTransform();
                translateTransform2.X = left;
                translateTransform2.Y = top;
                WriteableBitmap TempElem3 = new WriteableBitmap(nWidth, nHeight);
                TempElem3.Render(TempElem2, translateTransform2);
                TempElem3.Invalidate();
                return TempElem3;

            }

            else
            {
                return _bitmap;
            }
        }

        private WriteableBitmap getCurrentClipPhoto(double curleft, double curtop)
        {
            double Width = 442;
            double Height = 334;
            if (Checkbox1.IsChecked == true)
            {
              
                Image TempElem3 = new Image();
                TempElem3.Stretch = Stretch.Fill;
                WriteableBitmap _bitmap = getCurrentClipPhoto2(curleft, curtop);
                TempElem3.Source = _bitmap;
                TempElem3.Width = _bitmap.PixelWidth;
                TempElem3.Height = _bitmap.PixelHeight;
             
                double left = (Width - LeftWidth) / 2;
                double top = (Height - LeftHeight) / 2;

                if (left < 0)
                {
                    left = 0;
                }
                if (top < 0)
                {
                    top = 0;
                }
                TranslateTransform translateTransform3 = new TranslateTransform();
                translateTransform3.X = left;
                translateTransform3.Y = top;
                WriteableBitmap TempElem4 = new WriteableBitmap((int)Width, (int)Height);
                TempElem4.Render(TempElem3, translateTransform3);
                TempElem4.Invalidate();
                return TempElem4;

            }

            else
            {
                return getCurrentClipPhoto2(curleft, curtop);
            }
        }

        /// <summary>
        /// Shifts the stored crop origin by the pan delta and renders the crop at that origin,
        /// sized from the clip image and ratios. The result is clamped to the photo like
        /// getCurrentClipPhoto. It returns null when either side is 1 px or less or rendering
        /// throws. The clamped origin is stored only when a bitmap is produced.
        /// </summary>
        private WriteableBitmap getCurrentClipPhoto2(double curleft, double curtop)
        {
            Image TempImg = new Image();
            TempImg.Source = PhotoImg.Source as WriteableBitmap;
            TempImg.Width = (PhotoImg.Source as WriteableBitmap).PixelWidth;
            TempImg.Height = (PhotoImg.Source as WriteableBitmap).PixelHeight;
            leftOffsetX = leftOffsetX + curleft;
            leftOffsetY = leftOffsetY + curtop;
            double left = leftOffsetX;
            double top = leftOffsetY;
          
            double Width = ClipRectangle.ClipImage.Width * _RatioX;
            double Height = ClipRectangle.ClipImage.Height * _RatioY;

            if (Width > (PhotoImg.Source as WriteableBitmap).PixelWidth - left)
            {
                Width = (PhotoImg.Source as WriteableBitmap).PixelWidth - left;
            }

            if (Height > (PhotoImg.Source as WriteableBitmap).PixelHeight - top)
            {
                Height = (PhotoImg.Source as WriteableBitmap).PixelHeight - top;
            }
            if (left < 0)
            {
                Width = Width + left;
                left = 0;
            }

            if (top < 0)
            {
                Height = Height + top;
                top = 0;
            }
            if (Math.Abs((PhotoImg.Source as WriteableBitmap).PixelWidth - Width) <= 5 && Math.Abs((PhotoImg.Source as WriteableBitmap).PixelHeight - Height) <= 5)
            {
                _bIsClipImage = false;
            }
            WriteableBitmap TempBit = null;
            if (Width > 1 && Height > 1)
            {
                try
                {
                    TempBit = new WriteableBitmap((int)Width, (int)Height);
                    TranslateTransform translateTransform = new TranslateTransform();
                    translateTransform.X = -left;
                    translateTransform.Y = -top;
                    leftOffsetX = left;
                    leftOffsetY = top;
                    TempBit.Render(TempImg, translateTransform);
                    TempBit.Invalidate();
                }
                catch
                {
                }
            }
    
         return TempBit;
        }
        private WriteableBitmap getCurrentMoveBitmap(double curleft, double curtop)
        {
            Image TempImg = new Image();
            TempImg.Source = PhotoImg.Source as WriteableBitmap;
            TempImg.Width = (PhotoImg.Source as WriteableBitmap).PixelWidth;
            TempImg.Height = (PhotoImg.Source as WriteableBitmap).PixelHeight;
          
            leftOffsetX = leftOffsetX + curleft;
            leftOffsetY = leftOffsetY + curtop;
   
            WriteableBitmap TempBit = new WriteableBitmap((int)LeftWidth, (int)LeftHeight);
            TranslateTransform translateTransform = new TranslateTransform();
            translateTransform.X = -leftOffsetX;
            translateTransform.Y = -leftOffsetY;
        
            TempBit.Render(TempImg, translateTransform);
            TempBit.Invalidate();
    
         return TempBit;
        }

        /// <summary>
        /// Releasing over the grid canvas also ends a pan.
        /// </summary>
        private void canvas1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _bIsResetPos = false;
        }

        private void canvas1_MouseLeave(object sender, MouseEventArgs e)
        {
        }


        /// <summary>
        /// Swaps the pictures in image1 and image2 without swapping their grids. Since SaveSource
        /// snapshots both images, this reverses the morph direction. Each press also toggles
        /// whether image1 can be panned.
        /// </summary>
        private void button6_Click(object sender, RoutedEventArgs e)
        {
            WriteableBitmap _bitmap1 = image1.Source as WriteableBitmap;
            WriteableBitmap _bitmap2 = image2.Source as WriteableBitmap;
            image1.Source =_bitmap2;
            image2.Source = _bitmap1;

            if (_bIsAllowMove)
            {
                _bIsAllowMove = false;
              
                return;
            }
            _bIsAllowMove = true;



        }


        /// <summary>
        /// Letter filter: moves the 13 px highlight to the clicked label (50 + 25 px per label) and
        /// loads faces starting with its first character. Paging stays disabled until the filtered
        /// page loads.
        /// </summary>
        private void Label_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (!_bIsUse)
            {
                return;
            }

            if (_bIsNowDownload)
            {
                return;
            }

            int n = LabelList.Children.Count;
            SelRectangle.Width = 13;
            for (int i = 0; i < n; i++)
            {
                if (LabelList.Children[i] ==sender as Label)
                {
                    SelRectangle.Margin = new Thickness(50 + i * 25, 0, 0, 0);
                    btnNext.IsEnabled = false;
                    btnPrev.IsEnabled = false;
                    getIndexImage(Convert.ToChar((LabelList.Children[i] as Label).Content.ToString()));
                    return;
                }
            

            }

           

        }
        /// <summary>
        /// Uppercase codes 65 to 90 choose one of four buckets, and only names in that bucket
        /// starting with the character are kept. Example: 'K' (75) scans the H to N bucket. An
        /// empty bucket changes nothing. Other characters do nothing.
        /// </summary>
        private void getIndexImage(char _char)
        {
            int nChar = Convert.ToInt32(_char);
            if (nChar >= 65 && nChar <= 71)
            {
               int n=  facenameclass.AGNameList.Count;
               if (n == 0)
               {
                   return;
               }
               CurrentFaceNameList.Clear();
                for (int i=0;i< n; i++)
            {
                char k = Convert.ToChar(facenameclass.AGNameList[i].Substring(0,1));
                if (k == _char)
                {
                    CurrentFaceNameList.Add(facenameclass.AGNameList[i]);
                }
            }
                ResetData();
               
               return;
          
            }

            if (nChar >= 72 && nChar <= 78)
            {
                int n = facenameclass.HNNameList.Count;
                if (n == 0)
                {
                    return;
                }
                CurrentFaceNameList.Clear();
                for (int i = 0; i < n; i++)
                {
                    char k = Convert.ToChar(facenameclass.HNNameList[i].Substring(0, 1));
                    if (k == _char)
                    {
                        CurrentFaceNameList.Add(facenameclass.HNNameList[i]);
                    }
                }
                ResetData();

                return;

            }

            if (nChar >= 79 && nChar <= 84)
            {
                int n = facenameclass.OTNameList.Count;
                if (n == 0)
                {
                    return;
                }
                CurrentFaceNameList.Clear();
                for (int i = 0; i < n; i++)
                {
                    char k = Convert.ToChar(facenameclass.OTNameList[i].Substring(0, 1));
                    if (k == _char)
                    {
                        CurrentFaceNameList.Add(facenameclass.OTNameList[i]);
                    }
                }
                ResetData();

                return;

            }
            if (nChar >= 85 && nChar <= 90)
            {
                int n = facenameclass.UZNameList.Count;
                if (n == 0)
                {
                    return;
                }
                CurrentFaceNameList.Clear();
                for (int i = 0; i < n; i++)
                {
                    char k = Convert.ToChar(facenameclass.UZNameList[i].Substring(0, 1));
                    if (k == _char)
                    {
                        CurrentFaceNameList.Add(facenameclass.UZNameList[i]);
                    }
                }
                ResetData();

                return;

            }
        }
        /// <summary>
        /// Makes CurrentFaceNameList the gallery: both name lists get the same names, slots are
        /// emptied, the chosen face is dropped, and thumbnail loading restarts from index 0. If no
        /// name matched, the count becomes 0 and nothing is downloaded.
        /// </summary>
        private void ResetData()
        {
            _iFaceIndex = 0;
            _iGifFaceCount = CurrentFaceNameList.Count;
            if (_iGifFaceCount == 0)
            {
                return;
            }
           GIFFaceNameList.Clear();
           SmallGIFFaceNameList.Clear();
           DownloadFaceList.Clear();
            HideAllName();
            for (int i = 0; i < _iGifFaceCount; i++)
            {
                GIFFaceNameList.Add(CurrentFaceNameList[i]);
                SmallGIFFaceNameList.Add(CurrentFaceNameList[i]);
                DownloadFace face = new DownloadFace();
                face._bIsDownload = false;
                face._iCurrentIndex = i;
                DownloadFaceList.Add(face);
            }

            for (int i = 0; i < _iCountEachPage; i++)
            {
                ImageList[i].Source = null;
            }
            // Dropping the face means step 1 must download one again before Next works.
            _wbCurrentFace = null;
            ComputeCurrentPage();
            ImageRectangle.Visibility = System.Windows.Visibility.Collapsed;
           
                _bIsStartDownloadThumbnail = true;
           
        }
        /// <summary>
        /// Number of faces in the current gallery; -1 until the first list is loaded.
        /// </summary>
        private int _iGifFaceCount = -1;
        /// <summary>
        /// Splits the list text at each '\n'. The first character's code picks the bucket. The name
        /// is the line minus its last two characters (the newline and the character before it, a
        /// '\r' with CRLF endings) plus ".jpg". Example: "Ab-cd\r\n" becomes "Ab-cd.jpg". Text
        /// after the last '\n' is ignored. The full list is then shown.
        /// </summary>
        private void FindAndLoadData(string strData)
        {
            int n = strData.Length;
            string str = "";
            for (int i = 0; i < n; i++)
            {
                str += strData.Substring(i, 1);
                if (str.Length > 0)
                {
                    string strTest = str.Substring(str.Length - 1, 1);
                    if (strTest == "\n")
                    {
                        char ch1 = Convert.ToChar(str.Substring(0, 1));
                        int nData = Convert.ToInt32(ch1);
                        string strFaceName = str.Substring(0, str.Length -2)+ ".jpg";
                        AddFaceName(nData, strFaceName);
                        str = "";
                    }
                }
            }
            ResetAllData();
            _bIsStartReadTotalFace = false;
            _bIsStartDownloadThumbnail = true; 
        }
        /// <summary>
        /// Buckets by character code: A to G, H to N, O to T, U to Z. Any other first character
        /// drops the name.
        /// </summary>
        private void AddFaceName(int iValue,string strValue)
        {
            if (iValue >= 65 && iValue <= 71)
            {
                facenameclass.AGNameList.Add(strValue);
                return;
            }

            if (iValue >= 72 && iValue <= 78)
            {
                facenameclass.HNNameList.Add(strValue);
                return;
            }
            if (iValue >= 79 && iValue <= 84)
            {
                facenameclass.OTNameList.Add(strValue);
                return;
            }
            if (iValue >= 85 && iValue <= 90)
            {
                facenameclass.UZNameList.Add(strValue);
                return;
            }
        }
        private List<string> FaceNameList = new List<string>();
        /// <summary>
        /// Drops the last four characters (".jpg") and turns dashes into spaces. Example:
        /// "ab-cd.jpg" becomes "ab cd".
        /// </summary>
        private string ConvertString(string strValue)
        {
            string strValue2 = "";
            int n=  strValue.Length;
            strValue2 = strValue.Replace('-', ' ');
            return strValue2.Substring(0, n - 4);
        }
        private bool _bDetectionLoginState = true;
        private void HideAllName()
        {
            int n = LabelContentList.Children.Count;
            for (int j = 0; j < n; j++)
            {
                (LabelContentList.Children[j] as Label).Visibility = System.Windows.Visibility.Collapsed;
            }
                btnNext.IsEnabled = false ;
                btnPrev.IsEnabled = false ;

        }

        /// <summary>
        /// Names matching the current letter filter.
        /// </summary>
        private List<string> CurrentFaceNameList = new List<string>();
        /// <summary>
        /// Slots per page; equals the 15 images in ImageList.
        /// </summary>
        private int _iCountEachPage = 15;
        /// <summary>
        /// "All" filter: widens the highlight over the All label and shows every face.
        /// </summary>
        private void AllLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!_bIsUse)
            {
                return;
            }

            if (_bIsNowDownload)
            {
                return;
            }

            SelRectangle.Width = 37;
            SelRectangle.Margin = new Thickness(5, 0, 0, 0);
            btnNext.IsEnabled = false;
            btnPrev.IsEnabled = false;
            ResetAllData();
        }
        /// <summary>
        /// Whole-list index of the next thumbnail to fetch. After a page finishes it points at the
        /// first face of the next page.
        /// </summary>
        private int _iFaceIndex=0;
        /// <summary>
        /// Joins the four buckets in order A to G, H to N, O to T, U to Z. Starting the count at -1
        /// and adding 1 at the end makes it equal the total. Example: buckets of 3, 0, 2 and 1 give
        /// -1+3+0+2+1+1 = 6. If all buckets are empty the count stays -1, so no download starts.
        /// </summary>
        private void ResetAllData()
        {
            _iFaceIndex = 0;
            _iGifFaceCount = -1;
            int nCount = 0;

             nCount = facenameclass.AGNameList.Count;
             _iGifFaceCount += nCount;
             if (nCount + facenameclass.HNNameList.Count + facenameclass.OTNameList.Count + facenameclass.UZNameList.Count == 0)
             {
                 return;
             }
             GIFFaceNameList.Clear();
             SmallGIFFaceNameList.Clear();
             DownloadFaceList.Clear();
            HideAllName();
             for (int i = 0; i < nCount; i++)
             {
                 string str = facenameclass.AGNameList[i];
                 GIFFaceNameList.Add(str);
                 SmallGIFFaceNameList.Add(str);
                 DownloadFace face = new DownloadFace();
                 face._bIsDownload = false;
                 face._iCurrentIndex = i;
                 DownloadFaceList.Add(face);
             }
                 nCount = facenameclass.HNNameList.Count;
                 _iGifFaceCount += nCount;
                 for (int i = 0; i < nCount; i++)
                 {
                     string str = facenameclass.HNNameList[i];
                     GIFFaceNameList.Add(str);
                     SmallGIFFaceNameList.Add(str);

                     DownloadFace face = new DownloadFace();
                     face._bIsDownload = false;
                     face._iCurrentIndex = i;
                     DownloadFaceList.Add(face);
                 }
                 nCount = facenameclass.OTNameList.Count;
                 _iGifFaceCount += nCount;
                 for (int i = 0; i < nCount; i++)
                 {
                     string str = facenameclass.OTNameList[i];
                     GIFFaceNameList.Add(str);
                     SmallGIFFaceNameList.Add(str);
                     DownloadFace face = new DownloadFace();
                     face._bIsDownload = false;
                     face._iCurrentIndex = i;
                     DownloadFaceList.Add(face);
                 }

                 nCount = facenameclass.UZNameList.Count;
                 _iGifFaceCount += nCount;
                 for (int i = 0; i < nCount; i++)
                 {
                     string str = facenameclass.UZNameList[i];
                     GIFFaceNameList.Add(str);
                     SmallGIFFaceNameList.Add(str);

                     DownloadFace face = new DownloadFace();
                     face._bIsDownload = false;
                     face._iCurrentIndex = i;
                     DownloadFaceList.Add(face);
                 }
             _iGifFaceCount += 1;
             for (int i = 0; i < _iCountEachPage; i++)
             {
                 ImageList[i].Source = null;
             }
             _wbCurrentFace = null;
             ComputeCurrentPage();
             ImageRectangle.Visibility = System.Windows.Visibility.Collapsed;
  
                 _bIsStartDownloadThumbnail = true;

        }
        /// <summary>
        /// Sets the output height from a 320-pixel reference divided by the aspect ratio. Checked,
        /// this is the frame's 442/334, giving about 241.8. Unchecked, it uses the face's aspect,
        /// so a 500x400 face gives 256, and a downloaded face must exist.
        /// </summary>
        private void getOutputRatio(double Width,double Height)
        {
            if (Checkbox1.IsChecked == true)
            {
                double ratio = Width / Height;
                        udHeight.Value = 320 / ratio;
            }
            else
            {
                double _width=0;
                double _height=0;
                _width= _wbCurrentFace.PixelWidth;
                _height = _wbCurrentFace.PixelHeight;

                double ratio = _width / _height;
                    udHeight.Value = 320 / ratio;
            }
        }

        /// <summary>
        /// Shows the hover tip at the pointer with text for the hovered button. For the sign-up
        /// button the tip moves 20 px down and to the left by 6 px per character if longer than 30,
        /// else 10 px per character. Example: 40 characters shift it 240 px.
        /// </summary>
        private void button_MouseEnter(object sender, MouseEventArgs e)
        {
            Tooltip.Visibility = System.Windows.Visibility.Visible;
            Tooltip.Margin = new Thickness(e.GetPosition(null).X, e.GetPosition(null).Y, 0, 0);
            if (sender == button3)
            {
                Tooltip2.Content = (Application.Current as App).strbinding.strAutoMode;
                return;
            }
            if (sender == button4)
            {
                Tooltip2.Content = (Application.Current as App).strbinding.strManualMode;
                return;
            }
            if (sender == button6)
            {
                Tooltip2.Content = (Application.Current as App).strbinding.strExchange;
                return;
            }
            if (sender == btnGenerate)
            {
                Tooltip2.Content = (Application.Current as App).strbinding.strGenerate;
                return;
            }

            if (sender == btnSignup)
            {
                string text=(Application.Current as App).strbinding.strSignUp;
                Tooltip2.Content = text;
                int n = text.Length;
                if (n > 30)
                {
                    
                    Tooltip.Margin = new Thickness(e.GetPosition(null).X-n*6, e.GetPosition(null).Y+20, 0, 0);
                     
                }
                else
                {

                    Tooltip.Margin = new Thickness(e.GetPosition(null).X-n*10, e.GetPosition(null).Y+20, 0, 0);

                }
                 
            }
        }

        private void button_MouseLeave(object sender, MouseEventArgs e)
        {
            Tooltip.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// Loads the watermark once and keeps it on the App; the 1x1 bitmap is replaced by the
        /// image that SetSource decodes.
        /// </summary>
        private  void AddLogoBitmap()
        {
            if ((Application.Current as App).App_Logobitmap == null)
            {
                StreamResourceInfo sri = Application.GetResourceStream(new Uri("logo/watermark2.png", UriKind.RelativeOrAbsolute));
                (Application.Current as App).App_Logobitmap = new WriteableBitmap(1, 1);
                (Application.Current as App).App_Logobitmap.SetSource(sri.Stream);
                (Application.Current as App).App_Logobitmap.Invalidate();
                sri.Stream.Dispose();
                sri.Stream.Close();
                sri = null;
            }
        }

        /// <summary>
        /// Download state for one face, held in DownloadFaceList.
        /// </summary>
        private class DownloadFace
        {
            public int _iCurrentIndex;
            public bool _bIsDownload;
        }

        /// <summary>
        /// Face names grouped by the first-letter ranges used by AddFaceName and getIndexImage.
        /// </summary>
        private class FaceNameClass
        {
            public List<string> AGNameList = new List<string>();
            public List<string> HNNameList = new List<string>();
            public List<string> OTNameList = new List<string>();
            public List<string> UZNameList = new List<string>();
        }
        
   }
    }
