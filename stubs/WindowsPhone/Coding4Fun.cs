// Stand-in for Coding4Fun's ToastPrompt: the phone shows the toast as a line of its screen.
using System.Windows.Media;
using PhoneStandIn;

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public ImageSource ImageSource { get; set; }

        public void Show()
        {
            Handset.Current.Toasts.Add(Title + ": " + Message);
        }
    }
}
