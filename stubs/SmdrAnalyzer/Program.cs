// Stand-in for the host program, the SMDR analyzer: it does the host's part and no more.
// SmdrAnalyzer.exe <layouts folder> <layout file name>, SMDR lines on standard input.
using System;
using SmdrCommon;

namespace SmdrAnalyzer
{
    public static class Program
    {
        /// <summary>
        /// The parser type that the configurator stores for the host.
        /// </summary>
        private const string PARSER_TYPE = "SmdrParserPlugin.SmdrParser";

        public static int Main(string[] _args)
        {
            if (_args.Length != 2)
            {
                Console.Error.WriteLine("Usage: SmdrAnalyzer.exe <layouts folder> <layout file name>");
                return 2;
            }

            SmdrParserPlugin.Properties.Settings.Default.XmlParserConfigsFolder = _args[0];
            Type parserType = typeof(SmdrParserPlugin.Properties.Settings).Assembly.GetType(PARSER_TYPE, true);
            var parser = (IPbxDataParser)Activator.CreateInstance(parserType, _args[1]);

            var lines = new QueueEx<ArrivedString>();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                lines.Enqueue(new ArrivedString(line));
            }

            try
            {
                foreach (TalkPart part in parser.Parse(lines))
                {
                    Console.WriteLine("{0,-11} {1:dd.MM.yyyy HH:mm:ss} {2:dd.MM.yyyy HH:mm:ss} {3} line {4} {5} {6}",
                        part.CallPartType, part.StartTime, part.EndTime, part.SpeechLength, part.InternalLine, part.NearNum, part.FarNum);
                }
            }
            catch (InvalidSmdrFormatException ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }

            return 0;
        }
    }
}
