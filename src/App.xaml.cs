using System.Windows;

namespace synthesiser
{
    public partial class App : Application
    {
    }
}
