using System;

namespace FileTagger
{
    /// <summary>
    /// Ogolne funkcje pomocnicze programu.
    /// </summary>
    class Everything
    {
        /// <summary>
        /// Wyswietla uzytkownikowi komunikat w oknie dialogowym.
        /// Informacja do u¿ytkownika od razu pojawia siê na ekranie.
        /// </summary>
        /// <param name="title">Tytul komunikatu</param>
        /// <param name="text">Tresc komunikatu</param>
        /// <param name="type">Rodzaj ikonki: warn, error lub info</param>
        public static void message(String title, String text, String type)
        {
            System.Windows.Forms.MessageBoxIcon mType;
            // An unknown or misspelt type falls back to the Warning icon instead of failing.
            switch (type)
            {
                case "warn": mType = System.Windows.Forms.MessageBoxIcon.Exclamation;
                    break;

                case "error": mType = System.Windows.Forms.MessageBoxIcon.Hand;
                    break;

                case "info": mType = System.Windows.Forms.MessageBoxIcon.Asterisk;
                    break;

                default: mType = System.Windows.Forms.MessageBoxIcon.Warning;
                    break;
            }

            // Shown modal, so the caller waits until OK is pressed. Text comes before title in
            // this call.
            System.Windows.Forms.MessageBox.Show(text, title,
                System.Windows.Forms.MessageBoxButtons.OK, mType);
        }
    }
}
