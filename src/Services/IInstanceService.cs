/*
 * Checks whether a named instance exists and lists the IIS components it holds.
 */
using System.Collections.Generic;
using Mavis.Manager.Agent.Models;

namespace Mavis.Manager.Agent.Services
{
    public interface IInstanceService
    {
        bool Exists(string instance);
        IEnumerable<IISComponent> GetIISComponents(string instance);
    }
}
