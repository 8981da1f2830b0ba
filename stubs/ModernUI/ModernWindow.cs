// Stand-in for FirstFloor.ModernUI's ModernWindow, with only the members this program calls: a
// plain WPF Window under the library's name, so the program's windows keep their base class.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://firstfloorsoftware.com/ModernUI", "FirstFloor.ModernUI.Windows.Controls")]

namespace FirstFloor.ModernUI.Windows.Controls
{
    public class ModernWindow : Window
    {
    }
}
