/*
 * Describes one command the script language accepts: its name and numeric code, the allowed range
 * of parameter counts, and a set of ParameterTypeEnum flags for each parameter slot.
 */
using MELLATRA.NorralinScriptHandler.ParserTools;

namespace MELLATRA.NorralinScriptHandler.Components
{
    public class TCommandDef
    {
        public string Name { get; set; }
        public int Number { get; set; }
        public int Max_allowed_params { get; set; }
        public int Min_allowed_params { get; set; }
        public ParameterTypeEnum[] Allowed_param_mask { get; set; }

        public TCommandDef(string name, int number, int max_all, int min_all, ParameterTypeEnum par0, ParameterTypeEnum par1, ParameterTypeEnum par2)
        {
            // The mask always has three slots, matching the three parameter slots of TCommand,
            // whatever Max_allowed_params says.
            Allowed_param_mask = new ParameterTypeEnum[3];
            Name = name;
            Number = number;
            Max_allowed_params = max_all;
            Min_allowed_params = min_all;
            Allowed_param_mask[0] = par0;
            Allowed_param_mask[1] = par1;
            Allowed_param_mask[2] = par2;

        }
    }

}
