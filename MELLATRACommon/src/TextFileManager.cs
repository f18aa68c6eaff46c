/*
 * Reads and writes whole text files and reports the outcome as a bool instead of throwing, since
 * every exception is caught and turned into false. ReadFile hands back its lines through an out
 * list that is null on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MELLATRA.Common
{
    public class TextFileManager
    {

        public static bool WriteFile(string filename, List<string> lines)
        {
            try
            {
                // StreamWriter creates the file or overwrites its content, and the using block
                // closes it before true is returned.
                using (StreamWriter file = new StreamWriter(filename))
                {
                    foreach (string line in lines)
                    {                       
                        // WriteLine adds a newline after every entry, and an empty list leaves an
                        // empty file.
                        file.WriteLine(line);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                string msg = string.Format("File {0} not found.", filename);
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static bool WriteFile(string filename, string text)
        {
            try
            {
                using (StreamWriter file = new StreamWriter(filename))
                {
                    file.Write(text);
                }
            }
            catch (FileNotFoundException)
            {
                string msg = string.Format("File {0} not found.", filename);
                return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public static bool ReadFile(string filename, out List<string> lines)
        {
            // Lines go into a local list and reach the out parameter only after the whole file is
            // read, so a failure part way never exposes partial content.
            List<string> text = new List<string>();

            try
            {
                using (StreamReader file = new StreamReader(filename))
                {
                    string line = null;
                    while ((line = file.ReadLine()) != null)
                    {
                        text.Add(line);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                string msg = string.Format("File {0} not found.", filename);
                lines = null;
                return false;
            }
            catch (Exception)
            {
                lines = null;
                return false;
            }

            lines = text;
            return true;
        }
    }
}
