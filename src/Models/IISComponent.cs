/*
 * Pairs one component type with one directory taken from an instance's configuration.
 */
namespace Mavis.Manager.Agent.Models
{
    public class IISComponent
    {
        public ComponentType Type { get; set; }
        public string Directory { get; set; }
    }
}
