/*
 * Keeps a SQLite catalogue of files and their word tags, and runs the main window that searches,
 * tags and adds those files. The constructor opens the shared static connection, loads the
 * settings and watched-folder tables, starts a FileSystemWatcher for every stored folder that
 * exists, and fills the list of untagged files. Watcher events, queued through the dispatcher,
 * keep the files table in step with the disk and raise throttled tray or message-box notices.
 * Searching keeps a breadcrumb of tags in tagsList, finds files carrying all of them through
 * f_has_t, and offers the other tags of those files as further filters. Tagging and adding both
 * turn space-separated words into tag ids, creating missing tags, and then write link rows; the
 * add tab keeps seleFiles, extensionList and FilesCollection in step. Every query goes through
 * conn, so the constructor has to open it before any handler runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Data.SQLite;
using System.Collections.ObjectModel;
using System.Collections;
using System.IO;
using System.Diagnostics;
using MessageBox = System.Windows.MessageBox;
using System.Windows.Threading;
using System.Management;
using System.Text.RegularExpressions;

namespace FileTagger
{
    /// <summary>
    /// Klasa Główna
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Maps the file name of each queued file on the add tab to its folder, and is used to skip
        /// re-picking a file already queued. It is keyed by name only, so a.txt from C:\x followed
        /// by a.txt from C:\y queues both rows and leaves C:\y as the stored folder.
        /// </summary>
        Dictionary<string, string> seleFiles = new Dictionary<string, string>();
        /// <summary>
        /// Ordered tag path of the current search. Index 0 is the typed word and later entries are
        /// suggestions the user clicked; searchFiles returns files linked to every entry.
        /// </summary>
        ArrayList tagsList = new ArrayList();
        /// <summary>
        /// Holds one extension, with its dot, for each queued file, so duplicates are kept.
        /// getPopularTags4newFiles takes the distinct values and fileSelectDelete_Click removes one
        /// occurrence per removed file.
        /// </summary>
        ArrayList extensionList = new ArrayList();

        /// <summary>
        /// A single edit control instance, placed into searchEditPanel by
        /// listViewFilesCmenu_EditClick.
        /// </summary>
        EditFile _EditFileControl = new EditFile();
        
        /// <summary>
        /// Set to true only by Exit_Click after the user confirms; while it is false,
        /// Window_Closing cancels the close.
        /// </summary>
        bool toClose = false;

        /// <summary>
        /// One static connection shared by every query in this window and opened once in the
        /// constructor. FailIfMissing=True makes Open throw when SystemFiles.db3 is not beside the
        /// executable, which reaches the constructor's catch and shuts the application down.
        /// </summary>
        public static SQLiteConnection conn = new SQLiteConnection("Data Source=" + System.Windows.Forms.Application.StartupPath + @"/SystemFiles.db3;FailIfMissing=True;");
        /// <summary>
        /// Settings read from the settings table as item to value. The keys looked up here are
        /// start_mini, minimize, notify_type and extn; a lookup of a missing key throws
        /// KeyNotFoundException, and a duplicate item row makes Add throw at startup.
        /// </summary>
        public static Dictionary<string, string> mySettings = new Dictionary<string, string>();
        /// <summary>
        /// Each entry is {path, sub_folder, drive_id} as strings. sub_folder must parse with
        /// Boolean.Parse, and fileWatcherActivate rewrites path in place.
        /// </summary>
        public static string[][] watchDirs = new string[0][];
        /// <summary>
        /// Holds the started FileSystemWatcher objects so they stay referenced while they raise
        /// events.
        /// </summary>
        static ArrayList watcher = new ArrayList();
        /// <summary>
        /// DateTime.Now.Ticks of the last notice shown by notifierAlert. It starts at 0, so the
        /// first notice always passes the throttle.
        /// </summary>
        static long lastWatcherEvent = 0;
        static System.Windows.Forms.NotifyIcon programNotifyIcon;

        /// <summary>
        /// Id of the file chosen for editing, or -1 until listViewFilesCmenu_EditClick sets it.
        /// </summary>
        public static int whichSelected = -1;

        /// <summary>
        /// Konstruktor okna Głównego
        /// </summary>
        public Window1()
        {
            // Any exception during startup, whether from the database, settings or watchers, ends
            // in the catch below, which shows the message and shuts the application down.
            try
            {
                InitializeComponent();
                
                // Counts running processes with this assembly's name, including this one. For
                // example, a result of 2 means another copy is running, so this one reports it and
                // shuts down.
                if (System.Diagnostics.Process.GetProcessesByName(Application.ResourceAssembly.GetName().Name).Length > 1)
                {
                    Everything.message("Uruchomiony program", "Program FileTagger jest już uruchomiony.\nMożna uruchomić maksymalnie 1 instancje programu.", "error");
                    // Application.Shutdown does not stop the running constructor, so the return is
                    // needed to skip the rest of the startup.
                    Application.Current.Shutdown();
                    return;
                }

                // The tray icon is created before the settings are read because Window_Closing,
                // m_notifyIcon_Click and notifierAlert all use it. A click on it restores a hidden
                // window.
                programNotifyIcon = new System.Windows.Forms.NotifyIcon();
                programNotifyIcon.Text = "FileTagger";
                programNotifyIcon.Icon = new System.Drawing.Icon(System.Windows.Forms.Application.StartupPath + "/tag128x128.ico");
                programNotifyIcon.Click += new EventHandler(m_notifyIcon_Click);
                programNotifyIcon.Visible = true;

                //podstawowe ustawienia
                conn.Open();
                // Loads the whole settings table into mySettings. The casts require both columns
                // to hold text.
                SQLiteCommand getSettings = conn.CreateCommand();
                getSettings.CommandText = "SELECT * FROM settings";
                SQLiteDataReader sets = getSettings.ExecuteReader();
                while (sets.Read())
                {
                    mySettings.Add((string)sets["item"], (string)sets["value"]);
                }
                sets.Close();

                // When start_mini is "1", the window starts hidden and is reached through the tray
                // icon.
                if (mySettings["start_mini"] == "1")
                {
                    Hide();
                }

                //foldery do sprawdzania zmian

                getSettings = conn.CreateCommand();
                // The row count is read first to size watchDirs, and a second query then fills it
                // in order. For example, 3 folder rows give 3 slots, filled as nr goes 0, 1, 2.
                getSettings.CommandText = "SELECT count(*) ile FROM folders";
                sets = getSettings.ExecuteReader();
                sets.Read();
                watchDirs = new string[Convert.ToInt32(sets["ile"])][];
                sets.Close();
                getSettings = conn.CreateCommand();
                getSettings.CommandText = "SELECT * FROM folders";
                sets = getSettings.ExecuteReader();
                int nr = 0;
                // Watchers are started only when at least one folder row exists; with an empty
                // folders table, watchDirs stays a zero-length array.
                if (sets.HasRows)
                {
                    while (sets.Read())
                    {
                        watchDirs[nr] = new string[] {
                            sets["path"].ToString(),
                            sets["sub_folder"].ToString(),
                            sets["drive_id"].ToString()
                        };
                        ++nr;
                    }
                    sets.Close();

                    fileWatcherActivate();
                }

                // Fills the untagged-files tab from the database once the connection and settings
                // are ready.
                fillFilesToTag();
            }
            catch (Exception e)
            {
                Everything.message("Błąd aplikacji", e.Message, "error");
                Application.Current.Shutdown();
            }
        }

        #region Event, Wyjście itp,

        /// <summary>
        /// Unless Exit_Click has set toClose, the close is cancelled. The window is then either
        /// hidden to the tray, when minimize is "true", or the tray icon is removed and the
        /// application shut down. The minimize setting is compared to "true", whereas start_mini is
        /// compared to "1".
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (!toClose)
                {
                    e.Cancel = true;
                }

                if (mySettings["minimize"] == "true")
                {
                    Hide();
                }
                else
                {
                    // Disposing the NotifyIcon removes it from the notification area before the
                    // process ends.
                    programNotifyIcon.Dispose();
                    programNotifyIcon.Visible = false;
                    programNotifyIcon = null;

                    Application.Current.Shutdown();
                }
            }
            catch
            {
                // Any failure, such as a missing minimize key, still ends the application.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Minimizing sends the window to the tray. Any other state is remembered so that the tray
        /// click can restore it.
        /// </summary>
        private void OnStateChanged(object sender, System.EventArgs args)
        {
            // Only hide it when it's minimized. It'll might for example be 
            // maximized otherwise, instead of being restored.
            if (this.WindowState == WindowState.Minimized)
            {
                this.Hide();
            }
            else
            {
                this.m_storedWindowState = this.WindowState;
            }
        }

        //tooltip jako ikona aplikacji
        private WindowState m_storedWindowState;
        /// <summary>
        /// Shows the window again in the last state it had before minimizing. m_storedWindowState
        /// starts as WindowState.Normal, the enum's default value.
        /// </summary>
        private void m_notifyIcon_Click(object sender, EventArgs e)
        {
            this.Show();
            this.WindowState = this.m_storedWindowState;
        }

        /// <summary>
        /// Rebuilds the watcher list from watchDirs, with one watcher for each entry whose folder
        /// exists; missing folders are skipped without notice. A sub_folder value that
        /// Boolean.Parse rejects throws FormatException to the caller.
        /// </summary>
        public void fileWatcherActivate()
        {
            if (watchDirs.Length > 0)
            {
                watcher = new ArrayList();

                //uruchom watchery
                FileSystemWatcher tmpWatcher;
                foreach (string[] paths in watchDirs)
                {
                    // The stored path is passed through DriveUtils.driveChanged and written back into the
                    // entry, and only an existing folder gets a watcher.
                    paths[0] = DriveUtils.driveChanged(paths);
                    if (Directory.Exists(paths[0]))
                    {
                        tmpWatcher = new FileSystemWatcher();
                        tmpWatcher.Path = paths[0];
                        // A sub_folder of "True" also watches nested folders, and "False" watches
                        // only the folder itself; Boolean.Parse ignores case.
                        tmpWatcher.IncludeSubdirectories = Boolean.Parse(paths[1]);

                        tmpWatcher.EnableRaisingEvents = true;
                        // The events come on worker threads; they are handled on the window's
                        // thread, the one that uses conn everywhere else.
                        tmpWatcher.Changed += (s, ev) => Dispatcher.BeginInvoke(new Action(() => watcher_Changed(s, ev)));
                        tmpWatcher.Created += (s, ev) => Dispatcher.BeginInvoke(new Action(() => watcher_Created(s, ev)));
                        tmpWatcher.Deleted += (s, ev) => Dispatcher.BeginInvoke(new Action(() => watcher_Deleted(s, ev)));
                        tmpWatcher.Renamed += (s, ev) => Dispatcher.BeginInvoke(new Action(() => watcher_Renamed(s, ev)));

                        // The watcher is kept in the list after its handlers are attached, so
                        // every active watcher is referenced from there.
                        watcher.Add(tmpWatcher);
                    }
                }
            }
        }

        /// <summary>
        /// Opens the settings dialog modally; ShowDialog blocks this handler until the dialog
        /// closes. The about and summary handlers below follow the same pattern.
        /// </summary>
        private void Ustawienia_Click(object sender, RoutedEventArgs e)
        {
            WinSettings ws = new WinSettings();
            ws.ShowDialog();
        }
        private void Oprogramie_Click(object sender, RoutedEventArgs e)
        {
            WinAbout wa = new WinAbout();
            wa.ShowDialog();
        }

        private void Podsumowanie_Click(object sender, RoutedEventArgs e)
        {
            WinStats wst = new WinStats();
            wst.ShowDialog();
        }

        /// <summary>
        /// Asks for confirmation. On Yes, toClose is set before Shutdown so that Window_Closing
        /// sees it and does not set e.Cancel.
        /// </summary>
        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.DialogResult wybor = System.Windows.Forms.MessageBox.Show("Zamknąć program?", "Wyjście", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button3);
            if (wybor == System.Windows.Forms.DialogResult.Yes)
            {
                toClose = true;
                Application.Current.Shutdown();
            }
        }

        /// fileWatcher, zarządzanie monitorowaniem zmian w folderach
        /// Created nowy
        /// Deleted usunięty
        /// Renamed zmiana nazwy

        private void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            // Updates the stored size of the row matching the file's name and folder; drive_id is
            // not part of the match. For a directory, or a file already gone, FileInfo.Length
            // throws FileNotFoundException, which the catch ignores silently.
            try
            {
                FileInfo tmpFile1 = new FileInfo(e.FullPath);

                SQLiteCommand return_itemDB = conn.CreateCommand();
                return_itemDB.CommandText = "UPDATE files SET size=@size WHERE name=@name AND path=@path;";
                return_itemDB.Parameters.AddWithValue("@size", tmpFile1.Length);
                return_itemDB.Parameters.AddWithValue("@name", tmpFile1.Name);
                return_itemDB.Parameters.AddWithValue("@path", tmpFile1.DirectoryName);

                int rowsChanged = return_itemDB.ExecuteNonQuery();

                // No matching row means the file is not catalogued yet, so the event is handled as
                // a creation. For example, a file first seen through a Changed event gets inserted
                // here.
                if (rowsChanged == 0)
                {
                    watcher_Created(sender, e);
                }
            }
            catch (Exception ex)
            {
                // Only the exact type FileNotFoundException is ignored. Every other error is shown
                // with its type name in the title.
                string error = ex.GetType().ToString();
                if (error != "System.IO.FileNotFoundException")
                {
                    Everything.message("Błąd " + error, ex.Message, "error");
                }
            }
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            try
            {
                // The drive id is looked up from the first character of the full path; for
                // D:\docs\a.txt, that is "D".
                FileInfo tmpFile1 = new FileInfo(e.FullPath);
                // Inserts a new files row with name, extension (including its dot), folder, size
                // and drive id. No check for an existing row is made here.
                int driveID = DriveUtils.driveID(e.FullPath.Substring(0, 1));

                SQLiteCommand return_itemDB = conn.CreateCommand();
                return_itemDB.CommandText = "INSERT INTO files (name,extension,path,size,drive_id) VALUES(@name,@extension,@path,@size,@driveId);";
                return_itemDB.Parameters.AddWithValue("@name", tmpFile1.Name);
                return_itemDB.Parameters.AddWithValue("@extension", tmpFile1.Extension);
                return_itemDB.Parameters.AddWithValue("@path", tmpFile1.DirectoryName);
                return_itemDB.Parameters.AddWithValue("@size", tmpFile1.Length);
                return_itemDB.Parameters.AddWithValue("@driveId", driveID);

                int rowsChanged = return_itemDB.ExecuteNonQuery();

                // A notice is raised only when the insert wrote a row, and notifierAlert may still
                // drop it within its throttle window.
                if (rowsChanged > 0)
                {
                    notifierAlert("Nowe pliki w monitorowanym folderze.");
                }
            }
            catch (Exception ex)
            {
                string error = ex.GetType().ToString();
                if (error != "System.IO.FileNotFoundException")
                {
                    Everything.message("Błąd " + error, ex.Message, "error");
                }
            }
        }

        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                // Constructing FileInfo and reading Name and DirectoryName work from the path
                // string alone, so the deleted file does not need to exist.
                FileInfo tmpFile1 = new FileInfo(e.FullPath);

                SQLiteCommand return_itemDB = conn.CreateCommand();
                // Removes only the files row for that name and folder. Link rows in f_has_t are
                // not touched by this statement, which leaves tags whose file id no longer matches
                // a files row; searchFiles skips those.
                return_itemDB.CommandText = "DELETE FROM files WHERE name=@name AND path=@path;";
                return_itemDB.Parameters.AddWithValue("@name", tmpFile1.Name);
                return_itemDB.Parameters.AddWithValue("@path", tmpFile1.DirectoryName);

                int rowsChanged = return_itemDB.ExecuteNonQuery();

                if (rowsChanged > 0)
                {
                    notifierAlert("Usunąłem niektóre pliki z monitorowanego folderu.");
                }
            }
            catch (Exception ex)
            {
                string error = ex.GetType().ToString();
                if (error != "System.IO.FileNotFoundException")
                {
                    Everything.message("Błąd " + error, ex.Message, "error");
                }
            }
        }

        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            try
            {
                // Both FileInfo objects only split the new and old paths into name, folder and
                // extension, without accessing the disk.
                FileInfo tmpFile1 = new FileInfo(e.FullPath);
                FileInfo tmpFile2 = new FileInfo(e.OldFullPath);

                SQLiteCommand return_itemDB = conn.CreateCommand();
                return_itemDB.CommandText = "SELECT id FROM files WHERE name=@name AND path=@path;";
                return_itemDB.Parameters.AddWithValue("@name", tmpFile1.Name);
                return_itemDB.Parameters.AddWithValue("@path", tmpFile1.DirectoryName);
                SQLiteDataReader newNameRow = return_itemDB.ExecuteReader();

                // When no row already has the new name in that folder, the old row is renamed in
                // place, keeping its id and therefore its tag links. Otherwise the event is passed
                // to watcher_Created.
                if (!newNameRow.HasRows)
                {
                    SQLiteCommand changeItemDB = conn.CreateCommand();
                    // Only name and extension change; the path column stays as it was. For
                    // example, C:\d\a.txt renamed to C:\d\b.md becomes name b.md with extension
                    // .md under path C:\d.
                    changeItemDB.CommandText = "UPDATE files SET name=@name,extension=@extension WHERE name=@oldName AND path=@oldPath";
                    changeItemDB.Parameters.AddWithValue("@name", tmpFile1.Name);
                    changeItemDB.Parameters.AddWithValue("@extension", tmpFile1.Extension);
                    changeItemDB.Parameters.AddWithValue("@oldName", tmpFile2.Name);
                    changeItemDB.Parameters.AddWithValue("@oldPath", tmpFile2.DirectoryName);

                    int rowsChanged = changeItemDB.ExecuteNonQuery();

                    if (rowsChanged > 0)
                    {
                        notifierAlert("Niektóre pliki zmieniły nazwy.");
                    }
                }
                else
                {
                    watcher_Created(sender, e);
                }
                newNameRow.Close();
            }
            catch (Exception ex)
            {
                string error = ex.GetType().ToString();
                if (error != "System.IO.FileNotFoundException")
                {
                    Everything.message("Błąd " + error, ex.Message, "error");
                }
            }
        }

        //ustawienia powiadomień
        private void notifierAlert(string text)
        {
            // DateTime ticks are 100 ns, so 100000000 ticks are 10 seconds. A notice within 10 s
            // of the last one shown is dropped, not queued; for example, events at 0 s, 3 s and 12
            // s show notices at 0 s and 12 s.
            long now = DateTime.Now.Ticks;
            if (lastWatcherEvent + 100000000 < now)
            {
                lastWatcherEvent = now;
                // notify_type "1" shows a tray balloon for 2000 ms and "2" shows a message box.
                // Any other value shows nothing, although the timestamp above has already been
                // updated.
                switch (mySettings["notify_type"])
                {
                    case "1":
                        programNotifyIcon.BalloonTipText = text;
                        programNotifyIcon.BalloonTipTitle = "Zmieniony plik - FileTagger";
                        programNotifyIcon.ShowBalloonTip(2000);
                        break;
                    case "2":
                        Everything.message("Zmieniony plik - FileTagger", text, "info");
                        break;
                }
            }
        }

        #endregion

        #region Wyszukiwanie plików

        /// <summary>
        /// Search results bound to listViewFiles. Because it is an ObservableCollection, the list
        /// updates as searchFiles clears it and adds rows.
        /// </summary>
        ObservableCollection<FileSearchData> _findedFileCollections = new ObservableCollection<FileSearchData>();
        public ObservableCollection<FileSearchData> findedFileCollections
        {
            get
            {
                return _findedFileCollections;
            }
        }

        /// <summary>
        /// Tag suggestions bound to listViewTags, refilled by each searchFiles call.
        /// </summary>
        ObservableCollection<tagsSearchData> _tagsSearchCollections = new ObservableCollection<tagsSearchData>();
        public ObservableCollection<tagsSearchData> tagsSearchCollections
        {
            get
            {
                return _tagsSearchCollections;
            }
        }

        /// <summary>
        /// One result row. fileSize holds the text produced by DriveUtils.humanFileSize, not a
        /// number.
        /// </summary>
        public class FileSearchData
        {
            public int fileID { get; set; }
            public ImageSource fileIcon { get; set; }
            public string fileName { get; set; }
            public string filePath { get; set; }
            public string fileSize { get; set; }
        }

        /// <summary>
        /// One suggestion: a tag word and the number of currently matched files that carry it.
        /// </summary>
        public class tagsSearchData
        {
            public string tagWord { get; set; }
            public int tagPop { get; set; }
        }

        /// <summary>
        /// Firstword_keyDown powoduje aby wciśnięcie przez użytkownika klawisza Enter uruchamiało wyszukiwanie
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void firstWord_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the search box runs the same path as the search button.
            if (e.Key == Key.Return)
            {
                buttonSearch_Click(sender, e);
            }
        }

        /// <summary>
        /// wykonanie wyszukiwania,
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void buttonSearch_Click(object sender, RoutedEventArgs e)
        {
            // Starts a new search: the breadcrumb, both lists and tagsList are reset to the single
            // typed word. The crumb text and the tagsList entry are both trimmed, so that
            // Hyperlink_RequestNavigate can compare them.
            additTags.Children.Clear();

            findedFileCollections.Clear();
            tagsSearchCollections.Clear();

            tagsList.Clear();

            additTags.Children.Add(addTextBlockTag(firstWord.Text));
            tagsList.Add(firstWord.Text.Trim());

            searchFiles();
        }

        /// <summary>
        /// dodanie elementu do listy jako TextBlock
        /// 
        /// </summary>
        /// <param name="name">nazwa dodawanego elementu do wyświetlenia</param>
        /// <returns>textblock do dodania do contenta jako wrapPanel</returns>
        private TextBlock addTextBlockTag(string name)
        {
            // Builds a clickable breadcrumb item. A click calls Hyperlink_RequestNavigate, which
            // cuts the tag path back to this word.
            TextBlock block = new TextBlock();

            block.Cursor = Cursors.Hand;
            block.Foreground = new SolidColorBrush(Colors.MidnightBlue);

            block.MouseLeftButtonDown += Hyperlink_RequestNavigate;

            block.Text = name.Trim();

            return block;
        }

        /// <summary>
        /// Utworzenie textblocka >> jako separator między elementami
        /// </summary>
        /// <returns></returns>
        private TextBlock addTextBlockNextTag()
        {
            // Separator placed between breadcrumb items. It has no click handler, so it is never
            // matched by Hyperlink_RequestNavigate.
            TextBlock block = new TextBlock();

            block.Text = " >> ";

            return block;
        }

        /// <summary>
        /// wciśnięcie przez użytkownika na elemencie linku z listy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_RequestNavigate(object sender, MouseButtonEventArgs e)
        {
            // Rebuilds the breadcrumb from tagsList up to and including the first entry whose text
            // equals the clicked crumb, drops the entries after it, and searches again. For
            // example, [sea, kids, beach] with "kids" clicked becomes [sea, kids].
            TextBlock clicked = sender as TextBlock;

            additTags.Children.Clear();

            ArrayList newTagList = new ArrayList();

            for (int i = 0; i < tagsList.Count; i++)
            {
                if (i != 0)
                    additTags.Children.Add(addTextBlockNextTag());

                additTags.Children.Add(addTextBlockTag(tagsList[i].ToString().Trim()));
                newTagList.Add(tagsList[i].ToString());

                if (tagsList[i].ToString() == clicked.Text)
                    break;
            }

            tagsList = newTagList;

            searchFiles();
        }

        /// <summary>
        /// Zmiana wyboru w slicie popularnych tagów, dodanie tagu na listę wyszukiwanej linii
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void listTags_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // searchFiles clears the suggestion list, which can raise this event again with
            // nothing selected. The null check makes that second call do nothing.
            tagsSearchData item = (tagsSearchData)listViewTags.SelectedItem;
            if( item != null )
            {
                string name = item.tagWord;
                // The chosen suggestion is appended to the tag path. Since suggestions exclude
                // tags already in the path, each click narrows the search by one new tag.
                tagsList.Add(name);

                //ustawienie na linii grafiki w ścieżce wyszukiwania

                additTags.Children.Add(addTextBlockNextTag());
                additTags.Children.Add(addTextBlockTag(name));

                searchFiles();
            }
        }

        /// <summary>
        /// Właściwa funkca która WYSZUKUJE.
        /// Wyszukuje najpierw pliki z od razu wybranym tagiem,
        /// Później wyszukuje najpopularniejsze tagi do pliku z wyświetlonej listy.
        /// </summary>
        private void searchFiles()
        {
            // The first query finds the files linked to all tags in the path, and the second ranks
            // the other tags of those files as suggestions.
            findedFileCollections.Clear();
            tagsSearchCollections.Clear();

            String[] tagsListArray = (String[])tagsList.ToArray(typeof(string));
            
            // Builds one placeholder per tag, bound in the loop below. For example, [sea, kids]
            // gives "@tag0, @tag1".
            string join = string.Join(", ", tagsListArray.Select((tag, index) => "@tag" + index).ToArray());
            
            SQLiteCommand cmd = conn.CreateCommand();
            // HAVING count(*) equal to the number of tags keeps only files matching every tag. For
            // example, with 2 tags, a file linked to both counts 2 and one linked to a single tag
            // counts 1. This relies on each (file, tag) pair being stored once.
            cmd.CommandText = "SELECT f.id, f.path, f.name, f.size, count(*) ile FROM tags t " +
                                        "LEFT JOIN f_has_t ft ON t.id = ft.tag_id " +
                                        "LEFT JOIN files f ON ft.file_id = f.id " +
                                        "WHERE t.word IN ("+join+") " +
                                        "GROUP BY f.id " +
                                        "HAVING count(*)="+tagsListArray.Length;
            for (int i = 0; i < tagsListArray.Length; i++)
            {
                cmd.Parameters.AddWithValue("@tag" + i, tagsListArray[i]);
            }

            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
            // With no match, the user is told and the method returns. Both lists stay cleared, and
            // the breadcrumb keeps the tag that produced no result.
            if (!sqlite_datareader.HasRows)
            {
                Everything.message("Brak plików", "Nie znaleziono plików z takim tagiem.", "info");
                return;
            }


            // Collects at most 1000 file ids for the suggestion query, in the same order as the
            // result rows.
            string[] idFilesArr = new String[1000];
            int dodawanie = 0;
            while (sqlite_datareader.Read())
            {
                
                // Rows whose count is 0, or whose file id is NULL (a tag left without files), are skipped.
                if (Convert.ToInt32(sqlite_datareader["ile"]) != 0 && !(sqlite_datareader["id"] is DBNull))
                {
                    idFilesArr[dodawanie++] = Convert.ToString(sqlite_datareader["id"]);

                    FileSearchData tmpItem = new FileSearchData
                    {
                        fileID = Convert.ToInt32(sqlite_datareader["id"]),
                        fileIcon = new FileImageIcon(sqlite_datareader["path"] + "\\" + sqlite_datareader["name"]).Icon,
                        fileName = Convert.ToString(sqlite_datareader["name"]),
                        filePath = Convert.ToString(sqlite_datareader["path"]),
                        fileSize = DriveUtils.humanFileSize( Convert.ToInt64( sqlite_datareader["size"] ) )
                    };

                    findedFileCollections.Add(tmpItem);

                    // Stops reading after 1000 kept files, so the result list and the id list
                    // never exceed 1000 entries.
                    if (dodawanie == 1000)
                        break;
                }
            }
            sqlite_datareader.Close();

            // Copies the filled prefix of idFilesArr into an exact-size array. The slots are
            // filled from index 0 without gaps, so the first null marks the end; for example, 3
            // kept files give a 3-element array.
            string[] idFilesArr2 = new String[dodawanie];
            dodawanie = 0;
            foreach (string tmp in idFilesArr)
            {
                if (tmp == null)
                    break;
                
                idFilesArr2[dodawanie++] = tmp;
            }

            cmd = conn.CreateCommand();
            // The ids come from the integer id column, so they are joined straight into the IN
            // list. Tags are counted over the matched files and sorted by that count, highest
            // first.
            cmd.CommandText = "SELECT t.word,count(t.word) co FROM tags t, f_has_t ft WHERE ft.tag_id=t.id AND ft.file_id IN (" + string.Join(",", idFilesArr2.Distinct().ToArray()) + ")  GROUP BY t.word ORDER BY co DESC";
            sqlite_datareader = cmd.ExecuteReader();

            while (sqlite_datareader.Read())
            {
                // Tags already in the path are left out, so every suggestion narrows the current
                // result.
                if (tagsList.IndexOf(Convert.ToString(sqlite_datareader["word"])) == -1 && Convert.ToInt32(sqlite_datareader["co"]) != 0)
                {
                    tagsSearchData tmpItem = new tagsSearchData
                    {
                        tagWord = Convert.ToString(sqlite_datareader["word"]),
                        tagPop = Convert.ToInt32(sqlite_datareader["co"])
                    };

                    tagsSearchCollections.Add(tmpItem);
                }
            }
            sqlite_datareader.Close();
        }

        #endregion

        #region Plik kliknięty

        /// <summary>
        /// Opens the double-clicked search result through findDrive, which also handles files that
        /// are no longer at the stored path.
        /// </summary>
        private void ListViewOpenFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FileSearchData item = (FileSearchData)listViewFiles.SelectedItem;
            if (item != null)
                findDrive(item.filePath, item.fileName);
        }

        private void ListViewToTagFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            toTagFileData item = (toTagFileData)tagFilesToTag.SelectedItem;
            if (item != null)
                findDrive(item.filePath, item.fileName);
        }

        private void tagFilesToTagCmenu_OpenClick(object sender, RoutedEventArgs e)
        {
            toTagFileData item = (toTagFileData)tagFilesToTag.SelectedItem;
            if (item != null)
                findDrive(item.filePath, item.fileName);
        }

        private void tagFilesToTagCmenu_DeleteClick(object sender, RoutedEventArgs e)
        {
            // Deletes the selected untagged file's row from the catalogue and reloads the list.
            // SelectedIndex indexes toTagFileCollections directly, which requires the list to show
            // that collection in its own order.
            if (tagFilesToTag.SelectedIndex != -1)
            {

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "DELETE FROM files WHERE id='" + toTagFileCollections.ElementAt<toTagFileData>(tagFilesToTag.SelectedIndex).fileID + "'";
                cmd.ExecuteNonQuery();

                tagFilesRefreshNow();

            }
        }

        /// <summary>
        /// Shared by the context-menu Open item: opens the selected result, if any, through
        /// findDrive.
        /// </summary>
        private void clickingOnListViewFiles()
        {
            if (listViewFiles.SelectedIndex != -1)
            {
                FileSearchData item = (FileSearchData)listViewFiles.SelectedItem;
                findDrive(item.filePath, item.fileName);
            }
        }

        private void ListViewAddFile_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            FileInsertData item = (FileInsertData)newFileDest.SelectedItem;
            if (item != null)
                findDrive(item.path, item.name);
        }

        private void listViewFilesCmenu_OpenClick(object sender, RoutedEventArgs e)
        {
            clickingOnListViewFiles();
        }


        /// <summary>
        /// Switches the window to the tab holding the untagged-files list.
        /// </summary>
        public void menuPlikiZmien_Click(object sender, RoutedEventArgs e)
        {
            TabItem2.IsSelected = true;
        }

        /// <summary>
        /// whichSelected is set to the selected result's file id before _EditFileControl is put
        /// into searchEditPanel. As with the other handlers, SelectedIndex is used as an index into
        /// the bound collection.
        /// </summary>
        private void listViewFilesCmenu_EditClick(object sender, RoutedEventArgs e)
        {
            if (listViewFiles.SelectedIndex != -1)
            {
                whichSelected = findedFileCollections.ElementAt<FileSearchData>(listViewFiles.SelectedIndex).fileID;
               
                searchEditPanel.Children.Add(_EditFileControl);
            }
        }

        /// <summary>
        /// Znajduje plik, najpierw sprawdzając czy istnieje w folderze a następnie na innych dyskach, informuje użytkownika jeżeli nie znalazł takiego pliku.
        /// </summary>
        /// <param name="path">ścieżka folderu pliku</param>
        /// <param name="name">Nazwa pliku do wyszukania</param>
        private void findDrive(string path, string name)
        {
            // An existing path is opened with the shell's default program. Otherwise
            // DriveUtils.whichDrive provides the path to try.
            if (File.Exists(path + "\\" + name))
            {
                try
                {
                    //odpalamy wykonanie pliku przez Windows'a

                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    // UseShellExecute set to true makes the shell open the file with its
                    // associated program, so documents and images open as well as executables.
                    proc.StartInfo.FileName = path + "\\" + name;
                    proc.StartInfo.UseShellExecute = true;
                    proc.Start();
                }
                catch (Exception e)
                {
                    Everything.message("Błąd FileTagger", e.Message, "error");
                }
            }
            else
            {
                //sprawdzenie na jakim dysku znajduje się plik
                string zmiana = DriveUtils.whichDrive(path, name);
                // Any failure to start the path returned by whichDrive, for example when it does
                // not exist, falls to the catch below and shows a warning about the medium.
                try
                {
                    //odpalamy wykonanie pliku przez Windows'a
                    System.Diagnostics.Process proc = new System.Diagnostics.Process();
                    proc.StartInfo.FileName = zmiana;
                    proc.StartInfo.UseShellExecute = true;
                    proc.Start();

                }
                catch (Exception)
                {
                    // When starting the file fails, DriveUtils.driveInfoDB provides the text that
                    // describes the medium the file was catalogued on.
                    string zmiana2 = DriveUtils.driveInfoDB(path, name);
                    Everything.message("Brak nośnika", zmiana2 + "\n\nNośnik na którym jest umieszczony ten plik nie jest podpięty do komputera lub plik został usunięty.", "warn");
                }
            }
        }
        #endregion

        #region TagujNowe

        /// <summary>
        /// Untagged files bound to tagFilesToTag, filled by fillFilesToTag.
        /// </summary>
        ObservableCollection<toTagFileData> _toTagFileCollections = new ObservableCollection<toTagFileData>();
        public ObservableCollection<toTagFileData> toTagFileCollections
        {
            get
            {
                return _toTagFileCollections;
            }
        }

        /// <summary>
        /// One untagged file row. checkboxValue starts as false, and fileAddedDate is the date
        /// column taken as text.
        /// </summary>
        public class toTagFileData
        {
            public bool checkboxValue { get; set; }
            public ImageSource fileIcon { get; set; }
            public int fileID { get; set; }
            public string fileName { get; set; }
            public string filePath { get; set; }
            public string fileAddedDate { get; set; }
        }

        /// <summary>
        /// Reloads every files row with indexed=0 into the untagged list, each with its shell icon.
        /// It runs at startup, after a refresh and after a delete.
        /// </summary>
        private void fillFilesToTag()
        {
            toTagFileCollections.Clear();
            tagFileCounter.Text = "";

            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT * FROM files WHERE indexed=0";
            SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

            if (sqlite_datareader.HasRows)
            {
                int counter = 0;
                while (sqlite_datareader.Read())
                {

                    // The icon path is folder plus backslash plus name, the same form findDrive
                    // uses to open the file.
                    toTagFileData toTagFile = new toTagFileData
                    {
                        checkboxValue = false,
                        fileIcon = new FileImageIcon(sqlite_datareader["path"].ToString() + '\\' + sqlite_datareader["name"].ToString()).Icon,
                        fileID = Convert.ToInt32(sqlite_datareader["id"]),
                        fileName = sqlite_datareader["name"].ToString(),
                        filePath = sqlite_datareader["path"].ToString(),
                        fileAddedDate = sqlite_datareader["date"].ToString(),
                    };

                    toTagFileCollections.Add(toTagFile);
                    ++counter;
                }

                // The counter text is set only when untagged files exist; otherwise it stays empty.
                tagFileCounter.Text = counter + " nieotagowanych plików";
            }
            sqlite_datareader.Close();
        }

        #endregion


        /*****************/
        /* Edycja tagów  */
        /*  tagFiles   */
        private void tagFilesRefresh_Click(object sender, RoutedEventArgs e)
        {
            tagFilesRefreshNow();
        }

        /// <summary>
        /// The selection is cleared first, so tagFilesToTag_SelectionChanged runs with an empty
        /// selection, disabling the save button and clearing the suggestions before the list is
        /// reloaded.
        /// </summary>
        private void tagFilesRefreshNow()
        {
            tagFilesToTag.UnselectAll();
            fillFilesToTag();
        }

        /// <summary>
        /// The header checkbox selects or unselects every row; any selection change then goes
        /// through tagFilesToTag_SelectionChanged.
        /// </summary>
        private void tagFilesSeleAll_Click(object sender, RoutedEventArgs e)
        {
            if (tagFilesSeleAll.IsChecked == true)
            {
                tagFilesToTag.SelectAll();
            }
            else
            {
                tagFilesToTag.UnselectAll();
            }
        }

        /// <summary>
        /// Saving needs at least one selected file. Suggestions are recomputed on every selection
        /// change.
        /// </summary>
        private void tagFilesToTag_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tagFilesToTag.SelectedItems.Count == 0)
            {
                tagFileSaveButton.IsEnabled = false;
            }
            else
            {
                tagFileSaveButton.IsEnabled = true;
            }

            getPopularTags();

        }

        private void getPopularTags()
        {
            // Suggestions are computed only when exactly one file, or every file, is selected.
            // With some other multi-selection, the panel keeps what it showed; with none, it is
            // cleared below.
            if (tagFilesToTag.SelectedItems.Count > 0 && (tagFilesToTag.SelectedItems.Count == 1 || tagFilesToTag.SelectedItems.Count == tagFilesToTag.Items.Count))
            {
                propTagsEdit.Children.Clear();

                SQLiteCommand cmd = conn.CreateCommand();
                // Counts tags over the newest 1000 tagged files (indexed=1) with the same
                // extension and keeps the top 20. For example, a selected photo.jpg yields the
                // most used tags on .jpg files.
                cmd.CommandText = "SELECT t.word,count(t.word) co FROM tags t, f_has_t ft WHERE ft.tag_id=t.id AND ft.file_id IN (SELECT id FROM files WHERE extension=@extension AND indexed=1 ORDER BY id DESC LIMIT 1000) GROUP BY t.word ORDER BY co DESC LIMIT 20";
                // The extension comes from the item at SelectedIndex, which is the first selected
                // item. GetExtension keeps the dot, matching how extensions are stored in the
                // files table.
                cmd.Parameters.AddWithValue("@extension", System.IO.Path.GetExtension(toTagFileCollections.ElementAt<toTagFileData>(tagFilesToTag.SelectedIndex).fileName));
                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

                if (sqlite_datareader.HasRows)
                {
                    while (sqlite_datareader.Read())
                    {
                        // Tags with a zero count are skipped, so only words in actual use become
                        // suggestions.
                        if (Convert.ToInt32(sqlite_datareader["co"]) != 0)
                            propTagsEdit.Children.Add(addTextBlockPropTag(sqlite_datareader["word"].ToString()));
                    }
                }
                sqlite_datareader.Close();
            }
            else if (tagFilesToTag.SelectedItems.Count == 0)
            {
                propTagsEdit.Children.Clear();
            }
        }

        /// <summary>
        /// dodanie elementu do listy jako TextBlock
        /// 
        /// </summary>
        /// <param name="name">nazwa dodawanego elementu do wyświetlenia</param>
        /// <returns>textblock do dodania do contenta jako wrapPanel</returns>
        private TextBlock addTextBlockPropTag(string name)
        {
            // Builds a clickable suggestion that appends its word to tagFilesTags. The trailing
            // space keeps appended words apart; for example, clicking "sea " then "kids " gives
            // "sea kids ".
            TextBlock block = new TextBlock();

            block.Cursor = Cursors.Hand;
            block.Foreground = new SolidColorBrush(Colors.MidnightBlue);

            block.MouseLeftButtonDown += addProTag_RequestNavigate;

            block.Text = name.Trim() + " ";

            return block;
        }

        /// <summary>
        /// wciśnięcie przez użytkownika na elemencie podpowiedzi z listy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addProTag_RequestNavigate(object sender, MouseButtonEventArgs e)
        {
            // Appends the clicked word, trailing space included, to the tag box of the untagged
            // tab.
            TextBlock tmp = sender as TextBlock;

            tagFilesTags.Text += tmp.Text;

        }

        private void newTagFileAddEnter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                newTagFileAddButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Links the typed tags to every selected untagged file and marks those files as tagged.
        /// Each word becomes a tag id, and missing tags are inserted first; then each selected file
        /// gets one link row per tag plus indexed=1. With an empty box, the files are only marked
        /// indexed=1.
        /// </summary>
        private void newTagFileAddButton_Click(object sender, RoutedEventArgs e)
        {

            string allTags = tagFilesTags.Text;
            // Splits on spaces, drops empty pieces and removes repeated words, so "sea  sea kids"
            // becomes [sea, kids].
            string[] arrayTags = allTags.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            int arrayTagsLength = arrayTags.Length;

            List<int> tagsToAdd = new List<int>();

            for (int z = 0; z < arrayTagsLength; z++)
            {
                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id FROM tags WHERE word=@word";
                cmd.Parameters.AddWithValue("@word", arrayTags[z]);
                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                // HasRows reports whether the word exists; when it does, Read has already moved to
                // that row, so its id can be read.
                sqlite_datareader.Read();
                if (sqlite_datareader.HasRows)
                {
                    tagsToAdd.Add(Convert.ToInt32(sqlite_datareader["id"]));
                    sqlite_datareader.Close();
                }
                else
                {
                    cmd = conn.CreateCommand();
                    cmd.CommandText = "INSERT INTO tags (word) VALUES(@word)";
                    cmd.Parameters.AddWithValue("@word", arrayTags[z]);
                    cmd.ExecuteNonQuery();
                    cmd = conn.CreateCommand();
                    // The newest tag id is taken as the one just inserted, which holds as long as
                    // nothing else inserts into tags in between.
                    cmd.CommandText = "SELECT id FROM tags ORDER BY id DESC LIMIT 1";
                    SQLiteDataReader sqlite_datareader2 = cmd.ExecuteReader();
                    sqlite_datareader2.Read();
                    tagsToAdd.Add(Convert.ToInt32(sqlite_datareader2["id"]));
                    sqlite_datareader2.Close();
                }
            }

            // tagsIDToAdd[z] is the id of arrayTags[z], because one id was added per word, in
            // order.
            int[] tagsIDToAdd = tagsToAdd.ToArray();

            string sql = "";
            // Each pass handles the first selected file. Removing it from the bound collection
            // also removes it from SelectedItems, which is what ends the loop. For example, 2
            // selected files and tags "sea kids" run 2 passes, each with 2 link inserts and 1
            // update.
            while (tagFilesToTag.SelectedItems.Count > 0)
            {
                for (int z = 0; z < arrayTagsLength; z++)
                {
                    // The file and tag ids are integers from the collection and the database,
                    // joined into one multi-statement batch for the file.
                    sql += "INSERT INTO f_has_t (file_id,tag_id) VALUES(" + toTagFileCollections.ElementAt<toTagFileData>(tagFilesToTag.SelectedIndex).fileID + "," + tagsIDToAdd[z] + ");";
                }

                sql += "UPDATE files SET indexed=1 WHERE id=" + toTagFileCollections.ElementAt<toTagFileData>(tagFilesToTag.SelectedIndex).fileID + ";";

                // The file is removed from the list before its batch runs, so the next pass reads
                // the next selected file.
                toTagFileCollections.RemoveAt(tagFilesToTag.SelectedIndex);

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
                sql = "";
            }

            Everything.message("Dodano tagi", "Dodano tagi do wskazanych plików", "info");

            // The tag box is emptied; the suggestion panel is left as it was.
            tagFilesTags.Clear();

        }

        /// <summary>
        /// Resets the untagged tab's inputs: empties the tag box, clears the selection and unticks
        /// the select-all box.
        /// </summary>
        private void newTagFileClearButton_Click(object sender, RoutedEventArgs e)
        {
            tagFilesTags.Text = "";
            tagFilesToTag.SelectedIndex = -1;
            tagFilesSeleAll.IsChecked = false;
        }


        /// <summary>
        /// Enables or disables the add tab's delete and save buttons together. Disabling also
        /// clears that tab's tag suggestions.
        /// </summary>
        private void enableButton(bool whatToDo)
        {
            fileSelectDelete.IsEnabled = whatToDo;
            newFileAddButton.IsEnabled = whatToDo;

            if (whatToDo == false)
            {
                propTags.Children.Clear();
            }
        }

        #region Dodaj nowe pliki
        /*****************/
        /* Dodawanie     */
        /*   Pliki       */
        ObservableCollection<FileInsertData> _FilesCollection = new ObservableCollection<FileInsertData>();
        /// <summary>
        /// Files queued on the add tab, bound to newFileDest and kept in step with seleFiles and
        /// extensionList.
        /// </summary>
        public ObservableCollection<FileInsertData> FilesCollection
        {
            get
            {
                return _FilesCollection;
            }
        }
        /// <summary>
        /// One queued file: its shell icon, file name and folder.
        /// </summary>
        public class FileInsertData
        {
            public ImageSource fileIcon { get; set; }
            public string name { get; set; }
            public string path { get; set; }
        }

        /// <summary>
        /// Queues the files picked in a multi-select dialog, skipping a file whose name already
        /// maps to the same folder in seleFiles, then enables the buttons and refreshes
        /// suggestions.
        /// </summary>
        private void newFileOpen_Click(object sender, RoutedEventArgs e)
        {
            newFileDest.SelectedItems.Clear();

            //Open Dialog with multiple files.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = true; //Set Multiple to true

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                int filesCount = dlg.FileNames.Length;
                for (int i = 0; i < filesCount; i++) // Loop through the files and get the filenames and full paths
                {
                    string dlg_FileName = System.IO.Path.GetFileName(dlg.FileNames[i]);
                    string dlg_FilePath = System.IO.Path.GetDirectoryName(dlg.FileNames[i]);

                    // A file is queued unless the same name is already recorded with the same
                    // folder. For example, picking C:\x\a.txt twice queues it once.
                    if (!seleFiles.ContainsKey(dlg_FileName) || seleFiles[dlg_FileName] != dlg_FilePath)
                    {
                        FileInsertData tmpItem = new FileInsertData
                        {
                            fileIcon = new FileImageIcon(dlg.FileNames[i]).Icon,
                            name = dlg_FileName,
                            path = dlg_FilePath
                        };

                        // One extension entry is added for each file added, so an extension stays
                        // listed while any listed file has it. fileSelectDelete removes one entry
                        // per file for the same reason.
                        extensionList.Add(System.IO.Path.GetExtension(dlg_FileName));

                        // Recording the folder under the name makes a later pick of the same file
                        // get skipped by the test above.
                        seleFiles[dlg_FileName] = dlg_FilePath;
                        _FilesCollection.Add(tmpItem);
                    }

                }

                // Buttons are enabled when anything is queued, including files from earlier picks.
                // Suggestions follow all queued extensions.
                if (_FilesCollection.Count > 0)
                {
                    enableButton(true);
                }

                getPopularTags4newFiles();

            }

        }

        /// <summary>
        /// Opens the context menu offering the four folder imports: by extension, by extension with
        /// subfolders, all files, and all files with subfolders.
        /// </summary>
        private void newFolderOpen_Click(object sender, RoutedEventArgs e)
        {
            LeftClickMenu.PlacementTarget = this;
            LeftClickMenu.IsOpen = true;
        }

        private void newFolderOpenNormal_Click(object sender, RoutedEventArgs e)
        {
            // Imports files from the top level of a chosen folder whose extension is listed in the
            // extn setting. Any exception, such as a denied folder, is shown, and files queued
            // before it stay queued.
            try
            {
                System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
                browseDlg.Description = "Z którego folderu pobrać pliki?";
                browseDlg.ShowNewFolderButton = false;

                if (browseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    // extn is a space-separated list of extensions without dots; "jpg png" runs
                    // two scans with "*.jpg" and "*.png". With three-letter extensions,
                    // Directory.GetFiles patterns also match longer ones, such as "*.htm" matching
                    // .html.
                    foreach (string z in mySettings["extn"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        addFilesFromFolder(false, browseDlg.SelectedPath, z);
                    }

                    if (_FilesCollection.Count > 0)
                    {
                        enableButton(true);
                    }

                    getPopularTags4newFiles();
                }
            }
            catch ( Exception ex)
            {
                Everything.message("Błąd", ex.Message, "error");
            }
            
        }

        private void newFolderOpenRec_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
                browseDlg.Description = "Z którego folderu pobrać pliki?";
                browseDlg.ShowNewFolderButton = false;

                if (browseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {

                    foreach (string z in mySettings["extn"].Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        addFilesFromFolder(true, browseDlg.SelectedPath, z);
                    }

                    if (_FilesCollection.Count > 0)
                    {
                        enableButton(true);
                    }

                    getPopularTags4newFiles();
                }
            }
            catch (Exception ex)
            {
                Everything.message("Błąd", ex.Message, "error");
            }
        }

        private void newFolderOpenAllF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
                browseDlg.Description = "Z którego folderu pobrać pliki?";
                browseDlg.ShowNewFolderButton = false;

                if (browseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Passing "*" makes the pattern "*.*", which on Windows matches every file,
                    // including those without an extension.
                    addFilesFromFolder(false, browseDlg.SelectedPath, "*");

                    if (_FilesCollection.Count > 0)
                    {
                        enableButton(true);
                    }

                    getPopularTags4newFiles();
                }
            }
            catch (Exception ex)
            {
                Everything.message("Błąd", ex.Message, "error");
            }

        }

        private void newFolderOpenRecAllF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Forms.FolderBrowserDialog browseDlg = new System.Windows.Forms.FolderBrowserDialog();
                browseDlg.Description = "Z którego folderu pobrać pliki?";
                browseDlg.ShowNewFolderButton = false;

                if (browseDlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    addFilesFromFolder(true, browseDlg.SelectedPath, "*");

                    if (_FilesCollection.Count > 0)
                    {
                        enableButton(true);
                    }

                    getPopularTags4newFiles();
                }
            }
            catch (Exception ex)
            {
                Everything.message("Błąd", ex.Message, "error");
            }
        }

        /// <summary>
        /// Lists the files matching "*." + ext in path, including subfolders when recursive is
        /// true, and queues them with the same duplicate test as the file dialog. GetFiles gathers
        /// the whole list before any file is queued.
        /// </summary>
        private void addFilesFromFolder(bool recursive, string path, string ext)
        {
            string[] filePaths;
            if (recursive)
            {
                filePaths = System.IO.Directory.GetFiles(path, "*." + ext, System.IO.SearchOption.AllDirectories);
            }
            else
            {
                filePaths = System.IO.Directory.GetFiles(path, "*." + ext);
            }

            if (filePaths.Length != 0)
            {
                foreach (string fileName in filePaths)
                {

                    string dlg_FileName = System.IO.Path.GetFileName(fileName);
                    string dlg_FilePath = System.IO.Path.GetDirectoryName(fileName);

                    // A file already queued from the same folder is skipped, so overlapping
                    // imports do not repeat it.
                    if (!seleFiles.ContainsKey(dlg_FileName) || seleFiles[dlg_FileName] != dlg_FilePath)
                    {
                        FileInsertData tmpItem = new FileInsertData
                        {
                            fileIcon = new FileImageIcon(dlg_FilePath + '\\' + dlg_FileName).Icon,
                            name = dlg_FileName,
                            path = dlg_FilePath
                        };

                        extensionList.Add(System.IO.Path.GetExtension(dlg_FileName));

                        seleFiles[dlg_FileName] = dlg_FilePath;
                        _FilesCollection.Add(tmpItem);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the add tab's suggestions from the extensions of the queued files, using the
        /// same ranking as getPopularTags but over several extensions.
        /// </summary>
        private void getPopularTags4newFiles()
        {
            if (extensionList.Count > 0)
            {
                propTags.Children.Clear();

                // Repeated extensions are dropped before the placeholders are built; [.jpg, .jpg,
                // .png] becomes [.jpg, .png] and "@ext0,@ext1".
                String[] extensions = ((String[])extensionList.ToArray(typeof(string))).Distinct().ToArray();
                string join = string.Join(",", extensions.Select((extension, index) => "@ext" + index).ToArray());

                SQLiteCommand cmd = conn.CreateCommand();
                // The suggestions come from the newest 1000 tagged files having any of the listed
                // extensions. The top 20 tags are returned. Placeholders @ext0, @ext1, ... are
                // bound below, one for each distinct extension.
                cmd.CommandText = "SELECT t.word,count(t.word) co FROM tags t, f_has_t ft WHERE ft.tag_id=t.id AND ft.file_id IN (SELECT id FROM files WHERE extension IN (" + join + ") AND indexed=1 ORDER BY id DESC LIMIT 1000) GROUP BY t.word ORDER BY co DESC LIMIT 20";
                for (int i = 0; i < extensions.Length; i++)
                {
                    cmd.Parameters.AddWithValue("@ext" + i, extensions[i]);
                }
                SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();

                if (sqlite_datareader.HasRows)
                {
                    while (sqlite_datareader.Read())
                    {
                        if (Convert.ToInt32(sqlite_datareader["co"]) != 0)
                            propTags.Children.Add(addTextBlockPropTag4newFiles(sqlite_datareader["word"].ToString()));
                    }
                }
                sqlite_datareader.Close();
            }
            else if (tagFilesToTag.SelectedItems.Count == 0)
            {
                propTags.Children.Clear();
            }
        }

        /// <summary>
        /// dodanie elementu do listy jako TextBlock
        /// 
        /// </summary>
        /// <param name="name">nazwa dodawanego elementu do wyświetlenia</param>
        /// <returns>textblock do dodania do contenta jako wrapPanel</returns>
        private TextBlock addTextBlockPropTag4newFiles(string name)
        {
            // Same as addTextBlockPropTag, but a click appends the word to the add tab's
            // newFileTags box.
            TextBlock block = new TextBlock();

            block.Cursor = Cursors.Hand;
            block.Foreground = new SolidColorBrush(Colors.MidnightBlue);

            block.MouseLeftButtonDown += addProTag4newFiles_RequestNavigate;

            block.Text = name.Trim() + " ";

            return block;
        }

        /// <summary>
        /// wciśnięcie przez użytkownika na elemencie podpowiedzi z listy
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void addProTag4newFiles_RequestNavigate(object sender, MouseButtonEventArgs e)
        {
            // Appends the clicked word, trailing space included, to the add tab's tag box.
            TextBlock tmp = sender as TextBlock;

            newFileTags.Text += tmp.Text;
        }

        /// <summary>
        /// Removes the selected queued files one at a time. Each removal from the bound collection
        /// also removes the file from the selection, which ends the loop once none is selected.
        /// </summary>
        private void fileSelectDelete_Click(object sender, RoutedEventArgs e)
        {
            if (newFileDest.Items.Count != 0)
            {
                while (newFileDest.SelectedItems.Count > 0)
                {
                    seleFiles.Remove(_FilesCollection.ElementAt<FileInsertData>(newFileDest.SelectedIndex).name);
                    // ArrayList.Remove drops only the first matching entry, so one .jpg entry is
                    // removed per removed .jpg file and the others stay.
                    extensionList.Remove(System.IO.Path.GetExtension(_FilesCollection.ElementAt<FileInsertData>(newFileDest.SelectedIndex).path + '\\' + _FilesCollection.ElementAt<FileInsertData>(newFileDest.SelectedIndex).name));
                    // The buttons are disabled once the queue is empty.
                    _FilesCollection.RemoveAt(newFileDest.SelectedIndex);
                }

                if (_FilesCollection.Count == 0)
                {
                    enableButton(false);
                }
            }

        }

        private void newFileAddEnter_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                newFileAddButton_Click(sender, e);
            }
        }
        /// <summary>
        /// Saves every queued file to the catalogue. A file already stored with the same name,
        /// folder and drive is skipped, getting no new row and no tags. A new file gets indexed=1
        /// and link rows when the tag box has words, and indexed=0 otherwise. The add tab is then
        /// reset.
        /// </summary>
        private void newFileAddButton_Click(object sender, RoutedEventArgs e)
        {

            string allTags = newFileTags.Text;
            string[] arrayTags = allTags.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            int arrayTagsLength = arrayTags.Length;

            List<int> tagsToAdd = new List<int>();

            // Tag ids are resolved only when the box has words. Otherwise tagsToAdd stays empty
            // and no link rows are written below.
            if (newFileTags.Text.Trim().Length > 0)
            {
                for (int z = 0; z < arrayTagsLength; z++)
                {
                    SQLiteCommand cmd = conn.CreateCommand();
                    cmd.CommandText = "SELECT id FROM tags WHERE word=@word";
                    cmd.Parameters.AddWithValue("@word", arrayTags[z]);
                    SQLiteDataReader sqlite_datareader = cmd.ExecuteReader();
                    sqlite_datareader.Read();
                    if (sqlite_datareader.HasRows)
                    {
                        tagsToAdd.Add(Convert.ToInt32(sqlite_datareader["id"]));
                        sqlite_datareader.Close();
                    }
                    else
                    {
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "INSERT INTO tags (word) VALUES(@word)";
                        cmd.Parameters.AddWithValue("@word", arrayTags[z]);
                        cmd.ExecuteNonQuery();
                        cmd = conn.CreateCommand();
                        cmd.CommandText = "SELECT id FROM tags ORDER BY id DESC LIMIT 1";
                        SQLiteDataReader sqlite_datareader2 = cmd.ExecuteReader();
                        sqlite_datareader2.Read();
                        tagsToAdd.Add(Convert.ToInt32(sqlite_datareader2["id"]));
                        sqlite_datareader2.Close();
                    }
                }
            }

            foreach (FileInsertData item in _FilesCollection)
            {
                // The drive id comes from the folder's first character, the drive letter for paths
                // such as D:\photos.
                int driveID = DriveUtils.driveID(item.path.Substring(0, 1));

                SQLiteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "SELECT id FROM files WHERE name=@name AND path=@path AND drive_id=@driveId";
                cmd.Parameters.AddWithValue("@name", item.name);
                cmd.Parameters.AddWithValue("@path", item.path);
                cmd.Parameters.AddWithValue("@driveId", driveID);
                SQLiteDataReader existingFile = cmd.ExecuteReader();
                // Only names not yet stored for that folder and drive are inserted; the reader
                // stays open until the end of the iteration.
                if (!existingFile.HasRows)
                {
                    // FileInfo provides the extension, with its dot, and the size in bytes;
                    // Windows accepts "/" as a path separator here.
                    FileInfo tmpFile = new FileInfo(item.path + "/" + item.name);


                    cmd = conn.CreateCommand();

                    // With words in the tag box, the file is stored as already tagged; without
                    // them, it is stored with indexed=0 and appears in the untagged list.
                    if (newFileTags.Text.Trim().Length > 0)
                    {
                        cmd.CommandText = "INSERT INTO files (name,extension,path,size,drive_id,indexed) VALUES(@name,@extension,@path,@size,@driveId,1)";
                    }
                    else
                    {
                        cmd.CommandText = "INSERT INTO files (name,extension,path,size,drive_id,indexed) VALUES(@name,@extension,@path,@size,@driveId,0)";
                    }
                    cmd.Parameters.AddWithValue("@name", item.name);
                    cmd.Parameters.AddWithValue("@extension", tmpFile.Extension);
                    cmd.Parameters.AddWithValue("@path", item.path);
                    cmd.Parameters.AddWithValue("@size", tmpFile.Length);
                    cmd.Parameters.AddWithValue("@driveId", driveID);
                    cmd.ExecuteNonQuery();

                    cmd = conn.CreateCommand();
                    // The newest file id is taken as the row just inserted, which holds as long as
                    // nothing else inserts into files in between.
                    cmd.CommandText = "SELECT id FROM files ORDER BY id DESC LIMIT 1";
                    SQLiteDataReader sqlite_datareader2 = cmd.ExecuteReader();
                    sqlite_datareader2.Read();
                    int lastFileID = Convert.ToInt32(sqlite_datareader2["id"]);
                    sqlite_datareader2.Close();

                    if (newFileTags.Text.Trim().Length > 0)
                    {
                        int[] tagsIDToAdd = tagsToAdd.ToArray();

                        string sql = "";
                        // One link row per tag for the new file, sent as a single batch. For
                        // example, 2 tags give 2 INSERT statements.
                        for (int z = 0; z < arrayTagsLength; z++)
                        {
                            sql += "INSERT INTO f_has_t (file_id,tag_id) VALUES(" + lastFileID + "," + tagsIDToAdd[z] + ");";
                        }
                        cmd = conn.CreateCommand();
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                }
                existingFile.Close();
            }

            // Empties the queue and everything kept in step with it, and disables the buttons,
            // which also clears the suggestions.
            _FilesCollection.Clear();
            seleFiles.Clear();
            newFileTags.Clear();
            extensionList.Clear();
            enableButton(false);

            if (newFileTags.Text.Trim().Length == 0)
            {
                tagFilesRefresh_Click(sender, e);
            }

            Everything.message("Dodano", "Pomyślnie dodano plik", "info");
        }

        /// <summary>
        /// Discards the queue without saving, resetting the same state as a finished save.
        /// </summary>
        private void newFileClearButton_Click(object sender, RoutedEventArgs e)
        {
            _FilesCollection.Clear();
            seleFiles.Clear();
            extensionList.Clear();
            propTags.Children.Clear();
            newFileTags.Text = "";
            enableButton(false);
        }

        /// <summary>
        /// Normalises a tag box: lowercases the text, turns commas into spaces, and keeps each word
        /// once, joined by single spaces. For example, "Sea, KIDS sea" becomes "sea  kids sea" and
        /// then "sea kids".
        /// </summary>
        private void newFileTags_checking(TextBox name)
        {
            name.Text = name.Text.ToLower();
            name.Text = Regex.Replace(name.Text, "[,]", " ");

            string[] listTags = name.Text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
            name.Text = String.Join(" ", listTags);
        }

        /// <summary>
        /// Runs the normalisation on whichever TextBox raised the event, when focus leaves it.
        /// </summary>
        private void newFileTags_Leaving(object sender, RoutedEventArgs e)
        {
            TextBox name = sender as TextBox;

            newFileTags_checking(name);
        }

        #endregion

        /// <summary>
        /// Switches to the tab for adding new files; menuPlikiSzukaj_Click below does the same for
        /// the search tab.
        /// </summary>
        private void menuPlikiDodaj_Click(object sender, RoutedEventArgs e)
        {
            TabItem3.IsSelected = true;
        }

        private void menuPlikiSzukaj_Click(object sender, RoutedEventArgs e)
        {
            TabItem1.IsSelected = true;
        }
    }
}
