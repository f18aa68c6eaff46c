/*
 * Converts register rows to and from comma-separated lines, one row per line, in the field order
 * Id, Enable, RegisterName, Address, Data, Type, Delay. Both list methods return null when the
 * list as a whole cannot be processed. On loading, a single unreadable line is simply dropped.
 * Fields are neither quoted nor escaped, so a correct split relies on no field containing a comma.
 */
using System;
using System.Collections.Generic;
using MELLATRA.Models;
using MELLATRA.ToolUserControls;
using Microsoft.Win32;

namespace MELLATRA.Tools
{
    public class CSVSerialiser
    {
        public static List<string> Serialize(List<CBusControlRegisterModel> list)
        {
            List<string> lines = new List<string>();
            try
            {
                foreach (CBusControlRegisterModel model in list)
                {
                    // For example, id 3, enabled, name CTRL, address 1A, data FF, type WRITE8 and
                    // delay 10 give "3,True,CTRL,1A,FF,WRITE8,10". Bool and enum values are
                    // written by name.
                    string line = Serialize(model);
                    lines.Add(line);
                }
           }
            catch (Exception)
            {
                return null;
            }

            return lines;
        }

        private static string Serialize(CBusControlRegisterModel model)
        {
            String line = "";

            line = String.Format("{0},{1},{2},{3},{4},{5},{6}",
                                model.Id,
                                model.Enable,
                                model.RegisterName,
                                model.Address,
                                model.Data,
                                model.Type,
                                model.Delay);
            return line;
        }


        public static List<CBusControlRegisterModel> DeserializeCBusControlRegisterModel(List<String> lines)
        {
            List<CBusControlRegisterModel> list = new List<CBusControlRegisterModel>();

            try
            {
                foreach (String line in lines)
                {
                    if (String.IsNullOrEmpty(line) == true)
                    {
                        // do not add
                        continue;
                    }
                    // Null models from unreadable lines are skipped, so the result can be shorter
                    // than the input. A null list makes the foreach throw, and the method returns
                    // null.
                    CBusControlRegisterModel themodel = DeserializeCBusControlRegisterModel(line);
                    if (themodel != null)
                    {
                        list.Add(themodel);
                    }
                }
                return list;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static CBusControlRegisterModel DeserializeCBusControlRegisterModel(String line)
        {
            try
            {
                bool result = false;
                // The new instance takes the next counter id, which stays in place when the first
                // field does not parse. Enable and Delay likewise keep their defaults when their
                // fields do not parse.
                CBusControlRegisterModel model = new CBusControlRegisterModel();

                line = line.Trim();
                String[] contents = line.Split(',');

                int tempId = 0;
                result = int.TryParse(contents[0], out tempId);
                if (result == true) model.Id = tempId;

                bool tempEnable = false;
                result = bool.TryParse(contents[1], out tempEnable);
                if (result == true) model.Enable = tempEnable;

                model.RegisterName = contents[2];
                // Address and Data pass through the hex-checking setters, so non-hex text leaves
                // them empty instead of failing the line.
                model.Address = contents[3];
                model.Data = contents[4];
                // Parsing ignores case. An unknown type name throws and drops the whole line, as
                // does a line with fewer than seven fields.
                model.Type = (CBusRegisterTypeEnum)Enum.Parse(typeof(CBusRegisterTypeEnum), contents[5], true);

                uint tempDelay = 0;
                result = uint.TryParse(contents[6], out tempDelay);
                if (result == true) model.Delay = tempDelay;

                return model;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
