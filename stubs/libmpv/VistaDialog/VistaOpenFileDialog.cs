// Stand-in for the Vista-style open-file dialog of the mpv wrapper library (libmpv.VistaDialog), which is
// not part of this program's source. It hands on to the WPF dialog Microsoft.Win32.OpenFileDialog.
using System.Windows;
using Microsoft.Win32;

namespace libmpv.VistaDialog
{
    public class VistaOpenFileDialog
    {
        private readonly OpenFileDialog _dialog = new OpenFileDialog();

        public bool Multiselect { get => _dialog.Multiselect; set => _dialog.Multiselect = value; }
        public string Title { get => _dialog.Title; set => _dialog.Title = value; }
        public bool RestoreDirectory { get => _dialog.RestoreDirectory; set => _dialog.RestoreDirectory = value; }
        public string Filter { get => _dialog.Filter; set => _dialog.Filter = value; }
        public string FileName => _dialog.FileName;

        public bool? ShowDialog(Window owner) => owner != null ? _dialog.ShowDialog(owner) : _dialog.ShowDialog();
    }
}
