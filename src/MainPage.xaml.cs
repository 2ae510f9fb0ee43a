/*
 * Runs a Windows Phone camera page that shows a live viewfinder and takes photos by hardware
 * shutter key, on-screen button, tap to focus, countdown, burst, or when a face tracker finds a
 * face in the preview. The PhotoCamera in cam raises its events on non-UI threads, so handlers
 * push control changes through the dispatcher. Each shot is named in CapturePhoto and written to
 * isolated storage twice under that shared name, as a full image and as a thumbnail. Bursts and
 * countdowns chain further captures from cam_CaptureCompleted and tmr_Tick, while face tracking
 * runs on its own thread that pauses on a ManualResetEvent after each frame until the UI decides
 * whether to go on. The flags pumpARGBFrames, quilkShut and timerShut are the shared state these
 * modes check, and updateButtonOn clears all three to end any of them; resolution, flash and
 * camera type survive navigation through page State, and picker choices persist in
 * IsolatedStorageSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Diagnostics;
using System.Windows.Threading;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media.Imaging;
using Microsoft.FaceSdk.Tracker;
using Microsoft.FaceSdk.Image;
using Microsoft.FaceSdk.Common;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Devices;
using System.Windows.Resources;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using System.Windows.Navigation;
using System.ComponentModel;


namespace CameraEnhanced
{
    public partial class MainPage : PhoneApplicationPage
    {

        /// <summary>
        /// Face tracker fed one grayscale preview frame per loop of PumpARGBFrames; the rectangle
        /// it returns has IsEmpty set when no face was found.
        /// </summary>
        private MOTFaceTracker tracker = new MOTFaceTracker();//面部识别
        /// <summary>
        /// Background thread running PumpARGBFrames; FaceShutter_Clicked reuses it while it is
        /// still alive instead of starting another one.
        /// </summary>
        Thread ARGBFramesThread;
        /// <summary>
        /// Keeps the tracking loop going. It is written from the UI thread, camera callbacks and
        /// the tracking thread, and clearing it ends the loop the next time the thread tests it.
        /// </summary>
        private bool pumpARGBFrames = false;
        /// <summary>
        /// Gates each tracking frame. It starts signalled; the tracking thread resets it after
        /// every frame and waits on it, and only a Set from the UI side (no face found, or tracking
        /// restarted) lets the next frame through.
        /// </summary>
        static ManualResetEvent pauseFramesEvent = new ManualResetEvent(true);

        MediaLibrary library = new MediaLibrary();
        /// <summary>
        /// When false, playSound plays nothing, which silences both the shutter sound and the
        /// countdown beeps.
        /// </summary>
        private bool speaker = true;//快门音效
        /// <summary>
        /// Shots already completed in the current burst; cam_CaptureCompleted increments it, and it
        /// goes back to 0 when the burst ends.
        /// </summary>
        private int savedCounter = 0;//保存计数器
        /// <summary>
        /// Shots per burst, taken from the "lianpaiNumber" setting, or 10 when none is saved.
        /// </summary>
        private int quilckShutCounter = 0;//连拍数量
        /// <summary>
        /// Seconds between burst shots, from the "quilckShutIntertime" setting; 0 means each shot
        /// starts as soon as the previous one completes.
        /// </summary>
        private int quilckShutIntertime = 0;//连拍间隔
        /// <summary>
        /// Status text shown after a flash button press; it changes only when the flash mode
        /// actually changes.
        /// </summary>
        private string currentFlashMode;//闪光灯
        SoundEffect _cameraShutterSound;
        /// <summary>
        /// False while a shot or a shooting mode is in progress; the bottom menu and the swipe
        /// gestures ignore input until updateButtonOn sets it back.
        /// </summary>
        private bool isShuterFuntion = true;
        /// <summary>
        /// Position in cam.AvailableResolutions of the chosen resolution; it is saved to page State
        /// when navigating away.
        /// </summary>
        int currentResIndex = 0;//像素
        IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// The camera in use. OpenCamera disposes it and replaces it with a new instance whenever
        /// the page is navigated to or the camera side changes.
        /// </summary>
        private PhotoCamera cam = new Microsoft.Devices.PhotoCamera();
        /// <summary>
        /// True during a burst; cam_CaptureCompleted chains the next shot only while it stays set.
        /// </summary>
        private bool quilkShut = false;//连拍
        /// <summary>
        /// Set by yanshiPai when a countdown starts; it is also one of the flags that make
        /// OnBackKeyPress cancel shooting instead of leaving.
        /// </summary>
        private bool timerShut = false;//定时拍
        /// <summary>
        /// Camera side used by the next OpenCamera; it is set from page State on arrival or by the
        /// front/rear button.
        /// </summary>
        private CameraType cameraType;
        /// <summary>
        /// Indeterminate indicator attached to the system tray, which the page keeps hidden except
        /// while navigating away.
        /// </summary>
        private ProgressIndicator prog;

        public MainPage()
        {

            // Fills the four pickers with their choices from Tools and puts the bottom menu at its
            // middle stop; the camera itself is opened only in OnNavigatedTo.
            InitializeComponent();
            yanshitime.ItemsSource = Tools.getYanshiTimes();
            lianpaiNumbers.ItemsSource = Tools.getLianPaiNumbers();
            lianpaitimer.ItemsSource = Tools.getLianPaiInterTimes();
            faceyanshiTime.ItemsSource = Tools.getFaceYanshiTimes();
            initCanves();
            Loaded += new RoutedEventHandler(MainPage_Loaded);
            SystemTray.SetIsVisible(this, false);
            SystemTray.SetOpacity(this, 1);
            prog = new ProgressIndicator();
            prog.IsVisible = true;
            prog.Text = "请稍等";
            prog.IsIndeterminate = true;
            SystemTray.SetProgressIndicator(this, prog);
        }
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Empties the back stack each time the page loads, so back pressed on this page leaves
            // the app instead of returning to an earlier page.
            int backStackCount = NavigationService.BackStack.Count();

            while (backStackCount-- > 0)
            {
                NavigationService.RemoveBackEntry();
            }
        }
        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            // The system tray, and with it the progress indicator, is shown while leaving. Camera
            // settings are saved to State unless this is a back navigation, and the camera is
            // released in every case.
            SystemTray.SetIsVisible(this, true);
            if (e.NavigationMode != NavigationMode.Back)
            {
                // Errors are swallowed, so navigation goes on even when the camera can no longer
                // be read.
                try
                {
                    State["Resolution"] = currentResIndex;
                    State["FlashMode"] = cam.FlashMode;
                    State["CameraType"] = cam.CameraType;
                }
                catch
                {

                }


            }
            CloseCamera();
        }

        private void CloseCamera()
        {
            // Disposes cam and detaches every handler OpenCamera attached. This includes the
            // static hardware shutter events, which otherwise keep a reference to this page and
            // call into it.
            if (cam != null)
            {
                // Dispose camera to minimze power consumption and to expedite shutdown.
                cam.Dispose();

                //Camera event handlers
                cam.Initialized -= cam_Initialized;
                cam.CaptureCompleted -= cam_CaptureCompleted;
                cam.CaptureImageAvailable -= cam_CaptureImageAvailable;
                cam.CaptureThumbnailAvailable -= cam_CaptureThumbnailAvailable;
                cam.AutoFocusCompleted -= cam_AutoFocusCompleted;

                // Remove event handler for displaying focus brackets.
                viewfinderCanvas.Tap -= focus_Tapped;

                // Unregister event handlers for the hardware buttons.
                CameraButtons.ShutterKeyHalfPressed -= OnButtonHalfPress;
                CameraButtons.ShutterKeyPressed -= OnButtonFullPress;
                CameraButtons.ShutterKeyReleased -= OnButtonRelease;

            }
        }
        /// <summary>
        /// 导航至
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The front/rear switch is shown only when the phone has a front camera.
            if (Camera.IsCameraTypeSupported(CameraType.FrontFacing))
            {
                FrontCamButton.Visibility = Visibility.Visible;
            }
            else {
                FrontCamButton.Visibility = Visibility.Collapsed;
            }
            // A missing or mistyped "CameraType" entry throws, and the primary camera is used
            // instead.
            if (State.Count > 0)
            {
                try
                {
                    cameraType = (CameraType)State["CameraType"];
                }
                catch
                {
                    cameraType = CameraType.Primary;
                }
            }
            else {
                cameraType = CameraType.Primary;
            }
            // Initialization finishes asynchronously in cam_Initialized, which then applies
            // resolution and flash.
            OpenCamera();
            SystemTray.SetIsVisible(this, false);
        }

        /// <summary>
        /// 打开相机
        /// </summary>
        private void OpenCamera()
        {
            // The branch runs when either camera side exists, even if cameraType names the side
            // that is absent.
            if ((Camera.IsCameraTypeSupported(CameraType.Primary) || Camera.IsCameraTypeSupported(CameraType.FrontFacing)) == true)
            {

                // Create an instance of a PhotoCamera object. The one it replaces, also the page's
                // first, is released.
                cam.Dispose();
                cam = new PhotoCamera(cameraType);
                // Each handler attached here is detached in CloseCamera. The two lists must stay
                // matched, or a reopen adds a second subscription and the handler runs twice.
                cam.Initialized += cam_Initialized;
                cam.CaptureCompleted += cam_CaptureCompleted;
                cam.CaptureImageAvailable += cam_CaptureImageAvailable;
                cam.CaptureThumbnailAvailable += cam_CaptureThumbnailAvailable;
                cam.AutoFocusCompleted += cam_AutoFocusCompleted;

                // Add an event handler for displaying focus brackets.
                viewfinderCanvas.Tap += focus_Tapped;

                // Register event handlers for the hardware buttons.
                CameraButtons.ShutterKeyHalfPressed += OnButtonHalfPress;
                CameraButtons.ShutterKeyPressed += OnButtonFullPress;
                CameraButtons.ShutterKeyReleased += OnButtonRelease;
                // Points the viewfinder brush at the new camera so the preview follows a switch.
                viewfinderBrush.SetSource(cam);
            }
            else
            {
                // With no camera at all, only the status text reports it and no handlers are
                // attached.
                Dispatcher.BeginInvoke(delegate()
                {
                    txtDebug.Text = "坑爹，摄像头初始化失败.";
                });
            }
            pumpARGBFrames = false;
        }
        /// <summary>
        /// 切换前后置摄像头
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FrontCamButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the icon, message and cameraType change here; the switch takes effect through
            // the close and reopen below, which read cameraType.
            if (cam.CameraType == CameraType.Primary) {
                FrontCamImage.Source = imagesource("frontcamera.png");
                cameraType=CameraType.FrontFacing;
                txtDebug.Text = "切换到前置摄像头";
            }
            else if (cam.CameraType == CameraType.FrontFacing) 
            {
                FrontCamImage.Source = imagesource("camera.png");
                cameraType = CameraType.Primary;
                txtDebug.Text = "切换到后置摄像头";
            }
            // CloseCamera detaches the handlers before OpenCamera attaches them again, so each
            // event keeps a single subscription.
            CloseCamera();
            OpenCamera();
        }

        /// <summary>
        /// 点触对焦，对焦成功后拍照
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void focus_Tapped(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Only perform autofocus if a camera is available.
            if (cam != null)
            {
                try
                {
                    // The tap point in canvas coordinates places the focus brackets and also gives
                    // the focus percentages in CamShuterOnPoint.
                    System.Windows.Point pt = e.GetPosition(viewfinderCanvas);
                    CamShuterOnPoint(pt.X, pt.Y);
                }
                catch (Exception focusError)
                {
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = focusError.Message;
                        focusBrackets.Visibility = Visibility.Collapsed;
                    });
                }
            }
        }

        /// <summary>
        /// 对焦完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void cam_AutoFocusCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            // Raised on a camera thread, hence the dispatcher; during a burst no focus message is
            // shown.
            if (!quilkShut)//不是快速拍照，进行
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    txtDebug.Text = "对焦完成.";
                });
            }
        }

        /// <summary>
        /// Name of the shot in progress, set by CapturePhoto just before CaptureImage. Both image
        /// handlers build their file names from it, and cam_CaptureCompleted reloads the large file
        /// by the same name.
        /// </summary>
        string imagefile;
        void cam_CaptureImageAvailable(object sender, ContentReadyEventArgs e)
        {
            // The full image is saved as "large"+imagefile, the name CapturePhoto gave the shot.
            string thumbfile = "large" + imagefile;
            // Queued to the UI thread, so the sound does not wait for the file copy below.
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                playSound("Sounds/shutter.wav");
            });
            try
            {
                using (IsolatedStorageFile isoStore =
                   IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // FileMode.Create overwrites any file of the same name.
                    using (IsolatedStorageFileStream targetStream =
                       isoStore.OpenFile(thumbfile, FileMode.Create, FileAccess.Write))
                    {
                        // Initialize a buffer for chunks read from the stream.
                        byte[] buffer = new byte[4096];
                        int numBytesRead = -1;
                        // Copies until Read returns 0, writing only the bytes each read returned,
                        // so the last partial chunk is not padded.
                        while ((numBytesRead = e.ImageStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Copy the image stream to isoStore.
                            targetStream.Write(buffer, 0, numBytesRead);
                        }
                    }
                }
            }
            finally
            {
                // Close image stream
                e.ImageStream.Close();
            }
        }

        /// <summary>
        /// 保存照片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void cam_CaptureThumbnailAvailable(object sender, ContentReadyEventArgs e)
        {
            // Uses the name CapturePhoto gave the shot, whichever of its two images comes first.
            string fileName = "thumb" + imagefile;
            try
            {
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Written next to the large file; both end in .jpg, so GallaryView_Click
                    // counts thumbnails too.
                    using (IsolatedStorageFileStream targetStream = isoStore.OpenFile(fileName, FileMode.Create, FileAccess.Write))
                    {
                        // Initialize a buffer for chunks read from the stream.
                        byte[] buffer = new byte[4096];
                        int numBytesRead = -1;
                        while ((numBytesRead = e.ImageStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            // Copy the thumbnail stream to isoStore.
                            targetStream.Write(buffer, 0, numBytesRead);
                        }
                    }
                }
            }
            finally
            {
                // Close image stream
                e.ImageStream.Close();
            }
        }

        /// <summary>
        /// 播放快门
        /// </summary>
        /// <param name="sound"></param>
        private void playSound(string sound)
        {
            if (this.speaker)
            {
                // Each call reopens and decodes the sound file; FrameworkDispatcher.Update lets
                // XNA audio run inside this Silverlight app before Play.
                Stream stream = TitleContainer.OpenStream(sound);
                _cameraShutterSound = SoundEffect.FromStream(stream);
                stream.Close();
                FrameworkDispatcher.Update();
                _cameraShutterSound.Play();
            }

        }
        void cam_CaptureCompleted(object sender, CameraOperationCompletedEventArgs e)
        {
            // Raised on a camera thread after each capture. In a burst it counts the shot and
            // starts the next one, either directly or through an interval countdown. Otherwise, or
            // after the last burst shot, it ends shooting and shows the full image of the last
            // shot.
            if (quilkShut)
            {
                // Pre-increment counts the shot just finished. With 10 shots, after the first one
                // savedCounter is 1 and the label reads 2/10; after the tenth it is 10, the test
                // fails and the burst ends, so exactly 10 captures are made.
                if (++savedCounter < quilckShutCounter)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        lianpaiNumberText.Text = Convert.ToString(savedCounter + 1) + "/" + quilckShutCounter;
                    });
                    // A positive interval goes through the countdown, whose timerShut flag also
                    // lets back stop the burst.
                    if (quilckShutIntertime > 0)
                    {
                        yanshiPai(quilckShutIntertime);
                    }
                    else
                    {
                        try
                        {
                            CapturePhoto();
                        }
                        catch
                        {

                        }
                    }
                  
                }
                else
                {
                    // quilkShut is cleared here on the camera thread, and updateButtonOn clears it
                    // again on the UI thread.
                    quilkShut = false;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        lianpaiNumberText.Visibility = Visibility.Collapsed;
                    });
                    savedCounter = 0;
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        focusBrackets.Visibility = Visibility.Collapsed;
                        faceRect.Visibility = Visibility.Collapsed;
                        updateButtonOn();
                        txtDebug.Text = "拍摄完成";
                        yanshiTimeText.Visibility = Visibility.Collapsed;
                        // Shows the last shot's large file in the preview image, if the image
                        // handler has written it.
                        IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();//使用独立存储
                        if (isoStore.FileExists("large" + imagefile))
                        {
                            using (var stream = isoStore.OpenFile("large" + imagefile, FileMode.Open, FileAccess.Read))
                            {
                                BitmapImage bmp = new BitmapImage();
                                bmp.SetSource(stream);
                                image.Source = bmp;
                            }
                        }
                        isoStore.Dispose();
                    });
                }
            }
            else
            {
                // Single shots, and bursts stopped by clearing quilkShut, end the same way as a
                // finished burst.
                quilkShut = false;
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    lianpaiNumberText.Visibility = Visibility.Collapsed;
                });
                savedCounter = 0;
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    focusBrackets.Visibility = Visibility.Collapsed;
                    faceRect.Visibility = Visibility.Collapsed;
                    updateButtonOn();
                    txtDebug.Text = "拍摄完成";
                    yanshiTimeText.Visibility = Visibility.Collapsed;
                    IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();//使用独立存储
                    if (isoStore.FileExists("large" + imagefile))
                    {
                        using (var stream = isoStore.OpenFile("large" + imagefile, FileMode.Open, FileAccess.Read))
                        {
                            BitmapImage bmp = new BitmapImage();
                            bmp.SetSource(stream);
                            image.Source = bmp;

                        }
                    }
                    isoStore.Dispose();
                });
            }
        }
        /// <summary>
        /// 半按对焦
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnButtonHalfPress(object sender, EventArgs e)
        {
            // Half press stops tracking and starts a plain autofocus; cam_AutoFocusCompleted
            // reports the result and OnButtonRelease cancels it.
            if (cam != null)
            {
                try
                {
                    pumpARGBFrames = false;
              
                    // Focus the camera.
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = "半按快门: 自动对焦";
                    });
                    cam.Focus();
                }
                catch (Exception focusError)
                {
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = focusError.Message;
                    });
                }
            }
        }

        /// <summary>
        /// A full press stops face tracking and shoots at once, with no countdown.
        /// </summary>
        private void OnButtonFullPress(object sender, EventArgs e)
        {
            if (cam != null)
            {
                Dispatcher.BeginInvoke(delegate()
                {
                    txtDebug.Text = "开始拍摄";
                });
                pumpARGBFrames = false;
                CapturePhoto();
            }
        }

        private void OnButtonRelease(object sender, EventArgs e)
        {
            // Releasing the key cancels any focus still in progress, whether or not a shot
            // followed.
            if (cam != null)
            {
                // Cancel focus and unlock focus if the camera is focused.
                cam.CancelFocus();
                Dispatcher.BeginInvoke(delegate()
                {
                    txtDebug.Text = "相机就绪";
                });
            }
        }
        void cam_Initialized(object sender, CameraOperationCompletedEventArgs e)
        {
            // Raised on a camera thread; settings are applied through the dispatcher because
            // initcamSettings updates controls. A failed initialization leaves the status text
            // unchanged.
            if (e.Succeeded) 
            {
       
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = "相机就绪";
                        initcamSettings();
                    });



                pumpARGBFrames = false;
            }
        }
        /// <summary>
        /// Body of the tracking thread. Each loop waits for the event, copies the preview's
        /// luminance plane into a grayscale buffer sized to the preview resolution and runs the
        /// tracker. It then resets the event, so the thread blocks until the UI callback has
        /// handled the result. A face ends tracking and passes its centre to CamShuterOnPoint; no
        /// face sets the event for another frame.
        /// </summary>
        private void PumpARGBFrames()
        {
            Size previewSize = cam.PreviewResolution;
            ImageGray frameBitmap = new ImageGray((int)previewSize.Width, (int)cam.PreviewResolution.Height);
            PhotoCamera pc = cam;

            while (pumpARGBFrames)
            {
                pauseFramesEvent.WaitOne();
                try
                {
                    if (pumpARGBFrames) { 
                        pc.GetPreviewBufferY(frameBitmap.Buffer);
                    }
                }
                catch
                {
                    // cam may have been replaced by a front/rear switch since the buffer was
                    // sized. The camera is re-read and the buffer rebuilt to its preview size
                    // before the retry. A camera that fails again, released by a navigation or
                    // not initialized yet, stops the tracking.
                    try
                    {
                        pc = cam;
                        previewSize = cam.PreviewResolution;
                        frameBitmap = new ImageGray((int)previewSize.Width, (int)cam.PreviewResolution.Height);
                        if (pumpARGBFrames)
                        {
                            pc.GetPreviewBufferY(frameBitmap.Buffer);
                        }
                    }
                    catch
                    {
                        pumpARGBFrames = false;
                    }
                }


                // Only the Track call is timed, and that time is reported in the status text.
                var sw = Stopwatch.StartNew();
                var rc = tracker.Track(frameBitmap);
                sw.Stop();
                // Reset before dispatching, so the next WaitOne blocks until the UI callback below
                // decides whether to continue.
                pauseFramesEvent.Reset();
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    txtDebug.Text = string.Format("面部跟踪时间: {0} 毫秒, {1}", sw.ElapsedMilliseconds, rc.IsEmpty ? "未发现面部" : "发现目标");

                    if (!rc.IsEmpty)
                    {
                        faceRect.Margin = new Thickness(rc.Left, rc.Top, 0, 0);
                        faceRect.Width = rc.Width;
                        faceRect.Height = rc.Height;
                        faceRect.Visibility = Visibility.Visible;
                        playSound("Sounds/Button42.wav");
                        txtDebug.Text = "发现一张笑脸";
                        pumpARGBFrames = false;
                        // Focuses and shoots at the face centre shifted by 10 on each axis: a face
                        // at left 100, top 80, 60 wide and 60 high gives the point 140, 120.
                        CamShuterOnPoint(rc.Left + rc.Width / 2 + 10, rc.Top + rc.Height / 2 + 10);
                    }
                    else {
                        // No face: releases the tracking thread for the next frame.
                        pauseFramesEvent.Set();
                    }
                
                });



            }
        }
        #region "处理退出程序"

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // While tracking, a burst or a countdown is active, back stops it instead of leaving.
            // updateButtonOn clears all three flags, so the tracking loop exits, a running
            // countdown stops on its next tick and a burst ends at its next completed shot. The
            // stop message appears a second later through stoptimer.
            if (pumpARGBFrames || quilkShut || timerShut)
            {
                e.Cancel = true;
                updateButtonOn();
                DispatcherTimer stoptimer = new DispatcherTimer();
                stoptimer.Interval=TimeSpan.FromSeconds(1);
                stoptimer.Tick += new EventHandler(stoptimer_Tick);
                stoptimer.Start();
                txtDebug.Text = "";
               
            }
            else
            {
                base.OnBackKeyPress(e);
            }
        }

        /// <summary>
        /// One-shot timer: on its first tick it shows the stop message and stops itself.
        /// </summary>
        void stoptimer_Tick(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(delegate()
            {
                txtDebug.Text = "停止拍摄";
            });
            DispatcherTimer tmr = sender as DispatcherTimer;
            tmr.Stop();
        }
        #endregion

        /// <summary>
        /// 点击对焦
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        private void CamShuterOnPoint(double x, double y)
        {
            // Shared by tap to focus and face detection. It locks the controls, places the
            // brackets at x, y and starts a point focus when supported, then shoots after the face
            // delay setting (1 second by default).
            if (cam != null)
            {
                try
                {
                    updateButtonOff();
                    // Show the focus brackets.
                    focusBrackets.Visibility = Visibility.Visible;
                    // The brackets are offset 40 left and 58 up from the point.
                    focusBrackets.SetValue(Canvas.LeftProperty, x - (40));//640x480下
                    focusBrackets.SetValue(Canvas.TopProperty, y - (58));

                    // Calculate the location of the aiming point in the viewfinder and generate percentages to pass to FocusAtPoint.
                    double focusXPercentage = x / viewfinderCanvas.Width;
                    // FocusAtPoint takes fractions of the viewfinder; a tap at 320, 240 on a 640
                    // by 480 canvas gives 0.5, 0.5.
                    double focusYPercentage = y / viewfinderCanvas.Height;

                    // For Windows Phone OS 7.1 apps built with SDK version 7.0, check that the phone supports point-based focus before calling FocusAtPoint.
                    if (cam.IsFocusAtPointSupported == true)
                    {
                        cam.FocusAtPoint(focusXPercentage, focusYPercentage);
                        Dispatcher.BeginInvoke(delegate()
                        {
                            txtDebug.Text = string.Format("对焦点: {0:N2} , {1:N2}", focusXPercentage, focusYPercentage);
                        });
                    }
                    else
                    {
                        Dispatcher.BeginInvoke(delegate()
                        {
                            txtDebug.Text = "你的相机不支持触摸对焦.";
                        });
                    }

                    pumpARGBFrames = false;

                    // The delayed capture is started whether or not point focus is supported; it
                    // does not wait for AutoFocusCompleted.
                    int delaySeconds=1;
                    if (userSettings.Contains("faceyanshiTime"))
                    {
                        // The stored dataSenconds item holds the seconds in data and the picker
                        // position in index.
                        delaySeconds = (userSettings["faceyanshiTime"] as dataSenconds).data;
                    }
                    yanshiPai(delaySeconds);

                }
                catch (Exception focusError)
                {
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = focusError.Message;
                        focusBrackets.Visibility = Visibility.Collapsed;
                    });
                }
            }
        }


        private void TrackOff()
        {
            // Ends face tracking by clearing the loop flag; the thread stops at its next test of
            // it.
            pumpARGBFrames = false;
            Dispatcher.BeginInvoke(delegate()
            {
                txtDebug.Text = "面部开关：关";
            });
        }

        private void startTrack()
        {
            // The flag is set before the thread starts, so the thread's first while test passes.
            pumpARGBFrames = true;
            // A thread that ended after a face left the event reset; the new one starts signalled.
            pauseFramesEvent.Set();
            ARGBFramesThread = new Thread(PumpARGBFrames);
            ARGBFramesThread.Start();
            Dispatcher.BeginInvoke(delegate()
            {
                txtDebug.Text = "面部追踪中 ...";
            });
        }


        /// <summary>
        /// In LandscapeRight the preview brush is turned 180 degrees about its centre (-180 for the
        /// front camera); every other orientation resets the rotation to 0.
        /// </summary>
        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            // Adjust the brush's transform when the phone is rotated.
            if (cam != null)
            {
                int brushTransformCompensation;
                if (cam.CameraType == CameraType.Primary)
                {
                    brushTransformCompensation = 180;
                }
                else
                {
                    brushTransformCompensation = -180;
                }
                if (e.Orientation == PageOrientation.LandscapeRight)
                {
                    viewfinderBrush.RelativeTransform = new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = brushTransformCompensation };

                }
                else
                {
                    viewfinderBrush.RelativeTransform = new CompositeTransform() { CenterX = 0.5, CenterY = 0.5, Rotation = 0 };
                }
            }
            base.OnOrientationChanged(e);
        }
        /// <summary>
        /// 拍照
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ShutterButton_Click(object sender, RoutedEventArgs e)
        {
            // The controls are locked after CapturePhoto. A failed capture has already queued
            // updateButtonOn, which runs after this lock, so the page ends up unlocked.
            if (cam != null)
            {
                try
                {
                    pumpARGBFrames = false;
                    CapturePhoto();
                    updateButtonOff();
                }
                catch (Exception ex)
                {
                    Dispatcher.BeginInvoke(delegate()
                    {
                        txtDebug.Text = ex.Message;
                    });
                }
            }
        }
        /// <summary>
        /// 延时拍实现
        /// </summary>
        /// <param name="seconds"></param>
        private void yanshiPai(int seconds)
        {
            // Zero or negative seconds shoot at once. Otherwise the countdown is set up on the UI
            // thread, where DispatcherTimer ticks run, and tmr_Tick carries it on.
            if (seconds > 0)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    timerShut = true;
                    yanshiTimeText.Visibility = System.Windows.Visibility.Visible;
                    yanshiTimeText.Text = Convert.ToString(seconds);
                    countdown = seconds;
                    DispatcherTimer tmr = new DispatcherTimer();
                    tmr.Interval = TimeSpan.FromSeconds(1);
                    tmr.Tick += new EventHandler(tmr_Tick);
                    tmr.Start();
                });
            }
            else
            {
                CapturePhoto();
            }
        }
        /// <summary>
        /// Seconds left in the countdown, decremented by tmr_Tick after each tick while timerShut
        /// is set.
        /// </summary>
        private int countdown;
        /// <summary>
        /// Countdown for yanshiPai. countdown starts at the chosen seconds, and the first tick
        /// shows that same number again. With 3 seconds the ticks show 3, 2, 1, and the fourth
        /// tick, about 4 s after the start, captures. Once updateButtonOn has cleared timerShut,
        /// the timer stops itself on its next tick without shooting.
        /// </summary>
        void tmr_Tick(object sender, EventArgs e)
        {
            if (!timerShut)
            {
                updateButtonOn();
                DispatcherTimer tmr = sender as DispatcherTimer;
                tmr.Stop();
            }
            else
            {
                if (countdown > 0)
                {
                    yanshiTimeText.Text = Convert.ToString(countdown);
                    playSound("Sounds/Button42.wav");
                }
                else if (countdown == 0)
                {
                    pumpARGBFrames = false;
                    CapturePhoto();
                    DispatcherTimer tmr = sender as DispatcherTimer;
                    tmr.Stop();
                    yanshiTimeText.Visibility = Visibility.Collapsed;
                }
                countdown--;
            }

        }
        /// <summary>
        /// 拍摄照片保存到存储盘
        /// </summary>
        private void CapturePhoto() 
        {
            // The name is the current UTC file time; both files of the shot take it. Exceptions
            // from CaptureImage stop here, so the catch blocks of callers never see capture
            // failures. No completion follows a failed capture, so the controls come back here.
            imagefile = DateTime.Now.ToFileTimeUtc() + ".jpg";
            try
            {
              cam.CaptureImage();
            }
            catch (Exception captureError)
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    updateButtonOn();
                    txtDebug.Text = captureError.Message;
                });
            }

        }

        /// <summary>
        /// Menu translation when the current gesture began, and the horizontal drag accumulated
        /// since then.
        /// </summary>
        private double x,y,deltaX;//Gesture
        /// <summary>
        /// 底部菜单复位
        /// </summary>
        void initCanves()
        {
            // -604 is the menu's middle stop, between the 0 and -960 stops used by the swipe code.
            TranslateTransform canvasTransform = canvas.RenderTransform as TranslateTransform;
            canvasTransform.X = -604;
        }

        /// <summary>
        /// 拍摄时取消主界面的可用性
        /// </summary>
        private void updateButtonOff()
        {
            // Locks the page for shooting: the menu returns to its middle stop, controls are
            // dimmed or disabled, and isShuterFuntion blocks the menu and swipes.
            initCanves();
            txtDebug.Text = "拍摄中...";
            ButtonList.Opacity = 0.2;
            FlashButton.IsEnabled = false;
            SizeButtonPlus.IsEnabled = false;
            SizeButtonMinus.IsEnabled = false;
            canshuPanel.Visibility = Visibility.Collapsed;
            isShuterFuntion = false;
            // Disabling idle detection keeps the screen from locking during countdowns and bursts.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;

        }
        /// <summary>
        /// 恢复主界面可用性
        /// </summary>
        private void updateButtonOn()
        {
            // Clearing pumpARGBFrames, timerShut and quilkShut here is what ends tracking,
            // countdowns and bursts; every stop path depends on it.
            pumpARGBFrames = false;
            ButtonList.Opacity = 1;
            // A size button stays disabled at its end of the sizes, as the size buttons leave it.
            SizeButtonPlus.IsEnabled = currentResIndex < cam.AvailableResolutions.Count() - 1;
            SizeButtonMinus.IsEnabled = currentResIndex > 0;
            FlashButton.IsEnabled = true;
            canshuPanel.Visibility = Visibility.Visible;
            isShuterFuntion = true;
            timerShut = false;
            quilkShut = false;
            yanshiTimeText.Visibility = Visibility.Collapsed;
            lianpaiNumberText.Visibility = Visibility.Collapsed;
            // Restores the normal screen timeout.
            PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Enabled;
        }
        /// <summary>
        /// 定时拍摄时间选择
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void yanshitime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lp = sender as ListPicker;

            // A cleared selection (-1) writes nothing. The key is removed first because Add throws
            // when the key already exists.
            if (lp.SelectedIndex >= 0)
            {
                if (userSettings.Contains("yanshiTime"))
                {
                    userSettings.Remove("yanshiTime");
                }
                // Stores the whole item: TimerShutter_Click reads its seconds, and the Loaded
                // handler reads its picker index.
                userSettings.Add("yanshiTime", lp.SelectedItem as dataSenconds);
            }


        }

        private void yanshitime_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Selects the saved entry, or index 4 when nothing is saved; the change handler is
            // attached only after this assignment.
            ListPicker lp = sender as ListPicker;
            if (userSettings.Contains("yanshiTime"))
            {
                lp.SelectedIndex = (userSettings["yanshiTime"] as dataSenconds).index;
            }
            else {
                lp.SelectedIndex = 4;
            }
            yanshitime.SelectionChanged += yanshitime_SelectionChanged;
        }

        private void lianpainumber_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Also loads the burst size into quilckShutCounter, with index 3 and 10 shots when no
            // setting exists.
            ListPicker lp = sender as ListPicker;
            if (userSettings.Contains("lianpaiNumber"))
            {
                lp.SelectedIndex = (userSettings["lianpaiNumber"] as dataSenconds).index;
                quilckShutCounter = (userSettings["lianpaiNumber"] as dataSenconds).data;
            }
            else {
                lp.SelectedIndex = 3;
                quilckShutCounter = 10;
            }
            lianpaiNumbers.SelectionChanged += lianpaiNumbers_SelectionChanged;
        }

        private void lianpaiNumbers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            ListPicker lp = sender as ListPicker;
            if (lp.SelectedIndex >= 0)
            {
                if (userSettings.Contains("lianpaiNumber"))
                {
                    userSettings.Remove("lianpaiNumber");
                }
                userSettings.Add("lianpaiNumber", lp.SelectedItem as dataSenconds);
                // Keeps quilckShutCounter in step with the choice, read back from the setting just
                // written.
                quilckShutCounter = (userSettings["lianpaiNumber"] as dataSenconds).data;
            }
        }

        private void lianpaitimer_Loaded(object sender, RoutedEventArgs e)
        {
            // Same pattern for the burst interval; without a saved setting it is index 0 and no
            // interval.
            ListPicker lp = sender as ListPicker;
            if (userSettings.Contains("quilckShutIntertime"))
            {
                lp.SelectedIndex = (userSettings["quilckShutIntertime"] as dataSenconds).index;
                quilckShutIntertime = (userSettings["quilckShutIntertime"] as dataSenconds).data;
            }
            else
            {
                lp.SelectedIndex = 0;
                quilckShutIntertime = 0;
            }
            lianpaitimer.SelectionChanged += lianpaitimer_SelectionChanged;
        }
        private void lianpaitimer_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lp = sender as ListPicker;
            if (lp.SelectedIndex >= 0)
            {
                if (userSettings.Contains("quilckShutIntertime"))
                {
                    userSettings.Remove("quilckShutIntertime");
                }
                userSettings.Add("quilckShutIntertime", lp.SelectedItem as dataSenconds);
                quilckShutIntertime = (userSettings["quilckShutIntertime"] as dataSenconds).data;
            }
        }
        /// <summary>
        /// 闪光灯设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FlashButton_Click(object sender, RoutedEventArgs e)
        {
            // Cycles Auto, Off, On and back to Auto, skipping a step the camera does not support.
            // From On or red-eye reduction, Off is used when Auto is unsupported; from Auto or
            // Off, an unsupported next mode leaves the flash unchanged and the last message is
            // shown again.
            switch (cam.FlashMode)
            {
                case FlashMode.Auto:
                    if (cam.IsFlashModeSupported(FlashMode.Off))
                    {
                        cam.FlashMode = FlashMode.Off;
                        flashimage.Source = imagesource("noflash.png");
                        currentFlashMode = "闪光灯: 关";
                    }
                    break;
                case FlashMode.Off:
                    if (cam.IsFlashModeSupported(FlashMode.On))
                    {
                        cam.FlashMode = FlashMode.On;
                        flashimage.Source = imagesource("flash.png");
                        currentFlashMode = "闪光灯: 开";
                    }
                    break;
                case FlashMode.On:
                    if (cam.IsFlashModeSupported(FlashMode.Auto))
                    {
                        cam.FlashMode = FlashMode.Auto;
                        currentFlashMode = "闪光灯: 自动";
                        flashimage.Source = imagesource("autoflash.png");
                    }
                    else
                    {
                        cam.FlashMode = FlashMode.Off;
                        currentFlashMode = "闪光灯: 关";
                        flashimage.Source = imagesource("noflash.png");
                    }
                    break;
                case FlashMode.RedEyeReduction:
                    if (cam.IsFlashModeSupported(FlashMode.Auto))
                    {
                        cam.FlashMode = FlashMode.Auto;
                        currentFlashMode = "闪光灯: 自动";
                        flashimage.Source = imagesource("autoflash.png");
                    }
                    else
                    {
                        cam.FlashMode = FlashMode.Off;
                        currentFlashMode = "闪光灯: 关";
                        flashimage.Source = imagesource("noflash.png");
                    }
                    break;
            }
            Dispatcher.BeginInvoke(delegate()
            {
                txtDebug.Text = currentFlashMode;
            });
        }

        /// <summary>
        /// 获取图片资源
        /// </summary>
        /// <param name="imagename"></param>
        /// <returns></returns>
        private BitmapImage imagesource(string imagename)
        {
            // Loads an icon by file name from the app's Icons resources.
            Uri uri = new Uri("/CameraEnhanced;component/Icons/" + imagename, UriKind.Relative);

            StreamResourceInfo streamInfo = Application.GetResourceStream(uri);
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.SetSource(streamInfo.Stream);
            return bitmapImage;
        }

        private void SpeakerButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the flag playSound checks, and the icon shows the new state.
            if (this.speaker)
            {
                this.speaker = false;
                speakerimage.Source = imagesource("mute.png");
                txtDebug.Text = "声音:关";
            }
            else if (!this.speaker)
            {
                this.speaker = true;
                speakerimage.Source = imagesource("speaker.png");
                txtDebug.Text = "声音:开";
            }
        }

        /// <summary>
        /// 选择分辨率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeButtonPlus_Click(object sender, RoutedEventArgs e)
        {
            // Steps to the next resolution, wrapping from the last one back to the first.
            var res = cam.AvailableResolutions;
            int n = res.Count();
            Size s;
            for (var i = 0; i < n; ++i)
                s = res.ElementAt(i);
            s = res.ElementAt((currentResIndex + 1) % n);
            cam.Resolution = s;
            currentResIndex = (currentResIndex + 1) % n;
            // Megapixels are width times height over 1024*1024, with one decimal: 640x480 gives
            // 307200/1048576 = 0.29, shown as 0.3, and 2592x1944 shows 4.8.
            resText.Text = string.Format("{0}x{1}({2}M)", s.Width, s.Height, ((s.Width * s.Height) / (1024 * 1024)).ToString("0.0"));
            // Both buttons are enabled first, then the one at an end of the list is disabled
            // again; after a wrap to index 0 that is the minus button.
            SizeButtonMinus.IsEnabled = true;
            sizeimagePlus.Opacity = 1;
            SizeButtonPlus.IsEnabled = true;
            sizeimageMinus.Opacity = 1;
            if (currentResIndex == n - 1)
            {
                SizeButtonPlus.IsEnabled = false;
                sizeimagePlus.Opacity = 0.3;
            }
            else if (currentResIndex == 0)
            {
                SizeButtonMinus.IsEnabled = false;
                sizeimageMinus.Opacity = 0.3;
            }
        }
        /// <summary>
        /// 初始化拍摄参数
        /// </summary>
        private void initcamSettings()
        {
            // Called through the dispatcher from cam_Initialized once the camera is ready.
            var res = cam.AvailableResolutions;
            int n = res.Count();
            for (var i = 0; i < n; ++i)
                res.ElementAt(i);
            // Returning with State restores the saved index and flash. Otherwise the middle
            // resolution n/2 is used with automatic flash, so 5 sizes give index 2.
            if (State.Count > 0)
            {
                try
                {
                    currentResIndex = (int)State["Resolution"];
                    cam.FlashMode = (FlashMode)State["FlashMode"];
                }
                catch
                {
                }

            }
            else
            {
                currentResIndex = n / 2;
                cam.FlashMode = FlashMode.Auto;
            }

            // A saved index past the end of this camera's list throws here; the catch keeps the
            // camera's current resolution, and the finally shows whichever resolution is in
            // effect.
            try
            {
                cam.Resolution = res.ElementAt(currentResIndex);
            }
            catch
            {

            }
            finally
            {
                resText.Text = string.Format("{0}x{1}({2}M)", cam.Resolution.Width, cam.Resolution.Height, ((cam.Resolution.Width * cam.Resolution.Height) / (1024 * 1024)).ToString("0.0"));
            }
            // Red-eye reduction has no icon, so the previous icon stays.
            if (cam.FlashMode == FlashMode.On)
            {
                flashimage.Source = imagesource("flash.png");
            }
            else if (cam.FlashMode == FlashMode.Off)
            {
                flashimage.Source = imagesource("noflash.png");
            }
            else if (cam.FlashMode == FlashMode.Auto)
            {
                flashimage.Source = imagesource("autoflash.png");
            }
            // Enables the controls, including the size buttons, based on the index chosen above.
            updateButtonOn();
        }

        /// <summary>
        /// 降低分辨率
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SizeButtonMinus_Click(object sender, RoutedEventArgs e)
        {
            // Steps to the previous resolution. C# % keeps the sign, so from index 0 the computed
            // index is -1, ElementAt throws and the catch selects index 0 again.
            var res = cam.AvailableResolutions;
            int n = res.Count();
            Size s;
            for (var i = 0; i < n; ++i)
                s = res.ElementAt(i);
            try
            {
                s = res.ElementAt((currentResIndex - 1) % (n));
                currentResIndex = (currentResIndex - 1) % (n);
                cam.Resolution = s;
            }
            catch
            {
                currentResIndex = 0;
                cam.Resolution = res.ElementAt(0);
            }
            finally
            {

                // Button states follow the same end checks as SizeButtonPlus_Click.
                SizeButtonMinus.IsEnabled = true;
                sizeimagePlus.Opacity = 1;
                SizeButtonPlus.IsEnabled = true;
                sizeimageMinus.Opacity = 1;
                if (currentResIndex == n - 1)
                {
                    SizeButtonPlus.IsEnabled = false;
                    sizeimagePlus.Opacity = 0.3;
                }
                else if (currentResIndex == 0)
                {
                    SizeButtonMinus.IsEnabled = false;
                    sizeimageMinus.Opacity = 0.3;
                }
                resText.Text = string.Format("{0}x{1}({2}M)", cam.Resolution.Width, cam.Resolution.Height, ((cam.Resolution.Width * cam.Resolution.Height) / (1024 * 1024)).ToString("0.0"));
            }

        }

        #region "菜单滑动效果处理"
        /// <summary>
        /// Minimum accumulated horizontal drag that counts as a swipe; shorter drags snap back.
        /// </summary>
        private int delta = 30;
        /// <summary>
        /// Cleared by MovetoSetting, so that the next OnGestureCompleted returns once without
        /// moving the menu and keeps the position MovetoSetting chose.
        /// </summary>
        private bool GestureMove = true;
        /// <summary>
        /// Moves the menu with the finger: from the 0 stop only leftward, from the -960 stop only
        /// rightward, and from any start between them in either direction.
        /// </summary>
        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (!isShuterFuntion)
                return;
            Canvas myCanvas = sender as Canvas;
            TranslateTransform canvasTransform = myCanvas.RenderTransform as TranslateTransform;
            deltaX += e.HorizontalChange;
            if ((x == 0 && e.HorizontalChange < 0) || (x == -960 && e.HorizontalChange > 0) || (x < 0 && x > -960))
            {
                canvasTransform.X += e.HorizontalChange;
            }
        }
        /// <summary>
        /// Records where the menu started and clears the accumulated drag for the new gesture.
        /// </summary>
        private void OnGestureBegin(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            Canvas myCanvas = sender as Canvas;
            TranslateTransform canvasTransform = myCanvas.RenderTransform as TranslateTransform;
            x = canvasTransform.X;
            y = canvasTransform.Y;
            deltaX = 0;
        }

        /// <summary>
        /// Snaps the menu to a stop. From the middle (-604), a drag over 30 to the right goes to 0
        /// and over 30 to the left goes to -960. From -960 a rightward swipe returns to the middle,
        /// and from 0 a leftward one does. A drag of 30 or less, or one toward the outer edge from
        /// an end stop, snaps back to the start.
        /// </summary>
        private void OnGestureCompleted(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (!isShuterFuntion)
                return;
            if (!GestureMove)
            {
                GestureMove = true;
                return;
            }
            Canvas myCanvas = sender as Canvas;
            TranslateTransform canvasTransform = myCanvas.RenderTransform as TranslateTransform;
            if (Math.Abs(deltaX) <= delta)
            {
                canvasTransform.X = x;
            }
            else if (Math.Abs(deltaX) > delta)
            {
                if (x == -604)
                {
                    if (deltaX > delta)
                    {
                        canvasTransform.X = 0;

                    }
                    else if (deltaX < -delta)
                    {
                        canvasTransform.X = -960;
                        imagebutton1.Source = imagesource("back.png");
                    }
                }
                else if (x == -960)
                {
                    if (deltaX > delta)
                    {
                        canvasTransform.X = -604;
                        imagebutton1.Source = imagesource("next.png");
                    }
                    else if (deltaX < 0)
                    {
                        canvasTransform.X = x;
                    }
                }
                else if (x == 0)
                {
                    if (deltaX > 0)
                    {
                        canvasTransform.X = x;
                    }
                    else if (deltaX < -delta)
                    {
                        canvasTransform.X = -604;
                        imagebutton1.Source = imagesource("next.png");
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// 底部菜单点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ButtonList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only items 0, 2, 4 and 6 act. Resetting the selection to -1 lets the same item be
            // chosen again, and the re-entry this causes does nothing; while shooting, the
            // selection is left as it is.
            if (ButtonList.SelectedIndex != -1)
            {
                if (isShuterFuntion)
                {
                    switch (ButtonList.SelectedIndex)
                    {
                        case 0:
                            FaceShutter_Clicked();
                            break;
                        case 2:
                            TimerShutter_Click();
                            break;
                        case 4:
                            QuickShut_Clicked();
                            break;
                        case 6:
                            MovetoSetting();
                            break;
                    }
                    ButtonList.SelectedIndex = -1;
                }
            }

        }

        /// <summary>
        /// 底部菜单滑动效果
        /// </summary>
        private void MovetoSetting()
        {
            // Toggles the menu between the middle and -960 stops; any other position, including 0,
            // goes to the middle.
            GestureMove = false;
            TranslateTransform canvasTransform = canvas.RenderTransform as TranslateTransform;
            if (canvasTransform.X == -604)
            {
                canvasTransform.X = -960;
                imagebutton1.Source = imagesource("back.png");
            }
            else
            {
                canvasTransform.X = -604;
                imagebutton1.Source = imagesource("next.png");
            }
        }

        private void FaceShutter_Clicked()
        {
            // A live tracking thread is reused by setting the flag and releasing the event;
            // otherwise a new thread is started. The controls stay locked until a face shot or
            // back ends tracking.
            if (ARGBFramesThread != null && ARGBFramesThread.IsAlive)
            {
                pumpARGBFrames = true;
                pauseFramesEvent.Set();
            }
            else {
                startTrack();           
            }
            updateButtonOff();
           
        }
        private void QuickShut_Clicked()
        {
            // Starts a burst: the flash is forced off and stays off afterwards, the counter is
            // reset and the label shows 1/N before the first capture; cam_CaptureCompleted chains
            // the rest.
            quilkShut = true;
            cam.FlashMode = FlashMode.Off;
            flashimage.Source = imagesource("noflash.png");
            pumpARGBFrames = false;
            updateButtonOff();
            savedCounter = 0;//清空计数
            lianpaiNumberText.Visibility = Visibility.Visible;
            lianpaiNumberText.Text = "1/"+quilckShutCounter;

            CapturePhoto();
        }
        private void TimerShutter_Click()
        {
            // Countdown shot using the saved delay, or 5 seconds when none is saved.
            updateButtonOff();
            int delaySeconds;
            if (userSettings.Contains("yanshiTime"))
            {
                delaySeconds = (userSettings["yanshiTime"] as dataSenconds).data;
            }
            else {
                delaySeconds = 5;
            }
            yanshiPai(delaySeconds);
        }

        private void GallaryView_Click(object sender, RoutedEventArgs e)
        {
            // Opens the photo list only when the store root holds at least one .jpg, a count that
            // includes both the large and thumb files of each shot.
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())//使用独立存储
            {
                string[] files = isoStore.GetFileNames("*.jpg");
                if (files.Length >= 1)
                {
                    NavigationService.Navigate(new Uri("/PhotoListView.xaml", UriKind.Relative));
                }
                else
                {
                    MessageBox.Show("相册为空，拍摄几张照片后查看!");
                }
            }
        }

        private void helpbutton_Click(object sender, RoutedEventArgs e)
        {
            // Navigating away releases the camera through OnNavigatingFrom.
            NavigationService.Navigate(new Uri("/Help.xaml", UriKind.Relative));
        }

        private void yanshitime_Loaded_face(object sender, RoutedEventArgs e)
        {
            // Selects the saved face delay, or index 1 when none is saved; CamShuterOnPoint reads
            // the stored item and uses 1 second when the key is absent.
            ListPicker lp = sender as ListPicker;
            if (userSettings.Contains("faceyanshiTime"))
            {
                lp.SelectedIndex = (userSettings["faceyanshiTime"] as dataSenconds).index;
            }
            else
            {
                lp.SelectedIndex = 1;
            }
            faceyanshiTime.SelectionChanged += faceyanshiTime_SelectionChanged;
        }

        private void faceyanshiTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListPicker lp = sender as ListPicker;

            // Same remove-then-add write as the other pickers, so a repeated key never reaches
            // Add.
            if (lp.SelectedIndex >= 0)
            {
                if (userSettings.Contains("faceyanshiTime"))
                {
                    userSettings.Remove("faceyanshiTime");
                }
                userSettings.Add("faceyanshiTime", lp.SelectedItem as dataSenconds);
            }
        }
    }
}
