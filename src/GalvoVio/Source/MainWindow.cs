namespace GalvoVio
{
    public partial class MainWindow
    {
    }
}
