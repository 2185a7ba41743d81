/*
 * Lets the user pick an FPGA binary and a register write file and toggle the log window, all
 * backed by the application's user settings. The constructor fills the fields from settings,
 * showing stored paths only if those files still exist. The browse buttons go through OpenFile,
 * which also remembers the last folder. OK copies the fields back into the settings and closes
 * with DialogResult true, while Cancel closes with false without copying.
 */
namespace AD9864_74SpiGui {
  using System.IO;
  using System.Windows;
  using Microsoft.Win32;

  /// <summary>
  ///   Interaction logic for SettingsWindow.xaml
  /// </summary>
  public partial class SettingsWindow {

    public SettingsWindow() {
      this.InitializeComponent();
      if (File.Exists(Properties.Settings.Default.FpgaBinary))
        this.FpgaBinary = Properties.Settings.Default.FpgaBinary;
      if (File.Exists(Properties.Settings.Default.WriteFile))
        this.WriteFile = Properties.Settings.Default.WriteFile;
      this.showLogCheckBox.IsChecked = Properties.Settings.Default.ShowLogWindow;
    }

    public string FpgaBinary {
      get {
        return this.fpgaBinary.Text;
      }
      private set {
        this.fpgaBinary.Text = value;
      }
    }

    public string WriteFile {
      get {
        return this.writeRegisterFile.Text;
      }
      private set {
        this.writeRegisterFile.Text = value;
      }
    }

    /// <summary>
    /// Returns the chosen path, or an empty string when the dialog is cancelled, which the button
    /// handlers treat as keeping the current text.
    /// </summary>
    private string OpenFile(string ext, string filter) {
      var dialog = new OpenFileDialog {
        CheckFileExists = true,
        CheckPathExists = true,
        DefaultExt = ext,
        Filter = filter
      };
      if (Directory.Exists(Properties.Settings.Default.LastFileOpenDirectory))
        dialog.InitialDirectory = Properties.Settings.Default.LastFileOpenDirectory;
      var fileName = "";
      var result = dialog.ShowDialog();
      if (!result.GetValueOrDefault())
        return fileName;
      fileName = dialog.FileName;
      // The last folder is stored even if this window is later cancelled.
      Properties.Settings.Default.LastFileOpenDirectory = Path.GetDirectoryName(fileName);
      return fileName;
    }

    private void FpgaBinaryOpenButtonClicked(object sender, RoutedEventArgs e) {
      var fileName = this.OpenFile(".bin", "Binary Files (*.bin)|*.bin|All Files (*.*)|*.*");
      if ("" != fileName)
        this.fpgaBinary.Text = fileName;
    }

    private void WriteRegisterFileOpenButtonClicked(object sender, RoutedEventArgs e) {
      var fileName = this.OpenFile(".txt", "Text documents (.txt)|*.txt");
      if ("" != fileName)
        this.writeRegisterFile.Text = fileName;
    }

    private void CancelButtonClicked(object sender, RoutedEventArgs e) {
      this.DialogResult = false;
      this.Close();
    }

    private void OkButtonClicked(object sender, RoutedEventArgs e) {
      this.DialogResult = true;
      // Paths are copied as they stand, without the existence check the constructor applies.
      Properties.Settings.Default.FpgaBinary = this.fpgaBinary.Text;
      Properties.Settings.Default.WriteFile = this.writeRegisterFile.Text;
      Properties.Settings.Default.ShowLogWindow = this.showLogCheckBox.IsChecked.Value;
      this.Close();
    }
  }
}
