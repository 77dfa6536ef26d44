/*
 * Four key-press sounds. Each method opens a WAV file from the app package, decodes it into an XNA
 * SoundEffect, pumps the framework dispatcher and then plays it. Every call opens and decodes the
 * file again.
 */
using Microsoft.Xna.Framework.Audio;
using System.IO;
using Microsoft.Xna.Framework;


namespace CalculatorLibrary
{
    public static class SoundEffects
    {
        public static void PlayDelete()
        {
            // The path is relative to the app's content; OpenStream throws if the file is not
            // packaged.
            Stream stream = TitleContainer.OpenStream("Sounds/KeypressDelete.wav");
            SoundEffect effect = SoundEffect.FromStream(stream);
            // XNA audio needs the dispatcher pumped when it runs outside an XNA Game loop, so
            // Update is called before Play.
            FrameworkDispatcher.Update();
            effect.Play();
        }

        public static void PlayReturn()
        {
            Stream stream = TitleContainer.OpenStream("Sounds/KeypressReturn.wav");
            SoundEffect effect = SoundEffect.FromStream(stream);
            FrameworkDispatcher.Update();
            effect.Play();
        }

        public static void PlaySpacebar()
        {
            Stream stream = TitleContainer.OpenStream("Sounds/KeypressSpacebar.wav");
            SoundEffect effect = SoundEffect.FromStream(stream);
            FrameworkDispatcher.Update();
            effect.Play();
        }

        public static void PlayStandard()
        {
            Stream stream = TitleContainer.OpenStream("Sounds/KeypressStandard.wav");
            SoundEffect effect = SoundEffect.FromStream(stream);
            FrameworkDispatcher.Update();
            effect.Play();
        }

    }
}
