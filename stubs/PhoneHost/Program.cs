// Stand-in for the phone's shell: launches the app and takes the user's gestures as typed lines.
using System;
using System.Linq;
using PhoneStandIn;

namespace PhoneHost
{
    /// <summary>
    /// Commands, one a line: tap X, hold X, type X TEXT, select X N, back, answer N, start, resume,
    /// agent, show, quit, launch [ADDRESS]. X is an element's name or the text of what is shown (X#N
    /// the Nth of the keys that show it); N counts from 0. After each command the screen is printed.
    /// The phone outlives the app: after quit it goes on until the end of input.
    /// </summary>
    static class Program
    {
        static readonly string[] Gestures = { "tap", "hold", "type", "select", "back", "answer" };

        static void Main()
        {
            var phone = new Handset();
            phone.Launch();
            Console.Write(phone.Show());
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 3);
                string result = null;
                if (!phone.IsRunning && Gestures.Contains(words[0]))
                {
                    Console.WriteLine("> the app is closed: launch it");
                    continue;
                }
                switch (words[0])
                {
                    case "":
                        continue;
                    case "tap":
                        result = phone.Tap(Rest(words, 1));
                        break;
                    case "hold":
                        result = phone.Hold(Rest(words, 1));
                        break;
                    case "type":
                        result = words.Length < 3 ? "type X TEXT" : phone.Type(words[1], words[2]);
                        break;
                    case "select":
                        int index;
                        result = words.Length < 3 || !int.TryParse(words[2], out index) ? "select X N" : phone.Select(words[1], index);
                        break;
                    case "back":
                        result = phone.Back();
                        break;
                    case "answer":
                        int button;
                        result = words.Length < 2 || !int.TryParse(words[1], out button) ? "answer N" : phone.Answer(button);
                        break;
                    case "start":
                        phone.Suspend();
                        break;
                    case "resume":
                        phone.Resume();
                        break;
                    case "agent":
                        result = phone.RunAgent();
                        break;
                    case "show":
                        break;
                    case "quit":
                        phone.Quit();
                        break;
                    case "launch":
                        result = phone.LaunchTile(words.Length < 2 ? "/" : words[1]);
                        break;
                    default:
                        result = "commands: tap X, hold X, type X TEXT, select X N, back, answer N, start, resume, agent, show, quit, launch [ADDRESS]";
                        break;
                }
                if (result != null)
                    Console.WriteLine("> " + result);
                Console.Write(phone.Show());
            }
            phone.Quit();
        }

        /// <summary>The words from the given one on: an element's text may hold spaces.</summary>
        static string Rest(string[] words, int from)
        {
            return words.Length <= from ? "" : string.Join(" ", words, from, words.Length - from);
        }
    }
}
