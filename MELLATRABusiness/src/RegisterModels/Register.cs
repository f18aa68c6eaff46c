/*
 * One register of the catalogue: its name, CBus address, size in bits (8 or 16) and type ("r"
 * for a read register).
 */
namespace MELLATRA.Business.RegisterModels
{
    public class Register
    {
        public string Name { get; set; }
        public int Address { get; set; }
        public int Size { get; set; }
        public string Type { get; set; }
    }
}
