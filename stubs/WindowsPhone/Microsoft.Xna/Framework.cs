// Stand-in for XNA on the phone: the app folder's files, sound effects (read, not played) and the Guide's message box.
using System;
using System.IO;
using PhoneStandIn;

namespace Microsoft.Xna.Framework
{
    /// <summary>Opens a file of the app's install folder.</summary>
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        }
    }

    public static class FrameworkDispatcher
    {
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>A sound read from a WAV stream; the phone has no speaker here, so Play only counts it.</summary>
    public class SoundEffect
    {
        SoundEffect()
        {
        }

        public static SoundEffect FromStream(Stream stream)
        {
            using (var reader = new BinaryReader(stream))
                if (new string(reader.ReadChars(4)) != "RIFF")
                    throw new ArgumentException("Not a WAV stream");
            return new SoundEffect();
        }

        public bool Play()
        {
            Handset.Current.SoundsPlayed++;
            return true;
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None }

    /// <summary>A box shown by the phone; the user's answer reaches the callback on the UI thread.</summary>
    public static class Guide
    {
        class Answer : IAsyncResult
        {
            public int? Button;
            public object AsyncState { get; set; }
            public System.Threading.WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return true; } }
        }

        public static bool IsVisible
        {
            get { return Handset.Current.OpenBox != null; }
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, System.Collections.Generic.IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            var result = new Answer { AsyncState = state };
            Handset.Current.ShowBox(title, text, System.Linq.Enumerable.ToArray(buttons), button =>
            {
                result.Button = button;
                callback?.Invoke(result);
            });
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            return ((Answer)result).Button;
        }
    }
}
