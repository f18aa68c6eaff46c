using System.Windows;

namespace MELLATRA
{
    public partial class App : Application
    {
    }
}
