namespace AD9864_74SpiGui {
  public partial class App {
  }
}
