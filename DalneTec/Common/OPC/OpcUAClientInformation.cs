/*
 * Carries an OPC UA client's optional name and whether it is active.
 */
namespace DalneTec.Common.OPC
{
    public class OpcUAClientInformation
    {
        public bool IsActive { get; set; }
        public string? Name { get; set; }
    }
}
