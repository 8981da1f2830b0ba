// Stand-in for FirstFloor.ModernUI (not served by any package registry here): a plain WPF
// Window under the library's name, so the project's windows keep their base class.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
    }
}
