/*
 * Settings window that loads program options from Window1.mySettings, Window1.watchDirs, the
 * registry Run key and the database file size into its controls, and lets the user manage watched
 * folders, autostart, tray minimizing and database upkeep. Autostart, minimize-to-tray, subfolder
 * flags and added or removed folders are written as soon as the user clicks, while extensions,
 * notification type and start-minimized are written only in Window_Closing. Closing first cleans
 * the extension list through extensionList_checking, which sets toClose; if characters had to be
 * stripped the close is cancelled, otherwise settings are saved and the application restarts.
 * Folder handlers index _WatcherCollection with watcherList.SelectedIndex, so both must keep the
 * same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Forms;
using System.IO;
using System.Text.RegularExpressions;
using System.Data.SQLite;
using Microsoft.Win32;
using System.Collections.ObjectModel;

namespace FileTagger
{
    /// <summary>
    /// Interaction logic for WinSettings.xaml
    /// </summary>
    public partial class WinSettings : Window
    {
        /// <summary>
        /// Set by extensionList_checking and read by Window_Closing; false means the last check
        /// stripped characters, so the window must stay open for the user to review them.
        /// </summary>
        private bool toClose = true;
        /// <summary>
        /// Rows for watched folders, filled from Window1.watchDirs on load and kept in step with
        /// the folders table by the add, delete and subfolder handlers; watcherList.SelectedIndex
        /// is used as an index into it.
        /// </summary>
        ObservableCollection<WatcherInsertData> _WatcherCollection = new ObservableCollection<WatcherInsertData>();
        /// <summary>
        /// One watched folder: display text for its drive, the folder path, and whether subfolders
        /// are included, which matches the folders.sub_folder value 'true' or 'false'.
        /// </summary>
        public class WatcherInsertData
    {
        public string device { get; set; }
        public string path { get; set; }
        public bool checkboxValue { get; set; }
    }
        
        public WinSettings()
        {
            InitializeComponent();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            extensionList.Text = Window1.mySettings["extn"];
   

            if (Window1.watchDirs.Length > 0)
            {
                foreach( string[] str in Window1.watchDirs )
                {
                    
                    // Each watchDirs entry is {path, "true"/"false"}; bool.Parse throws on any
                    // other text. The device text here is just the first three characters, so
                    // "D:\Music" shows as "D:\" without the label that addWatcher_Click adds.
                    WatcherInsertData watcher = new WatcherInsertData() { device = str[0].Substring(0, 3), path = str[0], checkboxValue = bool.Parse(str[1]) };
                    _WatcherCollection.Add(watcher);
                }
            }
           
            // Checkboxy pobieramy z kluczy, a nie iteracyjnie - jak wykonano w przypadku watcherList
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(regKey);
            // Autostart counts as on if any value named appName exists under the Run key; its
            // contents are not compared with the current executable path.
            if (rk.GetValue(appName) != null)
                {checkBoxStart.IsChecked = true;}
            rk.Close();

            if (Window1.mySettings["start_mini"] == "1")
                {checkBoxStartMinimized.IsChecked = true;}

            if (Window1.mySettings["minimize"] == "true")
                {checkBoxCloseAsMinimize.IsChecked = true;}
                
            if(Window1.mySettings["notify_type"]=="0")
                {notifyType_b1.IsChecked = true;} 
            else if(Window1.mySettings["notify_type"]=="1")
                {notifyType_b2.IsChecked = true;}    
            else if(Window1.mySettings["notify_type"]=="2")
                {notifyType_b3.IsChecked = true;}

            // The database file sits beside the executable; its size is shown in readable units
            // and refreshed again after VACUUM.
            FileInfo SystemFiles = new FileInfo(System.Windows.Forms.Application.StartupPath + "/SystemFiles.db3");
            dbFileSize.Content = DriveUtils.humanFileSize(SystemFiles.Length);
       }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cleaning runs before the toClose test so that a close attempt with bad characters
            // both strips them and stops the close; the next attempt then finds clean text and
            // goes ahead.
            extensionList_checking();

            if (!toClose)
            { e.Cancel = true; return; }

            // Defaults to "1" if no radio button is checked.
            string notify="1";
            string startMini;
            
            if(notifyType_b1.IsChecked==true)
                notify="0";
            else if(notifyType_b2.IsChecked==true)
                notify="1";
            else if(notifyType_b3.IsChecked==true)
                notify="2";

            if (checkBoxStartMinimized.IsChecked.Value == true)
                startMini = "1";
            else
                startMini = "0";

            // The minimize flag and autostart are not written here, since their click handlers
            // already saved them.
            SQLiteCommand cmd = Window1.conn.CreateCommand();
            cmd.CommandText = "UPDATE settings SET value=@extn WHERE item='extn';";
            cmd.CommandText += "UPDATE settings SET value='" + notify +
                            "' WHERE item='notify_type';";
            cmd.CommandText += "UPDATE settings SET value='"+startMini+
                            "' WHERE item='start_mini';";
            // Only the extension text is bound as a parameter; the other two values are always one
            // of the fixed digits built above.
            cmd.Parameters.AddWithValue("@extn", extensionList.Text);
            cmd.ExecuteNonQuery();

            // podmiana na zmienione dane bez zamykania okna i restartu aplikacji
            // extn notify_type start_mini
            Window1.mySettings["extn"] = extensionList.Text;
            // Keeping mySettings in step matters because any other code reading it before the
            // restart would otherwise see old values.
            Window1.mySettings["notify_type"] = notify;
            Window1.mySettings["start_mini"] = startMini;

            Everything.message("Zmiana ustawień",
                         "Niektóre ustawienia (np. monitorowanie folderów i rozszerzeń) wymagają ponownego" +
                         "\nuruchomienia programu, aby przyniosły zamierzony skutek.\nProgram sam się zrestartuje.", "warn");
            // Every successful close ends here, even with nothing changed: Application.Restart
            // starts a new instance and Shutdown ends the current WPF application.
            System.Windows.Forms.Application.Restart();
            System.Windows.Application.Current.Shutdown();
        }

        private void extensionList_checking()
        {
            // Normalizes the list and flags bad characters. Example: "JPG, png,,jpg" becomes "jpg
            // png  jpg" after the comma swap, splits into jpg, png, jpg and is joined back as "jpg
            // png"; ".mp3" passes through that and is then caught below.
            extensionList.Text = extensionList.Text.ToLower();
            // zamiana przecinków na spacje i usuwanie powtarzających się znaków
            extensionList.Text = Regex.Replace(extensionList.Text, @"[,]", " ");
            string[] extensions = extensionList.Text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            extensionList.Text = string.Join(" ", extensions.Distinct().ToArray());

            // \w covers letters, digits and underscore, so only those and single spaces survive;
            // ".mp3 *.txt" becomes "mp3 txt" and toClose turns false.
            if (Regex.IsMatch(extensionList.Text, @"[^\w ]"))
            {
                extensionList.Text = Regex.Replace(extensionList.Text, @"[^\w ]", "");
                toClose = false;
                System.Windows.MessageBox.Show("Wpisałeś niedozwolone znaki w poszukiwanych rozszerzeniach.\nNiedozwolone znaki zostały usunięte.\nSprawdź, czy wszystko wygląda wporządku.",
                                "Zmieniono znaki",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);
            }
            else
            { toClose = true; }
        }

        /// <summary>
        /// The same check runs when the text box is left, so the user sees stripped characters
        /// before trying to close.
        /// </summary>
        private void extensionList_leaving(object sender, RoutedEventArgs e)
        { extensionList_checking(); }

        private void addWatcher_Click(object sender, RoutedEventArgs e)
        {
            FolderBrowserDialog browserDialog = new FolderBrowserDialog();
            browserDialog.ShowNewFolderButton = true;
            if (browserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                SQLiteCommand cmd = Window1.conn.CreateCommand();
                // First rejects an exact repeat of a path already in the folders table.
                cmd.CommandText = "SELECT path FROM folders WHERE path=@path";
                cmd.Parameters.AddWithValue("@path", browserDialog.SelectedPath);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                if (rdr.HasRows)
                { System.Windows.MessageBox.Show("Podaną lokalizację już nasłuchujesz."); }
                else
                {
                    Boolean allowWatch = true;
                    cmd = Window1.conn.CreateCommand();
                    cmd.CommandText = "SELECT path FROM folders WHERE sub_folder='true'";
                    rdr = cmd.ExecuteReader();
                    // Then rejects a folder already covered by one watched with subfolders;
                    // TrimEnd keeps a drive root working, since "C:\" becomes "C:" plus "\" and so
                    // covers every folder on C.
                    while (rdr.Read())
                    {
                        // A path-prefix test ending at a separator, so "C:\Data" covers
                        // "C:\Data\2009" but not "C:\Data2".
                        if ((browserDialog.SelectedPath + "\\").StartsWith(rdr["path"].ToString().TrimEnd('\\') + "\\"))
                        {
                            System.Windows.MessageBox.Show("Podaną lokalizację już nasłuchujesz");
                            allowWatch = false;
                            break;
                        }
                    }

                    if (allowWatch){
                        // driveInfo is given the drive letter and returns a dictionary whose
                        // "letter", "name" and "id" entries are used below; a non-empty volume
                        // name is shown in brackets, for example "D:\ (Backup)".
                        Dictionary<string,string> drive = DriveUtils.driveInfo(browserDialog.SelectedPath.Substring(0, 1));
                        string labelName = "";
                        if (drive["name"] != "") { labelName = " (" + drive["name"] + ")"; }
                        WatcherInsertData watcher=new WatcherInsertData() 
                        { device = drive["letter"] + ":\\" + labelName, path = browserDialog.SelectedPath, checkboxValue = false };
                        _WatcherCollection.Add(watcher);

                        cmd = Window1.conn.CreateCommand();
                        // New folders start without subfolders; the user turns them on through the
                        // row checkbox, which updates this row.
                        cmd.CommandText = "INSERT INTO folders (path,sub_folder) VALUES(@path,'false')";
                        cmd.Parameters.AddWithValue("@path", browserDialog.SelectedPath);
                        cmd.ExecuteNonQuery();

                        // The drives row id is stored too, because DriveUtils.driveChanged reads it
                        // at every start.
                        cmd = Window1.conn.CreateCommand();
                        cmd.CommandText = "UPDATE folders SET drive_id=@driveId WHERE path=@path";
                        cmd.Parameters.AddWithValue("@driveId", drive["id"]);
                        cmd.Parameters.AddWithValue("@path", browserDialog.SelectedPath);
                        cmd.ExecuteNonQuery();
                    }
                    
                }
                // Closes the reader last assigned to rdr, which is the duplicate-check reader or
                // the sub_folder reader, depending on the branch taken.
                rdr.Close();
            }

        }

        private void subfolderCheckbox_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.CheckBox cb = sender as System.Windows.Controls.CheckBox;
            Object item = cb.DataContext;
            // Selecting the clicked row's item makes SelectedIndex point at it, so the two lookups
            // below read the right collection element.
            watcherList.SelectedItem = item;
                                
            SQLiteCommand cmd = Window1.conn.CreateCommand();
            // The bool is lowered to "true" or "false", the same text that addWatcher_Click
            // queries with sub_folder='true'.
            cmd.CommandText = "UPDATE folders SET sub_folder='" + _WatcherCollection.ElementAt(watcherList.SelectedIndex).checkboxValue.ToString().ToLower() + 
                "' WHERE path=@path";
            cmd.Parameters.AddWithValue("@path", _WatcherCollection.ElementAt(watcherList.SelectedIndex).path);
            cmd.ExecuteNonQuery();

            // Clearing the selection leaves no row chosen, so the delete and scan buttons are not
            // left pointing at the toggled row.
            watcherList.SelectedIndex = -1;
        }

        private void dellWatcher_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected only the buttons are disabled.
            if(watcherList.SelectedIndex!=-1){
                List<string[]> tmpWatchDirs = new List<string[]>();
                foreach(string[] str in Window1.watchDirs)
                {
                    // Every watchDirs entry whose path equals the selected one is dropped, so
                    // duplicates go too.
                    if (str[0] != _WatcherCollection.ElementAt(watcherList.SelectedIndex).path)
                    { tmpWatchDirs.Add(str); }
                }
                Window1.watchDirs = tmpWatchDirs.ToArray();


                SQLiteCommand cmd = Window1.conn.CreateCommand();
                cmd.CommandText = "DELETE FROM folders WHERE "+
                                "path=@path";
                cmd.Parameters.AddWithValue("@path", _WatcherCollection.ElementAt(watcherList.SelectedIndex).path);
                cmd.ExecuteNonQuery();

                // The row is removed last because the steps above read the selected item through
                // SelectedIndex, which would change once it is gone.
                _WatcherCollection.RemoveAt(watcherList.SelectedIndex);
            }
            enableFolderWatcherButtons(false);
        }

        private void folderWatcher_seleChange(object sender, RoutedEventArgs e)
            {
                if (watcherList.SelectedIndex > -1)
                { enableFolderWatcherButtons(true); }
                else
                { enableFolderWatcherButtons(false); }
            }

        private void skanWatcher_Click(object sender, RoutedEventArgs e)
        {
            // Uses the text box as it stands, so unsaved extension edits already take effect in a
            // scan.
            string extText = extensionList.Text;
            string[] extension = extText
                .Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries)
                .Distinct()
                .ToArray();

            string[] files = new string[0];

            try
            {
                // One directory search runs per distinct extension, recursive only when the row's
                // subfolder flag is set, and the results are appended; for "jpg png" with 3 and 2
                // matches, files ends with 5 paths.
                foreach (string ext in extension)
                {
                    var wData = (WatcherInsertData)watcherList.SelectedItem;
                    string[] res;
                    if (wData.checkboxValue)
                        res = Directory.GetFiles(wData.path ?? "", "*." + ext, SearchOption.AllDirectories);
                    else
                        res = Directory.GetFiles(wData.path ?? "", "*." + ext);

                    if (res.Length != 0)
                    {
                        var tmp = files;
                        files = new string[tmp.Length + res.Length];
                        tmp.CopyTo(files, 0);
                        res.CopyTo(files, tmp.Length);
                    }
                }
            }
            catch (Exception Ex)
            {
                // The whole loop is inside the try, so on a failure the files found for earlier
                // extensions stay in files and are still added below.
                Everything.message("Błąd", Ex.Message, "error");
            }

            foreach (string file in files)
            {
                // Each file's drive id comes from its first character, the drive letter.
                int driveID = DriveUtils.driveID(file.Substring(0, 1));
                SQLiteCommand cmd = Window1.conn.CreateCommand();
                // A file counts as known when name, directory and drive id all match; only unknown
                // files are inserted.
                cmd.CommandText = "SELECT id FROM files WHERE " +
                                    "name=@name" +
                                    " AND path=@path" +
                                    " AND drive_id=@driveId";
                cmd.Parameters.AddWithValue("@name", System.IO.Path.GetFileName(file));
                cmd.Parameters.AddWithValue("@path", System.IO.Path.GetDirectoryName(file));
                cmd.Parameters.AddWithValue("@driveId", driveID);
                SQLiteDataReader rdr = cmd.ExecuteReader();

                if (!rdr.HasRows)
                {
                    FileInfo fInfo = new FileInfo(file);

                    cmd = Window1.conn.CreateCommand();
                    cmd.CommandText = "INSERT INTO files (name,extension,path,size,drive_id) VALUES(" +
                        "@name,@extension,@path,@size,@driveId);";
                    cmd.Parameters.AddWithValue("@name", fInfo.Name);
                    // FileInfo.Extension includes the leading dot, so ".jpg" is stored rather than
                    // "jpg".
                    cmd.Parameters.AddWithValue("@extension", fInfo.Extension);
                    cmd.Parameters.AddWithValue("@path", fInfo.DirectoryName);
                    cmd.Parameters.AddWithValue("@size", fInfo.Length);
                    cmd.Parameters.AddWithValue("@driveId", driveID);
                    cmd.ExecuteNonQuery();
                }
                rdr.Close();
            }
            // The count is files.Length, so it also includes files that were already in the table.
            Everything.message("Dodano pliki", "Dodano " + files.Length + " plików.\nPamiętaj, aby je także otagować.", "warn");
        }

        private void enableFolderWatcherButtons(bool whatToDo)
        {
            dellWatcher.IsEnabled = whatToDo;
            skanWatcher.IsEnabled = whatToDo;
        }

        private void checkBoxCloseAsMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Saves the minimize flag immediately; Window_Closing does not write it.
            if(checkBoxCloseAsMinimize.IsChecked==true){minimizeToTray(true);}
            else{minimizeToTray(false);}
        }

        private void checkBoxStart_Click(object sender, RoutedEventArgs e)
        {
            // Writes or removes the Run value immediately, independent of the settings saved on
            // close.
            if (checkBoxStart.IsChecked == true) { SetAutoStart(true); }
            else { SetAutoStart(false); }
        }

        private void buttonVacuum_Click(object sender, RoutedEventArgs e)
        {
            vacuumDB();
            Everything.message("Czyszczenie bazy", "Pomyślnie wykonano czyszczenie bazy danych", "info");
        }

        private void vacuumDB()
        {
            SQLiteCommand cmd = Window1.conn.CreateCommand();
            // VACUUM rebuilds the SQLite file and returns free pages, so the size label refreshed
            // next can shrink.
            cmd.CommandText = "VACUUM";
            cmd.ExecuteNonQuery();

            FileInfo SystemFiles = new FileInfo(System.Windows.Forms.Application.StartupPath + "/SystemFiles.db3");
            dbFileSize.Content = DriveUtils.humanFileSize(SystemFiles.Length);
        }

        private void checkBoxToDeleteDB_Click(object sender, RoutedEventArgs e)
        {
            // The delete button can be used only while this confirmation box is ticked.
            if (checkBoxToDeleteDB.IsChecked == true) { buttonToDeleteDB.IsEnabled = true; }
            else{ buttonToDeleteDB.IsEnabled = false;}    
        }

        private void buttonToDeleteDB_Click(object sender, RoutedEventArgs e)
        {
            SQLiteCommand cmd = Window1.conn.CreateCommand();
            // Empties all five data tables in one batch and resets three settings; start_mini
            // keeps its value.
            cmd.CommandText = "DELETE FROM drives; DELETE FROM f_has_t; DELETE FROM files; DELETE FROM folders; DELETE FROM tags;";
            cmd.CommandText += "UPDATE settings SET value='doc pdf odt mp3 jpg png txt' WHERE item='extn';";
            cmd.CommandText += "UPDATE settings SET value='true' WHERE item='minimize';";
            cmd.CommandText += "UPDATE settings SET value='1' WHERE item='notify_type';";
            cmd.ExecuteNonQuery();
            // The window and the program show the defaults too, so closing the window does not
            // write the old values back.
            extensionList.Text = "doc pdf odt mp3 jpg png txt";
            notifyType_b2.IsChecked = true;
            checkBoxCloseAsMinimize.IsChecked = true;
            Window1.mySettings["minimize"] = "true";
            _WatcherCollection.Clear();
            // watchDirs is set to an empty array rather than left holding the old folders.
            Window1.watchDirs = new string[0][];
            // Vacuuming after the deletes shrinks the file and updates the shown size.
            vacuumDB();
            Everything.message("Zerowanie bazy", "Pomyślnie wykonano zerowanie bazy danych", "info");
        }


        /// <summary>
        /// Read-only access to the watched-folder rows; the same collection instance is returned
        /// each time.
        /// </summary>
        public ObservableCollection<WatcherInsertData> WatcherCollection
        {
            get {return _WatcherCollection;}
        }


        #region Autostarter
        /// <summary>
        /// Values under this key in HKCU are started by Windows at user logon.
        /// </summary>
        const string regKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
        String appName = "FileTagger";

        private void SetAutoStart(Boolean enabled)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey(regKey);
            // The value holds the full executable path, and its name appName is what Window_Loaded
            // looks for.
            if (enabled) { rk.SetValue(appName, System.Windows.Forms.Application.ExecutablePath); }
            else { rk.DeleteValue(appName); }
            rk.Close();
        }
        #endregion

        private void minimizeToTray(Boolean enabled)
        {
            SQLiteCommand cmd = Window1.conn.CreateCommand();
            // bool.ToString gives "True" or "False", lowered here to "true" or "false", the text
            // Window_Loaded compares with "true".
            cmd.CommandText = "UPDATE settings SET value='"+enabled.ToString().ToLower()+"' WHERE item='minimize';";
            cmd.ExecuteNonQuery();
            Window1.mySettings["minimize"] = enabled.ToString().ToLower();
        }


    }
}
