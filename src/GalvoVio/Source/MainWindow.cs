namespace GalvoVio.Source
{
    public partial class MainWindow
    {
    }
}
