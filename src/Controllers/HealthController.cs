/*
 * Answers GET api/health with 200 and the text Healthy, a liveness check that touches no other
 * service.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace EvmeTo.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    public class HealthController : ControllerBase
    {
        [HttpGet]
        public ActionResult Get()
        {
            return Ok("Healthy");
        }
    }
}
