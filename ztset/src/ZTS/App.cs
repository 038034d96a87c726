/*
 * An empty WPF application class; its behaviour comes from the Application base class.
 */
using System.Windows;

namespace ZTS
{
    public class App : Application
    {
    }
}
