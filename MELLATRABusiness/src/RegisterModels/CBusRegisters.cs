/*
 * The register catalogue that the register page's Add dialog picks from, loaded from a text file
 * of one register a line: name,address (hex),size,type. Lines starting with ';' are comments;
 * a missing file leaves the catalogue empty.
 */
using System;
using System.Collections.Generic;
using MELLATRA.Common;

namespace MELLATRA.Business.RegisterModels
{
    public class CBusRegisters
    {
        public List<Register> Registers { get; private set; }

        public CBusRegisters(string filename)
        {
            Registers = new List<Register>();
            List<string> lines;
            if (!TextFileManager.ReadFile(filename, out lines)) return;

            foreach (string line in lines)
            {
                string[] fields = line.Split(',');
                if (line.StartsWith(";") || fields.Length < 4) continue;
                Registers.Add(new Register
                {
                    Name = fields[0].Trim(),
                    Address = Convert.ToInt32(fields[1].Trim(), 16),
                    Size = int.Parse(fields[2].Trim()),
                    Type = fields[3].Trim()
                });
            }
        }
    }
}
