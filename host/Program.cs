// Host: the start. Plays Unity's part: builds the scene, runs the frames and reads the player's
// commands from standard input, one a line (see README.md).
using System;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            var session = new Session();
            session.Start();
            string line;
            while (!session.Ended && (line = Console.ReadLine()) != null)
            {
                var output = session.Execute(line);
                if (output.Length > 0)
                {
                    Console.Write(output);
                }
            }
            if (!session.Ended)
            {
                session.Quit();
            }
        }
    }
}
