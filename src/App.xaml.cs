using System.Windows;

namespace PcInfo;

/// <summary>Programmet: resurserna i App.xaml och huvudfönstret som öppnas vid start.</summary>
public partial class App : Application
{
}
