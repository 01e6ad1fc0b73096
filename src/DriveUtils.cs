using System;
using System.Collections.Generic;
using System.Management;
using System.Data.SQLite;

namespace FileTagger
{
    /// <summary>
    /// Klasa zajmuje siê detekcj¹ dysków twardych.
    /// </summary>
    class DriveUtils
    {
        /// <summary>
        /// Przedstawia numer ID dysku, w bazie danych.
        /// </summary>
        /// <param name="driveLetter">Litera dysku</param>
        /// <returns>Zwraca numer ID dysku</returns>
        public static int driveID(string driveLetter)
        {
            // WMI DeviceID is the letter plus a colon, so "c" becomes "C:". The argument must be
            // the bare letter.
            ManagementObjectSearcher searchD = new ManagementObjectSearcher(
                "SELECT * FROM Win32_LogicalDisk WHERE DeviceID='" + driveLetter.ToUpper() + ":'");
            ManagementObjectCollection listDrives = searchD.Get();

            // A DeviceID matches at most one disk, so the loop returns on its first item.
            foreach (ManagementObject drive in listDrives)
            {
                SQLiteCommand CMD = Window1.conn.CreateCommand();
                CMD.CommandText = "SELECT id FROM drives WHERE serial_number=@serial";
                CMD.Parameters.AddWithValue("@serial", Convert.ToString(drive["VolumeSerialNumber"]));
                SQLiteDataReader Reader = CMD.ExecuteReader();
                Reader.Read();
                if (Reader.HasRows)
                {
                    // Convert.ToInt16 limits drive ids to 32767 and throws OverflowException above
                    // that.
                    short id = Convert.ToInt16(Reader["id"]);
                    Reader.Close();
                    return id;
                }
                else // trzeba doda na dysk siê w bazie danych
                {
                    // An unknown disk is registered under its volume serial, so later letter
                    // changes still map to this row. The letter is stored exactly as passed in.
                    CMD = Window1.conn.CreateCommand();
                    CMD.CommandText = "INSERT INTO drives (serial_number,name,letter,size,file_system) " +
                        "VALUES(@serial,@name,@letter,@size,@fs)";
                    CMD.Parameters.AddWithValue("@serial", Convert.ToString(drive["VolumeSerialNumber"]));
                    CMD.Parameters.AddWithValue("@name", Convert.ToString(drive["VolumeName"]));
                    CMD.Parameters.AddWithValue("@letter", driveLetter);
                    CMD.Parameters.AddWithValue("@size", Convert.ToString(drive["Size"]));
                    CMD.Parameters.AddWithValue("@fs", Convert.ToString(drive["FileSystem"]));
                    // The id is then read back by serial number.
                    CMD.ExecuteNonQuery();

                    // zwracamy dodane id dysku
                    CMD = Window1.conn.CreateCommand();
                    CMD.CommandText = "SELECT id FROM drives WHERE serial_number=@serial";
                    CMD.Parameters.AddWithValue("@serial", Convert.ToString(drive["VolumeSerialNumber"]));
                    Reader.Close();
                    Reader = CMD.ExecuteReader();
                    Reader.Read();
                    short newId = Convert.ToInt16(Reader["id"]);
                    Reader.Close();
                    return newId;
                }
            }
            // 0 means WMI found no disk under this letter.
            return (0);
        }

        /// <summary>
        /// Metoda szuka literki dysku w komputerze korzystaj¹c z bazy danych.
        /// </summary>
        /// <param name="watchDir">Wpis monitorowanego folderu [sciezka, podfoldery, id dysku] z bazy danych</param>
        /// <returns>Zwraca prawid³ow¹ lietrê dysku jeli osi¹galny</returns>
        public static string driveChanged(string[] watchDir)
        {
            SQLiteCommand CMD = Window1.conn.CreateCommand();
            // watchDir[2] is the drives row id, and watchDir[0] is the stored path beginning with
            // letter and colon.
            CMD.CommandText = "SELECT * FROM drives WHERE id=" + Convert.ToInt32(watchDir[2]) + ";";
            SQLiteDataReader Reader = CMD.ExecuteReader();
            Reader.Read();
            ManagementObjectSearcher searchD = new ManagementObjectSearcher(
                "SELECT * FROM Win32_LogicalDisk WHERE VolumeSerialNumber='" + Reader["serial_number"].ToString() + "'");
            Reader.Close();
            ManagementObjectCollection listDrives = searchD.Get();
            foreach (ManagementObject drive in listDrives)
            {
                // The first two characters are replaced with the disk's current DeviceID, so
                // "D:\photos" on a disk now at E: becomes "E:\photos".
                return (drive["DeviceID"] + watchDir[0].Substring(2));
            }
            // If no disk with that serial is attached, the stored path comes back unchanged.
            return (watchDir[0]);
        }

        /// <summary>
        /// Metoda zajmuje siê prezentowaniem informacji o dysku w po³¹czeniu z baz¹ danych.
        /// </summary>
        /// <param name="driveLetter">Litera dysku</param>
        /// <returns>Zwraca slownik z informacjami o dysku</returns>
        public static Dictionary<string, string> driveInfo(string driveLetter)
        {
            ManagementObjectSearcher searchD = new ManagementObjectSearcher(
                "SELECT * FROM Win32_LogicalDisk WHERE DeviceID='" + driveLetter.ToUpper() + ":'");
            ManagementObjectCollection listDrives = searchD.Get();
            Dictionary<string, string> returnValues = new Dictionary<string, string>();
            foreach (ManagementObject drive in listDrives)
            {
                // wyci¹ganie z bazy danych informajci o tym dysku znanym przez system
                SQLiteCommand CMD = Window1.conn.CreateCommand();
                // driveID registers the disk when it is unknown, so a row exists here. If the
                // letter is not present, the dictionary is returned empty.
                CMD.CommandText = "SELECT * FROM drives WHERE id=" + DriveUtils.driveID(driveLetter);
                SQLiteDataReader Reader = CMD.ExecuteReader();
                Reader.Read();
                returnValues.Add("id", Reader["id"].ToString());
                returnValues.Add("serial_number", Reader["serial_number"].ToString());
                returnValues.Add("name", Reader["name"].ToString());
                returnValues.Add("letter", Reader["letter"].ToString());
                returnValues.Add("size", Reader["size"].ToString());
                returnValues.Add("file_system", Reader["file_system"].ToString());
                Reader.Close();

                break; // wychodzimy z pêtli foreach
            }
            return (returnValues);
        }

        /// <summary>
        /// Metoda przyjmuje bajty, zwraca tekst o rozmiarze pliku.
        /// </summary>
        /// <param name="size">iloæ bajtów</param>
        /// <returns>Tekst opisuj¹cy rozmiar pliku</returns>
        public static String humanFileSize(int size)
        {
            String[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            Double sizeR = size;
            int i = 0;
            // Divides by 1024 until below 1024 or the last suffix is reached. 5242880 gives "5
            // MB", with at most two decimals in the current culture's format.
            while (sizeR >= 1024 && (i + 1) < SizeSuffixes.Length) { i++; sizeR /= 1024; }
            return (String.Format("{0:0.##} {1}", sizeR, SizeSuffixes[i]));
        }

        /// <summary>
        /// Metoda przyjmuje bajty, zwraca tekst o rozmiarze pliku.
        /// </summary>
        /// <param name="size">iloæ bajtów</param>
        /// <returns>Tekst opisuj¹cy rozmiar pliku</returns>
        public static String humanFileSize(long size)
        {
            String[] SizeSuffixes = { "B", "KB", "MB", "GB", "TB", "PB", "EB" };
            double sizeR = size;
            int i = 0;
            while (sizeR >= 1024 && (i + 1) < SizeSuffixes.Length) { i++; sizeR /= 1024; }
            return (String.Format("{0:0.##} {1}", sizeR, SizeSuffixes[i]));
        }

        /// <summary>
        /// Metoda szuka litery dysku na której znajduje siê plik
        /// </summary>
        /// <param name="path">Lokalizacja</param>
        /// <param name="name">Nazwa pliku</param>
        /// <returns>Zwraca literê dysku</returns>
        public static string whichDrive(string path, string name)
        {
            // robimy zapytanie do bazy aby otrzymaæ numer seryjny i rozmiar dysku
            SQLiteCommand CMD = Window1.conn.CreateCommand();
            // The disk is found through the drive_id of the file matching name and path. With no
            // such file, the column reads below throw.
            CMD.CommandText = "SELECT * FROM drives WHERE id=(SELECT drive_id FROM files WHERE name=@name AND path=@path);";
            CMD.Parameters.AddWithValue("@name", name);
            CMD.Parameters.AddWithValue("@path", path);
            SQLiteDataReader Reader = CMD.ExecuteReader();
            Reader.Read();

            // robimy zapytanie do winmgmts
            ManagementObjectSearcher searchD = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk WHERE VolumeSerialNumber!=NULL");
            // petla po result zwróconych
            foreach (ManagementObject drive in searchD.Get())
            {
                // porównujemy czy dysk istnieje
                if (drive["VolumeSerialNumber"].ToString() == Reader["serial_number"].ToString() &&
                    drive["Size"].ToString() == Reader["size"].ToString())
                {
                    // zwracamy nowa lokalizacje pliku
                    Reader.Close();
                    return (drive["DeviceID"] + path.Substring(2) + @"\" + name);
                }
            }
            // nie znalezino lokalizacji pliku
            Reader.Close();
            return ("not_found");
        }


        /// <summary>
        /// Wyci¹gniecie informacji o dysku, na którym znajduje siê plik z bazy danych
        /// </summary>
        /// <param name="path">Lokalizacja pliku w bazie danych</param>
        /// <param name="name">Nazwa pliku w bazie danych</param>
        /// <returns>Zwraca tekst z informacjami o dysku</returns>
        public static string driveInfoDB(string path, string name)
        {
            // robimy zapytanie do bazy
            SQLiteCommand CMD = Window1.conn.CreateCommand();
            CMD.CommandText = "SELECT * FROM drives WHERE id=(SELECT drive_id FROM files WHERE name=@name AND path=@path);";
            CMD.Parameters.AddWithValue("@name", name);
            CMD.Parameters.AddWithValue("@path", path);
            SQLiteDataReader Reader = CMD.ExecuteReader();
            Reader.Read();
            string drive_name = "";
            // sprawdzamy jaka nazwa drive
            if (Reader["name"].ToString() != "")
            {
                drive_name = "(" + Reader["name"].ToString() + "), ";
            }
            // zwracamy informacje
            string info = Reader["letter"] + @":\ " + drive_name + "Rozmiar: " + DriveUtils.humanFileSize(Convert.ToInt64(Reader["size"])) + ", Dysk: " + Reader["file_system"].ToString();
            Reader.Close();
            return (info);
        }
    }
}
