/*
 * Tests for the photo pages that take two photos at different sizes, open the list, and then check
 * the thumbnails, the viewer, Save All into the picture library, Delete All, and edit mode with
 * its checkboxes. Each step is checked against isolated storage (Stored) and the library folder
 * (Library).
 */
using System.IO.IsolatedStorage;
using Xunit;

namespace CameraEnhanced.Tests
{
    /// <summary>The photo list, the viewer and the edit page.</summary>
    public class PhotoTests : AppTest
    {
        /// <summary>Takes a photo at 1600x1200 and one at 1280x960, then opens the list and waits for it to load.</summary>
        void OpenListOfTwoPhotos()
        {
            Do("tap 拍照");
            WaitFor("拍摄完成");
            // The second photo is smaller, so the two pictures can be told apart.
            Do("tap SizeButtonMinus");
            Do("tap 拍照");
            WaitFor("拍摄完成");
            Assert.Contains("navigated to /PhotoListView.xaml", Do("tap image"));
            // The app bar only shows once the list has loaded.
            WaitFor("appbar:");
        }

        [Fact]
        public void ListShowsTheThumbnailsWithTheAppBarAndOpensTheTappedPhoto()
        {
            OpenListOfTwoPhotos();
            string list = Show();
            Assert.Contains("[0] Image source=160x120 picture", list);
            Assert.Contains("[1] Image source=160x120 picture", list);
            Assert.Contains("appbar: [编辑] menu: 全部保存 | 全部删除", list);
            // The tapped index is passed to the viewer as itemindex.
            Assert.Contains("navigated to /PhotoViewer.xaml?itemindex=1", Do("select photolist 1"));
            Do("key back");
            Assert.StartsWith("page /PhotoListView.xaml", Show());
            Do("key back");
            Assert.StartsWith("page /MainPage.xaml", WaitFor("相机就绪"));
        }

        [Fact]
        public void ViewerShowsTheFullPictureOfTheTappedPhoto()
        {
            OpenListOfTwoPhotos();
            string[] thumbs;
            // List index i is paired with the i-th name GetFileNames returns, and each large name
            // is built from its thumbnail's suffix.
            using (var store = IsolatedStorageFile.GetUserStoreForApplication()) thumbs = store.GetFileNames("thumb*.jpg");
            for (int i = 0; i < 2; i++)
            {
                Do("select photolist " + i);
                Assert.Contains("Image photo source=" + PictureSize("large" + thumbs[i].Substring(5)) + " picture", Show());
                Do("key back");
            }
            // The two sizes differ, so a viewer showing the wrong picture would fail.
            Assert.NotEqual(PictureSize("large" + thumbs[0].Substring(5)), PictureSize("large" + thumbs[1].Substring(5)));
        }

        [Fact]
        public void SaveAllPutsEveryFullPictureInThePictureLibrary()
        {
            OpenListOfTwoPhotos();
            Assert.Contains("message: 成功保存了 2 张照片", Do("appbar 全部保存"));
            Do("ok");
            Assert.Equal(2, Library().Length);

            // A library that refuses the picture: its error shows, and the app bar comes back.
            System.Environment.SetEnvironmentVariable("PHONE_PICTURES", Library()[0]);
            string saved = Do("appbar 全部保存");
            Assert.Contains("message: ", saved);
            Assert.DoesNotContain("成功", saved);
            Do("ok");
            Assert.Contains("appbar: [编辑]", Show());
        }

        [Fact]
        public void DeleteAllAsksThenDeletesEveryPictureAndGoesBack()
        {
            OpenListOfTwoPhotos();
            Assert.Contains("message: 你确定要全部删除吗?", Do("appbar 全部删除"));
            // Cancel keeps all four files, two large and two thumbnails.
            Do("cancel");
            Assert.Equal(4, Stored("*.jpg").Length);
            Assert.Contains("appbar: [编辑]", Show());
            Do("appbar 全部删除");
            Assert.Contains("navigated to /MainPage.xaml", Do("ok"));
            Assert.Empty(Stored("*.jpg"));
        }

        [Fact]
        public void EditChecksPhotosSavesAndDeletesTheCheckedOnes()
        {
            OpenListOfTwoPhotos();
            Do("appbar 编辑");
            // The first select checks photo 0 and the second unchecks it; the third checks it
            // again.
            Do("select photolist 0");
            Do("select photolist 0");
            Assert.Contains("[0] CheckBox [ ]", Show());
            Do("select photolist 0");
            string page = Show();
            Assert.Contains("[0] CheckBox [x]", page);
            Assert.Contains("[1] CheckBox [ ]", page);

            // Only the checked photo is saved, so the library holds one picture.
            Assert.Contains("message: 成功保存到系统相册中", Do("appbar 保存"));
            Do("ok");
            Assert.Single(Library());

            // Cancel keeps both items; ok deletes checked photo 0, so only one row is left and the
            // remaining pair stays whole.
            Do("appbar 删除");
            Do("cancel");
            Assert.Contains("[1] CheckBox", Show());
            Do("appbar 删除");
            Do("ok");
            Assert.DoesNotContain("[1] CheckBox", Show());
            string[] large = Stored("large*.jpg"), thumb = Stored("thumb*.jpg");
            Assert.Single(thumb);
            Assert.Equal(new[] { "large" + thumb[0].Substring(5) }, large);

            // Deleting the last photo and going back leaves a list whose app bar has neither edit
            // nor save all.
            Do("select photolist 0");
            Do("appbar 删除");
            Do("ok");
            Do("key back");
            string list = WaitFor("appbar:");
            Assert.StartsWith("page /PhotoListView.xaml", list);
            Assert.DoesNotContain("编辑", list);
            Assert.DoesNotContain("全部保存", list);
        }

        [Fact]
        public void EditMenuSavesAllAndDeletesAllBackToTheCamera()
        {
            OpenListOfTwoPhotos();
            Do("appbar 编辑");
            // The edit page's menu also offers save all and delete all; delete all returns to the
            // camera, where back closes the app.
            Assert.Contains("message: 成功保存了 2 张照片", Do("appbar 全部保存"));
            Do("ok");
            Assert.Equal(2, Library().Length);
            Do("appbar 全部删除");
            Assert.Contains("navigated to /MainPage.xaml", Do("ok"));
            Assert.Empty(Stored("*.jpg"));
            WaitFor("相机就绪");
            Do("key back");
            Assert.True(phone.Closed);
        }
    }
}
