using System.Text;
using System.Windows;

namespace ME_Game_Servers_Blocker
{
    public partial class App : Application
    {
        public App()
        {
            // NotificationDialog repairs Arabic text with code page 1256, which .NET only has
            // once this provider is registered.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }
}
