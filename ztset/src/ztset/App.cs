using System.Windows;
using System.Windows.Controls;

namespace ztset {
    public partial class App : Application {
    }
}
