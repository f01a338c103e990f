/*
 * Serves the technician-facing API for working on jobs: a dashboard, a paged job list, a single
 * job, accept, check-in, field updates, status change, timeline and close. Each action forwards to
 * ITechnicianPortalService without passing any user identity, so limiting results to the signed-in
 * technician rests with that service. Every route requires the TechnicianOnly policy.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Presentation.Controllers;

/// <summary>
/// Everything a signed-in technician can do with their own jobs — view, accept,
/// check in, update, change status, see the timeline and close.
/// </summary>
[ApiController]
[Route("api/technician-portal")]
[Authorize(Policy = "TechnicianOnly")]
public class TechnicianPortalController : ControllerBase
{
    private readonly ITechnicianPortalService _service;

    public TechnicianPortalController(ITechnicianPortalService service) => _service = service;

    [HttpGet("dashboard")]
    public async Task<ActionResult<TechnicianDashboardDto>> Dashboard() => Ok(await _service.GetDashboardAsync());

    [HttpGet("services")]
    public async Task<ActionResult<PagedResultDto<ServiceDto>>> Services([FromQuery] ServiceQuery query) => Ok(await _service.GetMyServicesAsync(query));

    [HttpGet("services/{id:int}")]
    public async Task<ActionResult<ServiceDto>> Get(int id) => Ok(await _service.GetMyServiceAsync(id));

    /// <summary>
    /// This controller imposes no order among accept, check-in, update and close; each action
    /// simply calls the service and returns 204.
    /// </summary>
    [HttpPost("services/{id:int}/accept")]
    public async Task<IActionResult> Accept(int id)
    {
        await _service.AcceptAsync(id);
        return NoContent();
    }

    [HttpPost("services/{id:int}/check-in")]
    public async Task<IActionResult> CheckIn(int id)
    {
        await _service.CheckInAsync(id);
        return NoContent();
    }

    [HttpPut("services/{id:int}")]
    public async Task<IActionResult> Update(int id, [FromBody] TechnicianServiceUpdateDto dto)
    {
        await _service.UpdateAsync(id, dto);
        return NoContent();
    }

    /// <summary>
    /// Status change here is a POST, whereas the admin ServicesController uses PUT for the same
    /// ChangeServiceStatusDto.
    /// </summary>
    [HttpPost("services/{id:int}/status")]
    public async Task<IActionResult> ChangeStatus(int id, [FromBody] ChangeServiceStatusDto dto)
    {
        await _service.ChangeStatusAsync(id, dto.StatusId, dto.Description);
        return NoContent();
    }

    [HttpGet("services/{id:int}/timeline")]
    public async Task<ActionResult<IReadOnlyList<ServiceTimelineDto>>> Timeline(int id) => Ok(await _service.GetTimelineAsync(id));

    /// <summary>
    /// Close takes the same TechnicianServiceUpdateDto as Update, so the closing call carries the
    /// same body shape as an update.
    /// </summary>
    [HttpPost("services/{id:int}/close")]
    public async Task<IActionResult> Close(int id, [FromBody] TechnicianServiceUpdateDto dto)
    {
        await _service.CloseAsync(id, dto);
        return NoContent();
    }
}
