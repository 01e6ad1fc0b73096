using System.Data.SQLite;
using System.Text.RegularExpressions;
using System;
using System.Linq; 
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Diagnostics;
using System.ComponentModel;

/// <summary>
/// edycja pojedynczego pliku
/// </summary>
namespace FileTagger
{
    /// <summary>
    /// Edycja pojedynczego pliku w bazie.
    /// </summary>
    public partial class EditFile : UserControl
    {
        /// <summary>
        /// Reader for the selected file's row, kept open after loading because the open-file,
        /// open-folder and suggestion code read its name and path later. It is closed when
        /// another file is loaded or the editor is closed.
        /// </summary>
        private SQLiteDataReader fileEditing;
        /// <summary>
        /// Id of the file on screen, -1 before the first load. Together with wasLoaded it decides
        /// whether a Loaded event must reload data.
        /// </summary>
        private int lastSelected = -1;
        private bool wasLoaded = false;

        /// <summary>
        /// Inicjalizacja
        /// </summary>
        public EditFile()
        {
            // Required to initialize variables
            InitializeComponent();
        }

        /// <summary>
        /// Metoda zajmuje się wczytaniem danych do tej kontrolki
        /// </summary>
        /// <param name="sender">Kontrolka która zaczyna rolę wysłającego</param>
        /// <param name="e">Dodatkowe informacje</param>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // je³i jeszcze nie za³adowano lub cz³owiek wybra³ inny plik w bazie
            if (wasLoaded == false || lastSelected != Window1.whichSelected)
            {
                // Both guards are set before querying. A repeated Loaded event for the same file
                // then keeps whatever tags the user has typed but not saved.
                wasLoaded = true;
                lastSelected = Window1.whichSelected;

                // czysczenie starych danych
                tagsFileEdit.Clear();

                // pobranie danych o pliku z bazy
                SQLiteCommand CMD = Window1.conn.CreateCommand();
                // Read() is not checked, so if no row has this id, the column reads below throw.
                CMD.CommandText = "SELECT * FROM files WHERE id=" + lastSelected + ";";
                if (fileEditing != null) { fileEditing.Close(); }
                fileEditing = CMD.ExecuteReader();
                fileEditing.Read();

                // pobieranie tagów tego pliku
                CMD = Window1.conn.CreateCommand();
                // Tags are written space-separated, the same form newFileTags_Leaving produces and
                // the save splits on. The trailing space left by the loop is trimmed afterwards.
                CMD.CommandText = "SELECT t.word FROM tags t, f_has_t ft WHERE ft.tag_id=t.id AND ft.file_id=" +
                    Window1.whichSelected + ";";
                SQLiteDataReader tags = CMD.ExecuteReader();

                // pokazanie tagów tego pliku tam gdzie ich edycja
                while (tags.Read())
                {
                    tagsFileEdit.Text += tags["word"].ToString() + " ";
                }
                tags.Close();

                tagsFileEdit.Text = tagsFileEdit.Text.Trim();

                // informacje pogl¹dowe o pliku
                labelPlik.Content = fileEditing["name"].ToString();
                labelLokalizacja.Content = fileEditing["path"].ToString();
                labelData.Content = fileEditing["date"].ToString();
                // Size is stored in bytes and goes to the long overload, so 1536 shows as "1.5
                // KB".
                labelRozmiar.Content = DriveUtils.humanFileSize(Convert.ToInt64(fileEditing["size"]));

                // Must run after fileEditing has been read, because the suggestion query takes the
                // extension from its name column.
                this.getPopularTags();
            }
        }

        /// <summary>
        /// Pobieranie popularnych tagów dla rozszerzenia edytowanego pliku.
        /// Najpopularniejsze 20 tagów z ostatnich 1000 plików (ze wzglêdów wydajnociowych).
        /// </summary>
        private void getPopularTags()
        {
            // czysczenie poprzednich sugerowanych tagów
            this.propTagsEdit.Children.Clear();

            // wykonanie polecenia w bazie
            SQLiteCommand CMD = Window1.conn.CreateCommand();
            // Only the 1000 newest indexed files with the same extension are counted, then the 20
            // most frequent words are kept. Path.GetExtension returns the dot, as in ".jpg", so
            // rows match only if their extension is stored the same way.
            CMD.CommandText = "SELECT t.word,count(t.word) co FROM tags t, f_has_t ft WHERE ft.tag_id=t.id AND ft.file_id IN (SELECT id FROM files WHERE " +
                "extension=@extension AND indexed=1 ORDER BY id DESC LIMIT 1000) " +
                "GROUP BY t.word ORDER BY co DESC LIMIT 20";
            CMD.Parameters.AddWithValue("@extension", System.IO.Path.GetExtension(this.fileEditing["name"].ToString()));
            SQLiteDataReader popularTags = CMD.ExecuteReader();


            // wypenienie informacjami kontrolki
            if (popularTags.HasRows)
            {
                while (popularTags.Read())
                {
                    if (Convert.ToInt32(popularTags["co"]) != 0)
                    {
                        this.propTagsEdit.Children.Add(this.addTextBlockPropTag(popularTags["word"].ToString()));
                    }
                }
            }
            popularTags.Close();
        }


        /// <summary>
        /// Dodawanie pojedynczego TextBlocka z sugerowalnym tagiem do kontrolki WrapPanel (Opakowanie).
        /// TextBlock zawiera informacjê o cursorze oraz kolorze linku jak na pierwszych przegl¹darkach internetowych.
        /// </summary>
        /// <param name="name">Nazwa sugerowalnego tagu</param>
        /// <returns>Zwraca obiekt TextBlock z sugerowanym tagiem</returns>
        private TextBlock addTextBlockPropTag(string name)
        {
            TextBlock block = new TextBlock();
            block.Cursor = Cursors.Hand;
            block.Foreground = new SolidColorBrush(Colors.MidnightBlue);
            block.MouseLeftButtonDown += new MouseButtonEventHandler(addProTag_RequestNavigate);
            // The leading space separates the suggestion from the text it is appended to, so "sea"
            // plus a click on "beach" gives "sea beach". On an empty box the extra space is
            // dropped when the tags are split on save.
            block.Text = " " + name.Trim();
            return (block);
        }

        /// <summary>
        /// Metoda zajmuje siê wprowadzeniem sugerowanego tagu do pola tekstowego przypisania tagow do pliku podczas edycji.
        /// </summary>
        /// <param name="sender">TextBlock jak¹ klikniêto</param>
        /// <param name="e">Dodatkowe informacje, np. Konkretnie wspó³rzêdne przyère muszki (mouse)</param>
        private void addProTag_RequestNavigate(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBlock sTB = sender as TextBlock;
            // Clicking the same suggestion twice adds the word twice. The Distinct in the save
            // keeps only one link.
            tagsFileEdit.Text += sTB.Text;
        }

        /// <summary>
        /// Metoda zajmuje siê dopracowaniem tagów wpisanych przez cz³owieka
        /// </summary>
        /// <param name="sender">Nie u¿ywana</param>
        /// <param name="e">Nie u¿ywany</param>
        private void newFileTags_Leaving(object sender, RoutedEventArgs e)
        {
            // wszystko konwertowane na ma³e litery
            tagsFileEdit.Text = tagsFileEdit.Text.ToLower();

            // zamieniamy przecinki na spacje
            tagsFileEdit.Text = Regex.Replace(tagsFileEdit.Text, @"[,]", @" ");

            // dzielimy j¹ przez spacjê
            string[] result = tagsFileEdit.Text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);

            // robimy stringa na podstawie tablicy stringów i usuwamy duplikujce siê nazwy tagów
            tagsFileEdit.Text = String.Join(" ", result.Distinct().ToArray());
        }

        /// <summary>
        /// Zamykanie edycji pliku
        /// </summary>
        /// <param name="sender">WpfElement u¿ytkownika</param>
        /// <param name="e">Potencjalne dodatkowe informacje</param>
        private void tagFileCancelButton_Click(object sender, RoutedEventArgs e)
        {
            // zamykamy okno edycji poprzez wywalenie siê z drzewa elementów
            Panel panel = this.Parent as Panel;
            // Removing the control from its parent Panel is what closes the editor. Under any
            // other kind of parent nothing happens.
            if (panel != null)
            {
                panel.Children.Remove(this);
            }
            // The file's row is released with the editor and read again when it is opened next.
            fileEditing.Close();
            wasLoaded = false;
        }

        /// <summary>
        /// Metoda zajmuje siê uruchamianim pliku wybranego podczas edycji.
        /// </summary>
        /// <param name="sender">WpfElement u¿ytkownika</param>
        /// <param name="e">Potencjalne dodatkowe informacje</param>
        private void openThisFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process proc = new Process();
                // proste przetwarzanie path z bazy danych i name z bazy danych
                proc.StartInfo.FileName = (string)fileEditing["path"] + @"\" + (string)fileEditing["name"];
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                Everything.message("Brak pliku", win32Exception.Message, "info");
            }
        }

        /// <summary>
        /// Metoda zajmuje siê uruchamianim folderu windows podczas edycji.
        /// </summary>
        /// <param name="sender">WpfElement u¿ytkownika</param>
        /// <param name="e">Potencjalne dodatkowe informacje</param>
        private void openThisFileFolder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process proc = new Process();
                // proste przetwarzanie path z bazy danych
                proc.StartInfo.FileName = (string)fileEditing["path"] + @"\";
                proc.StartInfo.UseShellExecute = true;
                proc.Start();
            }
            catch (System.ComponentModel.Win32Exception win32Exception)
            {
                Everything.message("Brak pliku", win32Exception.Message, "info");
            }
        }

        /// <summary>
        /// Metoda zajmuje siê wprowadzaniem tagów zmienionych podczas edycji przez cz³owieka
        /// </summary>
        /// <param name="sender">WpfElement u¿ytkownika</param>
        /// <param name="e">Potencjalne dodatkowe informacje</param>
        private void tagFileEditButton_Click(object sender, RoutedEventArgs e)
        {
            // An empty box saves nothing: the existing tag links stay and the editor stays open.
            if (tagsFileEdit.Text.Length > 0)
            {
                // Distinct keeps one link per word even if the text still holds duplicates.
                string[] tags = tagsFileEdit.Text.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).Distinct().ToArray();
                int tagsLength = tags.Length;
                List<int> tag_id = new List<int>();

                // dodajemy tagi do bazy tagów, i pobieramy ich id
                for (int i = 0; i < tagsLength; i++)
                {
                    // w poszukiwaniu danego tagu w bazie
                    SQLiteCommand CMD = Window1.conn.CreateCommand();
                    CMD.CommandText = "SELECT id FROM tags WHERE word=@word";
                    CMD.Parameters.AddWithValue("@word", tags[i]);
                    SQLiteDataReader Reader = CMD.ExecuteReader();
                    Reader.Read();

                    // je³i tag ju¿ istnieje
                    if (Reader.HasRows)
                    {
                        tag_id.Add(Convert.ToInt32(Reader["id"]));
                        Reader.Close();
                    }
                    // je³i tag nie istnieje
                    else
                    {
                        // dodajemy nowy tag do bazy
                        CMD = Window1.conn.CreateCommand();
                        CMD.CommandText = "INSERT INTO tags (word) VALUES(@word)";
                        CMD.Parameters.AddWithValue("@word", tags[i]);
                        CMD.ExecuteNonQuery();

                        // i pobieramy jego id (ostatnie id)
                        CMD = Window1.conn.CreateCommand();
                        // The new tag's id is taken as the highest id in tags. This relies on the
                        // row just inserted having the largest id.
                        CMD.CommandText = "SELECT id FROM tags ORDER BY id DESC LIMIT 1";
                        Reader = CMD.ExecuteReader();
                        Reader.Read();
                        tag_id.Add(Convert.ToInt32(Reader["id"]));
                        Reader.Close();
                    }
                }

                // idTags[i] belongs to tags[i], since exactly one id was added per tag in the same
                // order.
                int[] idTags = tag_id.ToArray();

                // usuwamy stare pozycje z bazy danych tagów dla pliku
                SQLiteCommand CMD1 = Window1.conn.CreateCommand();
                // The old links are deleted first, so the saved set replaces the file's tags
                // instead of adding to them.
                CMD1.CommandText = "DELETE FROM f_has_t WHERE file_id=" + lastSelected;
                CMD1.ExecuteNonQuery();

                // dodajemy nowe pozycje do bazy danych tagów dla pliku
                string query = "";
                for (int i = 0; i < tagsLength; i++)
                {
                    // All inserts go in one command and SQLite runs them in order. File 7 with tag
                    // ids 3 and 5 gives "INSERT ... VALUES(7,3);INSERT ... VALUES(7,5);".
                    query += "INSERT INTO f_has_t (file_id,tag_id) " +
                        "VALUES(" + lastSelected + "," + idTags[i] + ");";
                }
                SQLiteCommand CMD2 = Window1.conn.CreateCommand();
                CMD2.CommandText = query;
                CMD2.ExecuteNonQuery();

                Everything.message("Zmieniono", "Pomyślnie zmioniono tagi plika.", "info");
                // Reuses the cancel handler to close the editor after saving.
                tagFileCancelButton_Click(sender, e);
            }
        }

        /// <summary>
        /// Metoda zajmuje siê usuniêciem pliku z bazy.
        /// </summary>
        /// <param name="sender">WpfElement u¿ytkownika</param>
        /// <param name="e">Potencjalne dodatkowe informacje</param>
        private void tagFileDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            // pytamy siê czy na pewno chcemy usun¹æ plik
            System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(
                "Czy na pewno chcesz usunąć ten plik z bazy?",
                "Usuwanie pliku",
                System.Windows.Forms.MessageBoxButtons.YesNo,
                System.Windows.Forms.MessageBoxIcon.Question,
                System.Windows.Forms.MessageBoxDefaultButton.Button2);

            // sprawdzenie jawnie czy da siê usun¹æ plik
            if (result == System.Windows.Forms.DialogResult.Yes)
            {
                // usuwamy powiazania tagow pliku oraz sam plik z bazy
                SQLiteCommand CMD = Window1.conn.CreateCommand();
                // Links are deleted before the file row so that no f_has_t row is left pointing at
                // it. Words in tags stay even when no file uses them any more.
                CMD.CommandText = "DELETE FROM f_has_t WHERE file_id=" + lastSelected + "; DELETE FROM files WHERE id=" + lastSelected + ";";
                CMD.ExecuteNonQuery();

                Everything.message("Usunięto", "Pomyślnie usunięto plik z bazy.", "info");
                tagFileCancelButton_Click(sender, e);
            }
        }
    }
}
