// Stand-in for the Media Center guide library (ehiProxy). Without Media Center there is no
// guide service, so this guide reads the channel lineup and what is on from a plain text file,
// %LOCALAPPDATA%\ehiProxy\Guide.txt, one channel a line: display number|channel|title|description.
// With no file the guide has no channels.
using System;
using System.Collections.Generic;
using System.IO;

namespace ehiProxy
{
    public class Program
    {
        public Program(string title, string description)
        {
            Title = title;
            Description = description;
        }

        public string Title { get; private set; }
        public string Description { get; private set; }
    }

    public class Channel
    {
        public string DisplayNumber { get; set; }
        public double Number { get; set; }
        public Program CurrentProgram { get; set; }
    }

    public static class Guide
    {
        public static string LineupPath
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ehiProxy", "Guide.txt");
            }
        }

        public static List<Channel> GetChannels()
        {
            List<Channel> channels = new List<Channel>();
            if (!File.Exists(LineupPath))
                return channels;
            foreach (string line in File.ReadAllLines(LineupPath))
            {
                string[] parts = line.Split('|');
                double number;
                if (parts.Length < 2 || !double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out number))
                    continue;
                channels.Add(new Channel
                {
                    DisplayNumber = parts[0].Trim(),
                    Number = number,
                    CurrentProgram = new Program(parts.Length > 2 ? parts[2].Trim() : null, parts.Length > 3 ? parts[3].Trim() : null)
                });
            }
            return channels;
        }
    }
}
