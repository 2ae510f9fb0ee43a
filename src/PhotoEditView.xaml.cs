/*
 * Shows a checkable list of photo items handed over through the application state under
 * "photolist", and acts on them from the app bar. The constructor shows a wait indicator in the
 * tray; the Loaded handler takes the collection out of state, binds it to photolist, hides the
 * indicator and builds the app bar. Tapping an item toggles its isCheck flag, and the save and
 * delete buttons then walk dataSource, passing each checked item's Text to the file object. The
 * two menu items each make one call on that object instead of walking the list. Pressing back
 * discards the list and any leftover state entry.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Resources;
using Microsoft.Xna.Framework.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace CameraEnhanced
{
    public partial class PhotoEditView : PhoneApplicationPage
    {
        /// <summary>
        /// Replaced by the collection from page state on load, by a filtered copy after a delete,
        /// and set to null on back key press.
        /// </summary>
        private ObservableCollection<ItemViewImages> dataSource = new ObservableCollection<ItemViewImages>();
        //ProgressIndicator类
        private ProgressIndicator prog;
        MediaLibrary library = new MediaLibrary();

        // 构造函数
        public PhotoEditView()
        {
            InitializeComponent();
            // 启用系统托盘显示
            SystemTray.SetIsVisible(this, true);

            // 设置系统托盘透明度
            SystemTray.SetOpacity(this, 0);

            //ProgressIndicator的类实例化
            prog = new ProgressIndicator();
            prog.IsVisible = false;
            prog.IsIndeterminate = true;
            prog.Text = "请稍等...";

            // The indicator is configured hidden, attached to the tray, then shown, so the wait
            // text stays up until Loaded hides it.
            SystemTray.SetProgressIndicator(this, prog);
            prog.IsVisible = true;
        }

        /// <summary>
        /// Neither calls the base method nor sets e.Cancel, so the back navigation still proceeds
        /// after the cleanup.
        /// </summary>
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            prog.IsVisible = false;
            if (PhoneApplicationService.Current.State.ContainsKey("photolist"))
            {
                PhoneApplicationService.Current.State.Remove("photolist");
            }
            dataSource.Clear();
            dataSource = null;
        }

        //PhoneApplicationPage类
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {

            // The key is removed right after reading so the collection is consumed once; if it is
            // absent, dataSource stays the empty collection created with the page.
            if (PhoneApplicationService.Current.State.ContainsKey("photolist"))
            {
                dataSource = PhoneApplicationService.Current.State["photolist"] as ObservableCollection<ItemViewImages>;
                PhoneApplicationService.Current.State.Remove("photolist");
                photolist.ItemsSource = dataSource;
            }
            prog.IsVisible = false;
            // A new ApplicationBar is created on each Loaded event, replacing the previous one, so
            // click handlers are not attached twice when the page loads again.
            LoadAppbar();
        }

        /// <summary>
        /// 提供图片多选功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void photolist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The list acts as a toggle, not a selection: the tapped item's isCheck flips, then
            // SelectedIndex is reset to -1 so tapping the same item again fires this handler
            // again. The reset itself re-enters with -1, which this check skips. Indexing
            // dataSource works because photolist is bound to it, so positions match.
            if (photolist.SelectedIndex != -1)
            {
                if (dataSource[photolist.SelectedIndex].isCheck)
                {
                    dataSource[photolist.SelectedIndex].isCheck = false;
                }
                else if (!(dataSource[photolist.SelectedIndex].isCheck))
                {
                    dataSource[photolist.SelectedIndex].isCheck = true;
                }
                photolist.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// 程序栏的加载【保存、删除、全部删除、全部保存按钮】
        /// </summary>
        private void LoadAppbar()
        {
            // Buttons appear in the order added, save then delete; the menu lists save all before
            // delete all.
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.IsVisible = true;
            ApplicationBarIconButton save = new ApplicationBarIconButton(new Uri("/Images/appbar.save.rest.png", UriKind.Relative));
            save.Text = "保存";
            save.Click += new EventHandler(save_Click);
            save.IsEnabled = true;
            ApplicationBarIconButton delete = new ApplicationBarIconButton(new Uri("/Images/appbar.delete.rest.png", UriKind.Relative));
            delete.Text = "删除";
            delete.Click += new EventHandler(delete_Click);
            delete.IsEnabled = true;
            ApplicationBarMenuItem menudeleteall = new ApplicationBarMenuItem();
            menudeleteall.Text = "全部删除";
            menudeleteall.Click += new EventHandler(deleteallmenu_Click);
            ApplicationBarMenuItem menusaveall = new ApplicationBarMenuItem();
            menusaveall.Text = "全部保存";
            menusaveall.Click += new EventHandler(Savemenu_Click);
            ApplicationBar.Buttons.Add(save);
            ApplicationBar.Buttons.Add(delete);
            ApplicationBar.MenuItems.Add(menusaveall);
            ApplicationBar.MenuItems.Add(menudeleteall);
        }
        /// <summary>
        /// 全部删除菜单实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteallmenu_Click(object sender, EventArgs e)
        {
            {
                prog.IsVisible = true;
                // The bar is hidden while the confirmation is open and restored on both OK and
                // Cancel.
                ApplicationBar.IsVisible = false;
                MessageBoxResult result = MessageBox.Show("你确定要全部删除吗?", "", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    prog.IsVisible = true;
                    file.deleteOneAlbum("all");
                    // Navigates forward to the main page rather than going back.
                    NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                }
                prog.IsVisible = false;
                ApplicationBar.IsVisible = true;
            }
        }

        /// <summary>
        /// 全部保存菜单实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Savemenu_Click(object sender, EventArgs e)
        {
            {
                // An exception from the export skips the two restoring lines, leaving the
                // indicator shown and the bar hidden.
                prog.IsVisible = true;
                ApplicationBar.IsVisible = false;

                file.exportOneAlbum("one");
                prog.IsVisible = false;
                ApplicationBar.IsVisible = true;
            }
        }
        /// <summary>
        /// 删除按钮实现
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void delete_Click(object sender, EventArgs e)
        {
            {
                MessageBoxResult result = MessageBox.Show("你确定要删除吗?", "", MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    prog.IsVisible = true;
                    //遍历选择的图片并删除
                    foreach (ItemViewImages item in dataSource)
                    {
                        if (item.isCheck)
                        {
                            file.deleteonepicture("one", item.Text);
                        }
                    }
                    // Runs once after all checked pictures have been passed to the file object,
                    // not per item.
                    file.consistencyCheck("all");
                    //重新初始化dataSource
                    {
                        // A new collection is built instead of removing items inside the foreach,
                        // because changing an ObservableCollection while enumerating it throws.
                        // With A checked, B unchecked and C checked, kept holds only B.
                        ObservableCollection<ItemViewImages> kept = new ObservableCollection<ItemViewImages>();
                        foreach (ItemViewImages item in dataSource)
                        {
                            if (!(item.isCheck))
                            {
                                kept.Add(item);
                            }
                        }
                        dataSource = kept;
                        // Rebinding is needed because photolist still points to the old collection
                        // object. Cancel skips all of this and leaves the list unchanged.
                        photolist.ItemsSource = dataSource;
                    }

                }

                prog.IsVisible = false;
            }
        }

        /// <summary>
        /// 导出图片
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void save_Click(object sender, EventArgs e)
        {
           
                prog.IsVisible = true;

                // With nothing checked, nothing is exported but the message still appears. Checks
                // are kept after saving. A failed export shows its error instead.
                try
                {
                    // An exception stops the loop, so items checked before the failing one stay
                    // exported while later ones are not.
                    foreach (ItemViewImages item in dataSource)
                    {
                        if (item.isCheck)
                        {
                        
                            file.exportonePicture(item.Text);
                        }
                    }
                    MessageBox.Show("成功保存到系统相册中");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                // Reached after both success and error, since the catch handles the exception.
                prog.IsVisible = false;

        }
    }
}
