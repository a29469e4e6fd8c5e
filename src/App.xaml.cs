using System.Windows;

namespace AppToolset
{
    public partial class App : Application
    {
    }
}
