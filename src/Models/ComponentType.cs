/*
 * Kinds of IIS component; the update passes each one to its package download.
 */
namespace Mavis.Manager.Agent.Models
{
    public enum ComponentType
    {
        API,
        WmsApi,
        WmsApp,
        EdiAPI
    }
}
