/*
 * Describes one named instance read from instances.json, with an optional section for each
 * component kind.
 */
namespace Mavis.Manager.Agent.Services
{
    public class Instance
    {
        public string Name { get; set; }
        public InstanceApi API { get; set; }
        public InstanceEdiApi EdiAPI { get; set; }
        public InstanceWmsApi WmsApi { get; set; }
        public InstanceWmsApp WmsApp { get; set; }
    }
}
