/*
 * Exposes admin endpoints for service jobs, each a direct call to IServiceService: paged listing,
 * read, create, update, technician assignment, status change with a description, timeline and
 * delete. It also lists active technicians from IUserDirectory as assignment choices. The
 * class-level AdminOnly policy covers every action.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Presentation.Controllers;

[ApiController]
[Route("api/[controller]")]
[Authorize(Policy = "AdminOnly")]
public class ServicesController : ControllerBase
{
    private readonly IServiceService _service;
    private readonly IUserDirectory _userDirectory;

    public ServicesController(IServiceService service, IUserDirectory userDirectory)
    {
        _service = service;
        _userDirectory = userDirectory;
    }

    /// <summary>
    /// ServiceQuery is bound from the query string as one object, so its properties become
    /// individual query parameters.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<PagedResultDto<ServiceDto>>> GetAll([FromQuery] ServiceQuery query)
        => Ok(await _service.GetPagedAsync(query));

    [HttpGet("{id:int}")]
    public async Task<ActionResult<ServiceDto>> Get(int id) => Ok(await _service.GetByIdAsync(id));

    [HttpGet("technicians")]
    public async Task<ActionResult<IReadOnlyList<UserOptionDto>>> Technicians() => Ok(await _userDirectory.GetActiveTechniciansAsync());

    [HttpPost]
    public async Task<ActionResult<ServiceDto>> Create([FromBody] ServiceDto dto)
    {
        var created = await _service.CreateAsync(dto);
        // Returns 201 pointing at Get with the Id of the created service.
        return CreatedAtAction(nameof(Get), new { id = created.Id }, created);
    }

    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, [FromBody] ServiceDto dto)
    {
        await _service.UpdateAsync(id, dto);
        return NoContent();
    }

    /// <summary>
    /// Assignment and status change are separate PUT sub-resources, so neither needs a full
    /// ServiceDto. Only TechnicianId, or StatusId and Description, is read from their bodies.
    /// </summary>
    [HttpPut("{id:int}/assign")]
    public async Task<IActionResult> Assign(int id, [FromBody] AssignTechnicianDto dto)
    {
        await _service.AssignTechnicianAsync(id, dto.TechnicianId);
        return NoContent();
    }

    [HttpPut("{id:int}/status")]
    public async Task<IActionResult> ChangeStatus(int id, [FromBody] ChangeServiceStatusDto dto)
    {
        await _service.ChangeStatusAsync(id, dto.StatusId, dto.Description);
        return NoContent();
    }

    [HttpGet("{id:int}/timeline")]
    public async Task<ActionResult<IReadOnlyList<ServiceTimelineDto>>> Timeline(int id) => Ok(await _service.GetTimelineAsync(id));

    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await _service.DeleteAsync(id);
        return NoContent();
    }
}
