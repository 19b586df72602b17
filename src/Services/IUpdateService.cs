/*
 * Fetches a package file for a component type, channel and version; the controller treats null as
 * failure.
 */
using System.Threading.Tasks;
using Mavis.Manager.Agent.Models;

namespace Mavis.Manager.Agent.Services
{
    public interface IUpdateService
    {
        Task<string> Download(ComponentType type, string channel, string version);
    }
}
