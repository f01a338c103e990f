/*
 * Provides the shared CRUD endpoints for master-data controllers, each forwarding to one injected
 * IMasterService: a list with search, paging and sorting, fetch by id, create, find-or-create by
 * name, update and delete. Reads need the Staff policy. Every writing action adds AdminOnly on
 * top, so a caller must satisfy both policies. Subclasses supply only the route and the
 * constructor.
 */
using Application.DTOs;
using Application.Services;
using Core.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Presentation.Controllers.Masters;

/// <summary>
/// Body for quick-add; if the client omits Name, it stays an empty string rather than null.
/// </summary>
public class QuickAddRequest
{
    public string Name { get; set; } = string.Empty;
}

/// <summary>Keeps the individual master-data controllers down to a couple of lines each.</summary>
[ApiController]
[Authorize(Policy = "Staff")]
public abstract class MasterControllerBase<TEntity, TDto> : ControllerBase
    where TEntity : Core.Entities.MasterEntity
    where TDto : MasterDto
{
    private readonly IMasterService<TEntity, TDto> _service;

    protected MasterControllerBase(IMasterService<TEntity, TDto> service) => _service = service;

    /// <summary>
    /// Query values are copied into a PagedQuery. With no parameters, the call asks for page 1 with
    /// a page size of 500 and passes activeOnly as false.
    /// </summary>
    [HttpGet]
    public async Task<ActionResult<PagedResultDto<TDto>>> GetAll([FromQuery] string? search, [FromQuery] bool activeOnly = false, [FromQuery] int pageNumber = 1, [FromQuery] int pageSize = 500, [FromQuery] string? sortField = null, [FromQuery] string? sortDirection = null)
    {
        var query = new PagedQuery
        {
            Search = search,
            PageNumber = pageNumber,
            PageSize = pageSize,
            SortField = sortField,
            SortDirection = sortDirection
        };
        var result = await _service.GetAllAsync(query, activeOnly);
        return Ok(result);
    }

    [HttpGet("{id:int}")]
    public async Task<ActionResult<TDto>> Get(int id)
    {
        var item = await _service.GetByIdAsync(id);
        return item is null ? NotFound() : Ok(item);
    }

    [Authorize(Policy = "AdminOnly")]
    [HttpPost]
    public async Task<ActionResult<TDto>> Create([FromBody] TDto dto)
    {
        var created = await _service.CreateAsync(dto);
        // Returns 201 with a Location header built from the Get action and the Id the service
        // assigned to the new entry.
        return CreatedAtAction(nameof(Get), new { id = created.Id }, created);
    }

    /// <summary>Finds an entry by name or creates it on the spot.</summary>
    [Authorize(Policy = "AdminOnly")]
    [HttpPost("quick-add")]
    public async Task<ActionResult<TDto>> QuickAdd([FromBody] QuickAddRequest request)
    {
        var item = await _service.GetOrCreateAsync(request.Name);
        return Ok(item);
    }

    [Authorize(Policy = "AdminOnly")]
    [HttpPut("{id:int}")]
    public async Task<IActionResult> Update(int id, [FromBody] TDto dto)
    {
        await _service.UpdateAsync(id, dto);
        return NoContent();
    }

    [Authorize(Policy = "AdminOnly")]
    [HttpDelete("{id:int}")]
    public async Task<IActionResult> Delete(int id)
    {
        await _service.DeleteAsync(id);
        return NoContent();
    }
}
