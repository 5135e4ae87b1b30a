using System.Windows;

namespace EEPROM_Write_Tool_For_M4
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App
    {
    }
}
