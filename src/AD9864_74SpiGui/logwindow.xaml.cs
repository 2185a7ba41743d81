/*
 * Shows log entries in a list view, each entry a LogMessage that is turned into a styled
 * ListViewItem when it is written. WriteLog shades every second row, adds the item and scrolls to
 * the end. The buttons clear the list or close the window.
 */
namespace AD9864_74SpiGui {
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Media;

  /// <summary>
  ///   Interaction logic for LogWindow.xaml
  /// </summary>
  public partial class LogWindow {
    public class LogMessage {
      public LogMessage(string msg) {
        this.Message = msg;
        this.Background = null;
        this.Foreground = null;
        this.FontStyle = FontStyles.Normal;
        this.FontWeight = FontWeights.Normal;
      }

      public ListViewItem ToItem() {
        var item = new ListViewItem();
        item.Content = this.Message;
        // A null brush leaves the item's default colour in place rather than assigning null.
        if (null != this.Foreground)
          item.Foreground = this.Foreground;
        if (null != this.Background)
          item.Background = this.Background;
        item.FontStyle = this.FontStyle;
        item.FontWeight = this.FontWeight;
        return item;
      }

      public string Message {
        get; private set;
      }

      public SolidColorBrush Foreground {
        get; set;
      }

      public SolidColorBrush Background {
        get; set;
      }

      public FontStyle FontStyle {
        get; set;
      }

      public FontWeight FontWeight {
        get; set;
      }
    }

    public LogWindow() {
      this.InitializeComponent();
    }

    public void WriteLog(LogMessage msg) {
      // Count is read before the add, so rows 0, 2, 4 and so on get AliceBlue, and this overwrites
      // any background the caller set on those messages.
      if (0 == this.logListView.Items.Count % 2)
        msg.Background = Brushes.AliceBlue;
      this.logListView.Items.Add(msg.ToItem());
      this.scrollViewer.ScrollToBottom();
    }

    private void ClearButtonClicked(object sender, RoutedEventArgs e) {
      this.logListView.Items.Clear();
    }

    private void CloseButtonClicked(object sender, RoutedEventArgs e) {
      this.Close();
    }
  }
}
