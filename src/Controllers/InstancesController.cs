/*
 * Lists the IIS components of an instance and updates them in place. Both actions first ask
 * IInstanceService whether the instance exists and answer 404 if it does not. Update then
 * downloads one package per component through IUpdateService and hands it, with the component's
 * directory, to IIISManagerService.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Mavis.Manager.Agent.Services;

namespace Mavis.Manager.Agent.Controllers
{
    [Route("api/[controller]")]
    public class InstancesController : Controller
    {
        private readonly IInstanceService _instanceService;
        private readonly IUpdateService _updateService;
        private readonly IIISManagerService _iisManagerService;

        public InstancesController(IInstanceService instanceService, IUpdateService updateService, IIISManagerService iisManagerService)
        {
            _instanceService = instanceService;
            _updateService = updateService;
            _iisManagerService = iisManagerService;
        }

        /// <summary>
        /// Lists the IIS components of an instance.
        /// </summary>
        [HttpGet("{instance}/components")]
        public IActionResult GetComponents(string instance)
        {
            if (!_instanceService.Exists(instance))
            {
                return NotFound();
            }

            return Ok(_instanceService.GetIISComponents(instance));
        }

        /// <summary>
        /// Updates the IIS components of an instance to a version of a channel.
        /// </summary>
        [HttpPost("{instance}/update")]
        public async Task<IActionResult> Update(string instance, string channel, string version)
        {
            if (!_instanceService.Exists(instance))
            {
                return NotFound();
            }

            // Components are updated one at a time in listed order, and the first failed download
            // or install ends the request with 500. Components updated before that point keep the
            // new version; for Prod in the tests, a failure on the third of four leaves two
            // updated.
            foreach (var component in _instanceService.GetIISComponents(instance))
            {
                var file = await _updateService.Download(component.Type, channel, version);
                // A null file counts as a failed download, and the short-circuit means Update is
                // never called with it.
                if (file == null || !await _iisManagerService.Update(component.Directory, file))
                {
                    return StatusCode(500);
                }
            }

            return Ok();
        }
    }
}
