using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Data.SQLite;

namespace FileTagger
{
    /// <summary>
    /// Interaction logic for WinStats.xaml
    /// </summary>
    public partial class WinStats : Window
    {
        public WinStats()
        {
            InitializeComponent();
        }



        /// <summary>
        /// Every query below is an aggregate without GROUP BY, so each reader holds exactly one
        /// row, even on an empty table. Next to max(date) the bare date column comes from the
        /// newest row.
        /// </summary>
        public void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SQLiteCommand cmd = Window1.conn.CreateCommand();

            // count(date) skips rows whose date is NULL, while the other tables use count(*), so
            // the file figure can be lower than the row count.
            cmd.CommandText = "SELECT date,count(date) ile,max(date) FROM files;";
            SQLiteDataReader rdr = cmd.ExecuteReader(); rdr.Read();
            labelFileCount.Content = rdr["ile"].ToString();

            cmd = Window1.conn.CreateCommand();
            cmd.CommandText = "SELECT date,count(*) ile,max(date) FROM tags;";
            SQLiteDataReader tagRdr = cmd.ExecuteReader(); tagRdr.Read();
            labelTagCount.Content = tagRdr["ile"].ToString();

            cmd = Window1.conn.CreateCommand();
            cmd.CommandText = "SELECT count(*) ile FROM f_has_t;";
            SQLiteDataReader ftRdr = cmd.ExecuteReader(); ftRdr.Read();
            labelFTcount.Content = ftRdr["ile"].ToString();

            // The size is read from the same file that Window1.conn opens, beside the program.
            FileInfo SystemFiles = new FileInfo(System.Windows.Forms.Application.StartupPath + "/SystemFiles.db3");
            labelDBsize.Content = DriveUtils.humanFileSize(SystemFiles.Length);

            string[] extCount = Window1.mySettings["extn"].Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
            labelExtCount.Content = extCount.Length.ToString();

            cmd = Window1.conn.CreateCommand();
            cmd.CommandText = "SELECT date, count(*) ile, max(date) FROM folders;";
            SQLiteDataReader dirRdr = cmd.ExecuteReader(); dirRdr.Read();
            labelDirCount.Content = dirRdr["ile"].ToString();
            // The file and folder readers are read here, after later queries have run, so they
            // must stay open until this point.
            labelLastFileDate.Content = rdr["date"].ToString();
            labelLastDirDate.Content = dirRdr["date"].ToString();

            labelLastTagDate.Content = tagRdr["date"].ToString();
            rdr.Close(); tagRdr.Close(); ftRdr.Close(); dirRdr.Close();
        }
    }
}
