/*
 * Tests for the camera screen that drive MainPage with phone commands (tap, key, select by picker
 * index, drag, rotate, scene) and check the screen text and the files stored in isolated storage.
 * Every test starts from the ready camera screen that AppTest provides. A shot stores a large and
 * a thumb JPEG that share a name suffix.
 */
using System.IO;
using System.Threading;
using Xunit;

namespace CameraEnhanced.Tests
{
    /// <summary>The camera screen (MainPage), as the user drives it on the stand-in phone.</summary>
    public class CameraScreenTests : AppTest
    {
        [Fact]
        public void StartOpensTheCameraScreenAtTheMiddleSizeWithAutoFlash()
        {
            string screen = Show();
            Assert.StartsWith("page /MainPage.xaml", screen);
            Assert.Contains("txtDebug \"相机就绪\"", screen);
            Assert.Contains("resText \"1600x1200(1.8M)\"", screen);
            Assert.Contains("flashimage source=/Icons/autoflash.png", screen);
            Assert.Contains("Button FrontCamButton", screen);
        }

        [Fact]
        public void ShutterStoresThePictureAndItsThumbnail()
        {
            Do("tap 拍照");
            string screen = WaitFor("拍摄完成");
            string[] large = Stored("large*.jpg"), thumb = Stored("thumb*.jpg");
            Assert.Single(large);
            Assert.Single(thumb);
            // Both prefixes are five characters long, so Substring(5) leaves the shared suffix of
            // the pair.
            Assert.Equal(large[0].Substring(5), thumb[0].Substring(5));
            Assert.Equal("1600x1200", PictureSize(large[0]));
            // The preview image shows the full 1600x1200 picture, not the thumbnail.
            Assert.Contains("Image image source=1600x1200 picture", screen);
        }

        [Fact]
        public void CameraKeyFocusesOnHalfPressShootsOnFullPressAndCancelsOnRelease()
        {
            Do("key half");
            // The half press shows its message at once; focus completion is awaited before the
            // full press.
            Assert.Contains("\"半按快门: 自动对焦\"", Show());
            WaitFor("\"对焦完成.\"");
            Do("key full");
            WaitFor("拍摄完成");
            Assert.Single(Stored("large*.jpg"));
            Do("key release");
            Assert.Contains("txtDebug \"相机就绪\"", Show());
        }

        [Fact]
        public void TapFocusesAtThePointThenShootsAndTheFrontCameraSaysItCannot()
        {
            Do("tap viewfinderCanvas 320 240");
            string screen = Show();
            // A tap at 320,240 gives focus point 0.50,0.50 on the 640x480 viewfinder, and the
            // brackets sit 40 left of and 58 above the tap point.
            Assert.Contains("focusBrackets \"[   ]\" left=280 top=182", screen);
            Assert.Contains("\"对焦点: 0.50 , 0.50\"", screen);
            // The shot only follows the focus, so nothing is stored right after the tap.
            Assert.Empty(Stored("*.jpg"));
            WaitFor("拍摄完成");
            Assert.Single(Stored("large*.jpg"));

            // The front camera refuses touch focus instead of shooting.
            Do("tap FrontCamButton");
            Do("tap viewfinderCanvas 320 240");
            Assert.Contains("\"你的相机不支持触摸对焦.\"", Show());
        }

        [Fact]
        public void FlashCyclesAutoOffOnAuto()
        {
            // Three taps starting from auto go off, then on, then back to auto.
            foreach (var (icon, message) in new[] { ("noflash", "闪光灯: 关"), ("flash", "闪光灯: 开"), ("autoflash", "闪光灯: 自动") })
            {
                Do("tap FlashButton");
                string screen = Show();
                Assert.Contains("flashimage source=/Icons/" + icon + ".png", screen);
                Assert.Contains("\"" + message + "\"", screen);
            }
        }

        [Fact]
        public void SpeakerMutesAndUnmutes()
        {
            Do("tap SpeakerButton");
            string screen = Show();
            Assert.Contains("speakerimage source=/Icons/mute.png", screen);
            Assert.Contains("\"声音:关\"", screen);
            // Takes a shot while muted, before turning the sound back on.
            Do("tap 拍照");
            WaitFor("拍摄完成");
            Do("tap SpeakerButton");
            screen = Show();
            Assert.Contains("speakerimage source=/Icons/speaker.png", screen);
            Assert.Contains("\"声音:开\"", screen);
        }

        [Fact]
        public void PlusStepsUpToTheLargestSizeWhichTheStoredPictureHas()
        {
            // From 1600x1200 the plus button steps to 2048x1536, then to 2592x1944, where it is
            // disabled and dimmed to 0.3; a third tap changes nothing.
            Do("tap SizeButtonPlus");
            Assert.Contains("resText \"2048x1536(3.0M)\"", Show());
            Do("tap SizeButtonPlus");
            string screen = Show();
            Assert.Contains("resText \"2592x1944(4.8M)\"", screen);
            Assert.Contains("Button SizeButtonPlus disabled", screen);
            Assert.Contains("sizeimagePlus source=/Icons/plus.png opacity=0.3", screen);
            Do("tap SizeButtonPlus");
            Assert.Contains("resText \"2592x1944(4.8M)\"", Show());
            Do("tap 拍照");
            WaitFor("拍摄完成");
            Assert.Equal("2592x1944", PictureSize(Stored("large*.jpg")[0]));
        }

        [Fact]
        public void MinusStepsDownToTheSmallestSizeAndIsDisabledThere()
        {
            Do("tap SizeButtonMinus");
            Assert.Contains("resText \"1280x960(1.2M)\"", Show());
            Do("tap SizeButtonMinus");
            string screen = Show();
            Assert.Contains("resText \"640x480(0.3M)\"", screen);
            Assert.Contains("Button SizeButtonMinus disabled", screen);
            Assert.Contains("sizeimageMinus source=/Icons/minus.png opacity=0.3", screen);
            // Line ends are normalised so that "\n" right after the name proves the plus button is
            // no longer disabled.
            Assert.Contains("Button SizeButtonPlus\n", screen.Replace("\r", ""));
        }

        [Fact]
        public void CameraButtonSwitchesToTheFrontCameraAndBack()
        {
            Do("tap FrontCamButton");
            string screen = WaitFor("相机就绪");
            Assert.Contains("FrontCamImage source=/Icons/frontcamera.png", screen);
            // The front camera opens at 640x480; switching back restores 1600x1200.
            Assert.Contains("resText \"640x480(0.3M)\"", screen);
            Do("tap FrontCamButton");
            screen = WaitFor("相机就绪");
            Assert.Contains("FrontCamImage source=/Icons/camera.png", screen);
            Assert.Contains("resText \"1600x1200(1.8M)\"", screen);
        }

        [Fact]
        public void SmileShotKeepsLookingUntilAFaceShowsThenShoots()
        {
            Do("tap 笑脸拍");
            WaitFor("未发现面部");
            // After 300 ms the search is still going and nothing is stored.
            Thread.Sleep(300);
            Assert.Contains("未发现面部", Show());
            Assert.Empty(Stored("*.jpg"));

            // The scene command feeds the viewfinder from the PGM file.
            Do("scene " + FaceScene());
            // The oval is centred at 320,200 with half axes 80 and 100, so it spans x 240..400 and
            // y 100..300, which is 161 by 201 pixels inclusive.
            Assert.Contains("Rectangle faceRect margin=240,100,0,0 width=161 height=201", WaitFor("faceRect"));
            WaitFor("拍摄完成");
            Assert.Single(Stored("large*.jpg"));

            // The tracking thread waits to be reused for the next smile shot.
            Do("scene none");
            Do("tap 笑脸拍");
            WaitFor("未发现面部");
            Do("key back");
            WaitFor("停止拍摄");

            // Leaving the screen while tracking releases the camera; the tracking stops, the app runs on.
            Do("tap 笑脸拍");
            WaitFor("未发现面部");
            Assert.Contains("navigated to /PhotoListView.xaml", Do("tap image"));
            // Gives the tracking time to react to the lost camera before checking that the app is
            // still running.
            Do("wait 0.3");
            Assert.False(phone.Closed);
        }

        /// <summary>A bright oval (a lit face) on a dark ground, as a binary PGM file.</summary>
        static string FaceScene()
        {
            // One byte per pixel, row by row, 640 by 480.
            var pixels = new byte[640 * 480];
            for (int y = 0; y < 480; y++)
                for (int x = 0; x < 640; x++)
                    pixels[y * 640 + x] = (byte)((x - 320) * (x - 320) / 6400.0 + (y - 200) * (y - 200) / 10000.0 <= 1 ? 230 : 20);
            string file = Path.Combine(Path.GetTempPath(), "CameraEnhanced.Tests.face.pgm");
            using (var stream = File.Create(file))
            {
                // P5 header: binary greyscale, width, height and a maximum value of 255, followed
                // by the raw pixel bytes.
                byte[] header = System.Text.Encoding.ASCII.GetBytes("P5\n640 480\n255\n");
                stream.Write(header, 0, header.Length);
                stream.Write(pixels, 0, pixels.Length);
            }
            return file;
        }

        [Fact]
        public void TimerShotCountsDownTheChosenDelayThenShoots()
        {
            // Picker index 0 gives a countdown that starts at 1.
            Do("select yanshitime 0");
            Do("tap 定时拍");
            Assert.Contains("yanshiTimeText \"1\"", Show());
            WaitFor("拍摄完成");
            Assert.Single(Stored("large*.jpg"));
        }

        [Fact]
        public void BackCancelsTheDefaultFiveSecondCountdown()
        {
            Do("tap 定时拍");
            Assert.Contains("yanshiTimeText \"5\"", Show());
            // Back cancels the countdown instead of closing the app; after 1.2 s no countdown text
            // is left and nothing was shot.
            Do("key back");
            Assert.False(phone.Closed);
            WaitFor("停止拍摄");
            Thread.Sleep(1200);
            Assert.DoesNotContain("yanshiTimeText", Show());
            Assert.Empty(Stored("*.jpg"));
        }

        [Fact]
        public void BurstTakesTheChosenNumberOfShotsWithTheFlashOff()
        {
            // Picker index 0 gives two shots, each with its thumbnail.
            Do("select lianpaiNumbers 0");
            Do("tap 连拍");
            WaitFor("拍摄完成");
            Assert.Equal(2, Stored("large*.jpg").Length);
            Assert.Equal(2, Stored("thumb*.jpg").Length);
            // The burst left the flash off, so the next tap in the off, on, auto cycle turns it
            // on.
            Do("tap FlashButton");
            Assert.Contains("\"闪光灯: 开\"", Show());
        }

        [Fact]
        public void BurstWithAnIntervalCountsItsShotsAndEnds()
        {
            Do("select lianpaiNumbers 0");
            // With an interval chosen, a counter shows progress (2/2 on the last shot) and is gone
            // once shooting ends.
            Do("select lianpaitimer 1");
            Do("tap 连拍");
            WaitFor("lianpaiNumberText \"2/2\"");
            string screen = WaitFor("拍摄完成");
            Assert.DoesNotContain("lianpaiNumberText", screen);
            Assert.Equal(2, Stored("large*.jpg").Length);
        }

        [Fact]
        public void PickersShowTheirDisplayTextsAndKeepTheChoiceAfterARestart()
        {
            Do("select faceyanshiTime 5");
            Do("select yanshitime 13");
            Do("select lianpaiNumbers 2");
            Do("select lianpaitimer 18");
            // The choices are kept over the restart; "*" after an index marks the selected item.
            Restart();
            string screen = Show();
            Assert.Contains("[5]* TextBlock \"5秒\"", screen);
            Assert.Contains("[13]* TextBlock \"45秒\"", screen);
            Assert.Contains("[14] TextBlock \"1分钟\"", screen);
            Assert.Contains("[2]* TextBlock \"8张\"", screen);
            Assert.Contains("[18]* TextBlock \"30分钟\"", screen);
        }

        [Fact]
        public void DragsMoveTheMenuStripBetweenHelpModesAndSettings()
        {
            // The strip has stops at x=0, -604 (the start) and -960; a 40 pixel drag moves one
            // stop, while the 30 pixel drag leaves it in place.
            Do("drag canvas -40");
            string screen = Show();
            Assert.Contains("Canvas canvas width=1316 height=100 x=-960", screen);
            Assert.Contains("imagebutton1 source=/Icons/back.png", screen);
            Do("drag canvas 30");
            Assert.Contains("x=-960", Show());
            Do("drag canvas 40");
            screen = Show();
            Assert.Contains("x=-604", screen);
            Assert.Contains("imagebutton1 source=/Icons/next.png", screen);
            Do("drag canvas 40");
            // The trailing space keeps "x=0" from matching a longer number.
            Assert.Contains("x=0 ", Show());
            Do("drag canvas -40");
            Assert.Contains("x=-604", Show());
        }

        [Fact]
        public void ArrowTogglesModesAndSettingsAndTheStripIsLockedWhileShooting()
        {
            // Starting at -604, the arrow toggles between -960 and -604.
            Do("tap imagebutton1");
            Assert.Contains("x=-960", Show());
            Do("tap imagebutton1");
            Assert.Contains("x=-604", Show());
            Do("drag canvas 40");
            Assert.Contains("x=0 ", Show());

            // During the 1 second countdown, both drags and the arrow are ignored.
            Do("select yanshitime 0");
            Do("tap 定时拍");
            Do("drag canvas -40");
            Assert.Contains("x=-604", Show());
            Do("tap imagebutton1");
            Assert.Contains("x=-604", Show());
            WaitFor("拍摄完成");
        }

        [Fact]
        public void BackStopsTrackingAndOtherwiseLeavesTheApp()
        {
            Do("tap 笑脸拍");
            WaitFor("未发现面部");
            Do("key back");
            Assert.False(phone.Closed);
            WaitFor("停止拍摄");
            // With nothing left to stop, back closes the app.
            Do("key back");
            Assert.True(phone.Closed);
        }

        [Fact]
        public void LandscapeRightTurnsTheViewfinderAroundAndLandscapeLeftBack()
        {
            // Back camera: landscape right rotates 180 and left rotates 0; the front camera turns
            // the other way, -180.
            Do("rotate LandscapeRight");
            Assert.Contains("background=viewfinderBrush rotation=180", Show());
            Do("rotate LandscapeLeft");
            Assert.Contains("background=viewfinderBrush rotation=0", Show());
            Do("tap FrontCamButton");
            Do("rotate LandscapeRight");
            Assert.Contains("background=viewfinderBrush rotation=-180", Show());
        }

        [Fact]
        public void GalleryButtonSaysTheAlbumIsEmptyOrOpensThePhotoList()
        {
            // With an empty album a message shows instead of the list, and ok leaves the camera
            // screen in place.
            Assert.Contains("message: 相册为空，拍摄几张照片后查看!", Do("tap image"));
            Do("ok");
            Assert.StartsWith("page /MainPage.xaml", Show());
            Do("tap 拍照");
            WaitFor("拍摄完成");
            Assert.Contains("navigated to /PhotoListView.xaml", Do("tap image"));
        }

        [Fact]
        public void HelpButtonOpensTheHelpPage()
        {
            Do("tap 帮助");
            Assert.Contains("PageTitle \"帮助\"", Show());
            Do("key back");
            Assert.StartsWith("page /MainPage.xaml", WaitFor("相机就绪"));
        }
    }
}
