/*
 * Holds the EdiAPI component's single directory, its list of directories, or both.
 */
using System.Collections.Generic;

namespace Mavis.Manager.Agent.Services
{
    public class InstanceEdiApi
    {
        public string Directory { get; set; }
        public List<string> Directories { get; set; }
    }
}
