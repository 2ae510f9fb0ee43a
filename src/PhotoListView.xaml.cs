/*
 * Lists the thumb*.jpg thumbnails kept in isolated storage. The tray progress indicator is shown
 * while the list loads and during long menu actions. OnNavigatedTo starts a BackgroundWorker, and
 * its completion handler binds dataSource to the list and builds the app bar. The edit button
 * passes dataSource to the edit page through PhoneApplicationService state, and tapping an item
 * opens the viewer with the item's index. The static file class holds the storage helpers: loading
 * and saving settings with DataContract serialization, exporting large* files to the media
 * library, and deleting thumbnail/large pairs, which share the name that follows a five-character
 * prefix.
 */
namespace CameraEnhanced
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Windows;
    using Microsoft.Phone.Controls;
    using Microsoft.Phone.Info;
    using Microsoft.Phone.Shell;
    using Microsoft.Xna.Framework.Media;
    using System.Windows.Media.Imaging;

    public partial class PhotoListView : PhoneApplicationPage
    {
        /// <summary>
        /// A single indicator is shared by every handler, and each one toggles IsVisible.
        /// </summary>
        ProgressIndicator prog;
        
        public PhotoListView()
        {
            InitializeComponent();
            
            // The tray must be visible for its progress indicator to appear; opacity 0 leaves the
            // tray itself transparent.
            SystemTray.SetIsVisible(this, true);
            SystemTray.SetOpacity(this, 0);
            
            prog = new ProgressIndicator();
            prog.IsVisible = false;
            prog.IsIndeterminate = true;
            prog.Text = "稍等...";
            
            SystemTray.SetProgressIndicator(this, prog);
        }

        /// <summary>
        /// Filled by loading, bound to the list after loading finishes, and handed to the edit page
        /// by reference. OnBackKeyPress clears it and sets it to null.
        /// </summary>
        ObservableCollection<ItemViewImages> dataSource = new ObservableCollection<ItemViewImages>();

        /// <summary>
        /// Runs on every arrival, including returns from the viewer and the editor, so the list is
        /// rebuilt from storage each time.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            prog.IsVisible = true;

            BackgroundWorker bw = new BackgroundWorker();
            bw.DoWork += new DoWorkEventHandler(bw_LoadPhotos);
            bw.RunWorkerCompleted += new
                RunWorkerCompletedEventHandler(bw_LoadPhotosCompleted);
            bw.RunWorkerAsync();

            base.OnNavigatedTo(e);
        }

        private void bw_LoadPhotosCompleted(object sender,
            RunWorkerCompletedEventArgs e)
        {
            // The loading work was queued on this same dispatcher earlier, so this callback runs
            // after it, and LoadAppbar sees the full item count.
            Dispatcher.BeginInvoke(() => 
            {
                prog.IsVisible = false;
                photolist.DataContext = dataSource;

                LoadAppbar();
            });
        }

        void bw_LoadPhotos(object sender, DoWorkEventArgs e)
        {   
            // The worker thread only queues this delegate; the BitmapImage creation and the
            // changes to the bound collection run on the UI thread.
            Dispatcher.BeginInvoke(() =>
            {
                // Clearing first keeps repeated navigations from adding duplicate items.
                dataSource.Clear();

                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string[] fileNames = new string[0];

                    try
                    {
                        // If listing fails, the array stays empty and no items are added.
                        fileNames = isoStore.GetFileNames("thumb*.jpg");
                    }
                    catch
                    {

                    }

                    using (IsolatedStorageFile isoStore2 = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (fileNames.Length > 0)
                        {
                            foreach (string file in fileNames)
                            {
                                // Stops at the first file for which no more than 40,000,000 bytes
                                // of headroom remain, leaving a partial list. Example: a limit of
                                // 90,000,000 with 60,000,000 in use leaves 30,000,000, so loading
                                // breaks.
                                if ((DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage) > 40000000)
                                {
                                    using (var fs = isoStore2.OpenFile(file, FileMode.Open, FileAccess.Read))
                                    {
                                        var src = new BitmapImage();
                                        src.SetSource(fs);

                                        // LineOne and Text both hold the thumbnail file name;
                                        // LineSix is the image that the item template binds to.
                                        var newPhotoItem = new ItemViewImages()
                                        {
                                            LineOne = file,
                                            Text = file,
                                            LineSix = src
                                        };
                                        dataSource.Add(newPhotoItem);
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }); 
        }

        /// <summary>
        /// Synchronous variant that fills both dataSource and the ListBox Items directly, with a
        /// 30,000,000-byte headroom threshold.
        /// </summary>
        private void LoadPhotos()
        {
            prog.IsVisible = true;

            var isoStore = IsolatedStorageFile.GetUserStoreForApplication();

            string[] fileNames = new string[0];

            try
            {
                fileNames = isoStore.GetFileNames("thumb*.jpg");
            }
            catch
            { 
            
            }

            var isoStore2 = IsolatedStorageFile.GetUserStoreForApplication();
            photolist.Items.Clear();
            dataSource.Clear();

            if (fileNames.Length > 0)
            {
                foreach (string file in fileNames)
                {
                    if ((DeviceStatus.ApplicationMemoryUsageLimit - DeviceStatus.ApplicationCurrentMemoryUsage) > 30000000)
                    {
                        System.IO.Stream myStream = isoStore2.OpenFile(file, FileMode.Open, FileAccess.Read);

                        var src = new BitmapImage();
                        src.SetSource(myStream);

                        ItemViewImages newPhotoItem = new ItemViewImages()
                        {
                            LineOne = file,
                            Text = file,
                            LineSix = src
                        };
                        dataSource.Add(newPhotoItem);
                        photolist.Items.Add(newPhotoItem);
                        myStream.Dispose();
                        myStream.Close();
                    }
                    else
                    {
                        return;
                    }
                }
            }

            isoStore.Dispose();
            isoStore2.Dispose(); 

            prog.IsVisible = false;
        }

        private void LoadAppbar()
        {
            // A new bar replaces the old one on each load, so the handlers attached below are not
            // added twice to one bar.
            ApplicationBar = new ApplicationBar()
            {
                IsMenuEnabled = true,
                IsVisible = true
            };

            ApplicationBarIconButton editbar = new ApplicationBarIconButton(new Uri("Images/appbar.edit.rest.png", UriKind.Relative));
            editbar.Text = "编辑";
            editbar.Click += editbar_Click;

            ApplicationBarMenuItem menudeleteall = new ApplicationBarMenuItem();
            menudeleteall.Text = "全部删除";
            menudeleteall.Click += deleteallmenu_Click;

            ApplicationBarMenuItem menusaveall = new ApplicationBarMenuItem();
            menusaveall.Text = "全部保存";
            menusaveall.Click += Savemenu_Click;

            // Commands are added only when items exist, so an empty list shows a bar with no
            // buttons or menu items.
            if (dataSource.Count > 0)
            {
                ApplicationBar.Buttons.Add(editbar);
                ApplicationBar.MenuItems.Add(menusaveall);
                ApplicationBar.MenuItems.Add(menudeleteall);
            }
            
            prog.IsVisible = false;
        }

        /// <summary>
        /// Opens the edit page. The progress indicator and the bar stay hidden here; returning
        /// triggers OnNavigatedTo, whose reload builds a new visible bar.
        /// </summary>
        void editbar_Click(object sender, EventArgs e)
        {
            prog.IsVisible = true;
            ApplicationBar.IsVisible = false;

            // The State dictionary's Add throws on an existing key, so any earlier entry is
            // removed first.
            if (PhoneApplicationService.Current.State.ContainsKey("photolist"))
            {
                PhoneApplicationService.Current.State.Remove("photolist");
            }

            PhoneApplicationService.Current.State.Add("photolist", dataSource);

            NavigationService.Navigate(new Uri("/PhotoEditView.xaml", UriKind.Relative)); 
        }
        
        /// <summary>
        /// Drops the shared state entry and the list. The event is not cancelled, so back
        /// navigation goes ahead.
        /// </summary>
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (PhoneApplicationService.Current.State.ContainsKey("photolist"))
            {
                PhoneApplicationService.Current.State.Remove("photolist");
            }

            dataSource.Clear(); 
            dataSource = null;
        }
        
        void Savemenu_Click(object sender, EventArgs e)
        {
            prog.IsVisible = true;
            ApplicationBar.IsVisible = false;

            // Runs on the UI thread and returns only after every large* file has been exported.
            file.exportOneAlbum("one");

            prog.IsVisible = false;
            ApplicationBar.IsVisible = true;
        }
        
        void deleteallmenu_Click(object sender, EventArgs e)
        {
            prog.IsVisible = true;
            ApplicationBar.IsVisible = false;

            // OK deletes every .jpg in the storage root and leaves the page when possible; Cancel
            // only restores the bar.
            MessageBoxResult mResult = MessageBox.Show("你确定要全部删除吗?", "", MessageBoxButton.OKCancel);

            if (mResult == MessageBoxResult.OK)
            {
                prog.IsVisible = true;
                file.deleteOneAlbum("files");

                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }

            prog.IsVisible = false;
            ApplicationBar.IsVisible = true;
        }
        
        private void photolist_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Resetting SelectedIndex to -1 below raises this event again, and this guard turns
            // that second call into a no-op.
            if (photolist.SelectedIndex < 0)
            {
                return;
            }

            prog.IsVisible = true;
            // The index refers to dataSource order, because the list is bound to that collection.
            Uri url = new Uri("/PhotoViewer.xaml?itemindex=" + photolist.SelectedIndex.ToString(), UriKind.Relative);
            NavigationService.Navigate(url);

            // Clearing the selection lets the same item be tapped again after returning.
            photolist.SelectedIndex = -1;
        }
    }

    /// <summary>
    /// Static storage helpers. Thumbnail and large names pair by the text after their first five
    /// characters, for example "thumb42.jpg" and "large42.jpg".
    /// </summary>
    public class file
    {
        // Get object in file.
        private static object _thisLock = new object();
        /// <summary>
        /// Returns default(T) when the file is missing or cannot be read. Errors are queued to the
        /// dispatcher, so this can be called from any thread.
        /// </summary>
        public static T LoadSetting<T>(string fileName)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Check if file exists
                if (!isoStore.FileExists(fileName))
                {
                    return default(T);
                }

                try
                {
                    // The shared lock keeps a read from overlapping a SaveSetting write within
                    // this process.
                    lock (_thisLock)
                    {
                        using (IsolatedStorageFileStream stream = isoStore.OpenFile(fileName, FileMode.Open, FileAccess.Read))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                            T data = (T)serializer.ReadObject(stream);
                            return data;
                        }
                    }
                }

                catch (SerializationException se)
                {
                    // SerializationException is caught before the general handler so that a
                    // malformed file gets its own message.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(string.Format("Serialize file error {0}:{1}", se.Message, fileName));
                    });
                    return default(T);
                }

                catch (Exception e)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show(string.Format("Load file error {0}:{1}", e.Message, fileName));
                    });
                    return default(T);
                }
            }
        }

        // Save an object to file.
        public static void SaveSetting<T>(string fileName, T dataToSave)
        {
            // CreateFile replaces an existing file. Errors are shown by a message box called
            // directly, not through the dispatcher.
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                try
                {
                    lock (_thisLock)
                    {
                        using (IsolatedStorageFileStream stream = isoStore.CreateFile(fileName))
                        {
                            DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                            serializer.WriteObject(stream, dataToSave);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(string.Format("Save file error {0}:{1}", e.Message, fileName));
                }
            }
        }
        
        /// <summary>
        /// Exports every large*.jpg in the root. An exception from one export leaves the loop, so
        /// no success message is shown; its error is shown instead.
        /// </summary>
        public static void exportOneAlbum(string Albumname)
        {
            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            string strQ = "large*.jpg";
            string[] fileNames = isoFile.GetFileNames(strQ);
            isoFile.Dispose();

            int count = 0;

            try
            {
                foreach (string file in fileNames)
                {
                    exportonePicture(file);
                    count++;
                }
            }
            catch (Exception e)
            {
                ShowMessage(e.Message);
            }
            // This check holds whenever every export returns normally; with zero files the message
            // reports 0.
            if (fileNames.Length == count)
            {
                ShowMessage("成功保存了 " + count.ToString() + " 张照片");
            }
        }

        public static void exportonePicture(string filename)
        {
            // For "large42.jpg", getfilename gives "42.jpg" and the name rebuilt here is
            // "large42.jpg" again.
            string largefilename = "large" + getfilename(filename);

            IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
            IsolatedStorageFileStream isoFileStream = isoFile.OpenFile(largefilename, FileMode.Open, FileAccess.Read);
            
            string[] names = filename.Split('.');
            string name = string.Empty;

            // The saved name is a timestamp down to ten-thousandths of a second plus the text
            // after the last dot; a name with no dot keeps the whole name as its extension.
            name = DateTime.Now.ToString("yyyyMMddHHmmssffff") + "." + names.Last();
            
            MediaLibrary library = new MediaLibrary();

            // The stream and the store are closed also when the library refuses the picture.
            try
            {
                //Adds photo into Pictures
                library.SavePicture(name, isoFileStream);
            }
            finally
            {
                isoFileStream.Close();
                isoFile.Dispose();
            }
        }

        /// <summary>
        /// Does nothing when the file is absent, and swallows any failure to delete it.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isoStore.FileExists(fileName))
                {
                    try
                    {
                        isoStore.DeleteFile(fileName);
                    }
                    catch
                    {

                    }
                }
            }
        }

        /// <summary>
        /// Removes each .jpg in the root together with its "large" counterpart. Example:
        /// "thumb42.jpg" also removes "large42.jpg", and "large42.jpg" itself is found again and
        /// skipped as missing. If listing fails, consistencyCheck runs on the given name as a
        /// directory.
        /// </summary>
        public static void deleteOneAlbum(string Albumname)
        {
            try
            {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                string strQ = "*.jpg";
                string[] fileNames = isoFile.GetFileNames(strQ);
                isoFile.Dispose();

                foreach (string file in fileNames)
                {
                    deleteonepicture(Albumname, file);
                }
            }
            catch
            {
                consistencyCheck(Albumname);
            }
        }

        /// <summary>
        /// Errors from either deletion are swallowed, and the name must have at least five
        /// characters.
        /// </summary>
        public static void deleteonepicture(string albumname, string filename)
        {
            try
            {
                DeleteFile(filename);

                string smallfilename = getfilename(filename);

                DeleteFile("large" + smallfilename);
            }
            catch
            {
                
            }
        }
        
        /// <summary>
        /// Reads fixed offsets: a three-letter weekday at 0, a month abbreviation at 4, a two-digit
        /// day at 8, the time at 11, a five-character zone at 20, and the year at 25. A string
        /// shorter than 30 characters makes Substring throw.
        /// </summary>
        public static DateTime ParseDateTime(string date)
        {
            string _Day = date.Substring(0, 3).Trim();
            string _Month = date.Substring(4, 3).Trim();
            string _Date = date.Substring(8, 2).Trim();
            string _Time = date.Substring(11, 9).Trim();
            string _Zone = date.Substring(20, 5).Trim();
            string _Year = date.Substring(25, 5).Trim();
            string _Combine = string.Format("{0}-{1}-{2} {3} {4}", _Date, _Month, _Year, _Time, _Zone);

            // The rebuilt "day-month-year time zone" string is parsed under the invariant culture,
            // whose month names are English, then converted with ToLocalTime.
            DateTime dt = DateTime.Parse(_Combine, CultureInfo.InvariantCulture).ToLocalTime();

            return dt;
        }
        
        public static void ShowMessage(string message)
        {
            // The message is queued, so this returns before it is shown and can be called from a
            // background thread.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(message);
            });  
        }
        
        // 检测所有目录的完整性
        // check all directories integrality
        public static void CheckAllAlbum()
        {
            // Runs consistencyCheck on every top-level directory except Shared, Videos and Files.
            IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication();
            string[] albums = isFile.GetDirectoryNames();
            isFile.Dispose();
            if (albums.Length > 0)
            {
                foreach (var album in albums)
                {
                    if (album != "Shared" && album != "Videos" && album != "Files")
                    {
                        consistencyCheck(album);
                    }
                }
            }
        }
        
        public static string getfilename(string filename)
        {
            // Drops the first five characters; names shorter than five characters make Substring
            // throw. Example: "thumb42.jpg" becomes "42.jpg".
            string smallfilename = filename.Substring(5, filename.Length - 5);
            return smallfilename;
        }
        
        /// <summary>
        /// Empties and removes each directory's "small" subfolder. Any exception stops the pass and
        /// removes the "Upgrade" application setting.
        /// </summary>
        public static void UpgradeCheck()
        {
            try
            {
                IsolatedStorageFile isFile = IsolatedStorageFile.GetUserStoreForApplication();
                string[] albums = isFile.GetDirectoryNames();
                if (albums.Length > 0)
                {
                	foreach (string album in albums)
                	{
                		// Delete the small dirs and files
                		if (album != "Shared" && album != "Videos" && album != "Files")
                		{	
                			// Builds the mask "album\small\*.*".
                			string _mask = Path.Combine(album + "\\" + "small", "*.*");
                			List<string> _files = new List<string>();
                			try { _files = isFile.GetFileNames(_mask).ToList(); }
                			catch { }
                			foreach (string _file in _files)
                			{
                				string filename = Path.Combine(album + "\\" + "small", _file);
                				file.DeleteFile(filename);
                			}
                		}
                		
                		// Runs for every directory, including the three excluded above, but acts
                		// only where a "small" subfolder exists.
                		IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
                		if (isoStore.DirectoryExists(album + "\\" + "small"))
                		{
                			isoStore.DeleteDirectory(album + "\\" + "small");
                		}
                		isoStore.Dispose();
                	}
                }
                isFile.Dispose();
            }
            catch
            {
                // remove 'upgrade'
                IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
                if (settings.Contains("Upgrade"))
                {
                    settings.Remove("Upgrade");
                }
            }
        }
        
        /// <summary>
        /// Collects the file names in the directory and in its "thumb" subfolder, and deletes every
        /// name missing from either list from both. Example: "a.jpg" and "b.jpg" at the top with
        /// only "a.jpg" under thumb deletes the album's "b.jpg". A failed listing puts the
        /// placeholder "empty.jpg" into that list.
        /// </summary>
        public static void consistencyCheck(string albumname)
        {
            IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication();
            if (isoStore.DirectoryExists(albumname))
            {
                string _mask = Path.Combine(albumname, "*.*");
                string _mask2 = Path.Combine(albumname + "\\thumb", "*.*");
                List<string> _files = new List<string>();
                try { _files = isoStore.GetFileNames(_mask).ToList(); }
                catch { _files.Add("empty.jpg"); }

                List<string> _files2 = new List<string>();
                try { _files2 = isoStore.GetFileNames(_mask2).ToList(); }
                catch { _files2.Add("empty.jpg"); }
                // The store is disposed before the deletion calls, which open their own stores.
                isoStore.Dispose();
                List<string> filesList = new List<string>();

                // Builds the union of both lists without duplicates.
                foreach (var file in _files)
                {
                    if (!filesList.Contains(file))
                    {
                        filesList.Add(file);
                    }
                }
                foreach (var file2 in _files2)
                {
                    if (!filesList.Contains(file2))
                    {
                        filesList.Add(file2);
                    }
                }

                if (filesList.Count > 0)
                {
                    foreach (string _file in filesList)
                    {
                        // A name present in only one of the two lists counts as an unmatched pair.
                        if (!_files2.Contains(_file) || !_files.Contains(_file))
                        {
                            // on of the file is missing
                            // deleting corressponding file		
                            DeleteFile(Path.Combine(albumname, _file));
                            DeleteFile(Path.Combine(albumname + "\\thumb", _file));
                        }
                    }
                }
            }
            else
            {
                isoStore.Dispose();
            }
        }
    }
}
