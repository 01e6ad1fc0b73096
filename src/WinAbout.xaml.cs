/*
 * Builds the about window from its XAML, then fills its two text blocks with fixed strings.
 */
using System.Windows;
using System.Windows.Controls;

namespace FileTagger
{
    /// <summary>
    /// Klasa zawiera informacje o porgramie
    /// </summary>
    public partial class WinAbout : Window
    {
        public WinAbout()
        {
            InitializeComponent();
            // These assignments must follow InitializeComponent, which creates the named text
            // blocks.
            this.textBlockWersja.Text = "1.0";
            this.textBlockIDkomp.Text = "20100615#1655";
        }
    }
}
