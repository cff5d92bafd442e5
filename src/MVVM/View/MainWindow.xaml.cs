/*
 * Loads the window's XAML, then gives the window the regular font and the product and title texts
 * the medium one.
 */
using System.Windows;
using winBundle.Core;

namespace winBundle.MVVM.View
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            FontFamily = FontHelper.GetRegularFontFamily();
            ProductText.FontFamily = FontHelper.GetMediumFontFamily();
            TitleText.FontFamily = FontHelper.GetMediumFontFamily();
        }
    }
}
