/*
 * A WPF window whose constructor only loads its XAML-defined content.
 */
namespace Ixtelin.Evnelia.GUI
{
    using System.Windows;

    public partial class ExceptionHandleWindow : Window
    {
        public ExceptionHandleWindow()
        {
            this.InitializeComponent();
        }
    }
}
