/*
 * Installs a downloaded package file into an IIS site directory and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Mavis.Manager.Agent.Services
{
    public interface IIISManagerService
    {
        Task<bool> Update(string sitePath, string updateFile);
    }
}
