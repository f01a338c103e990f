/*
 * Groups super-admin configuration endpoints into four sets, each backed by its own injected
 * service: application settings with an uploaded logo, service statuses, custom-field definitions
 * and system announcements. Every action requires the SuperAdminOnly policy from the class
 * attribute. Most actions are direct forwards. Logo upload is the one with logic of its own: it
 * validates the file and buffers it into a byte array before handing it to the settings service.
 */
using Application.DTOs;
using Application.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Presentation.Controllers.SuperAdmin;

/// <summary>
/// Configuration that only the Super Admin can change:
/// company/app settings and logo, service statuses, custom-field setup, and
/// system-wide announcements.
/// </summary>
[ApiController]
[Route("api/superadmin")]
[Authorize(Policy = "SuperAdminOnly")]
public class SuperAdminController : ControllerBase
{
    private readonly IAppSettingService _appSettingService;
    private readonly IServiceStatusService _statusService;
    private readonly ICustomFieldDefinitionService _customFieldService;
    private readonly ISystemAnnouncementService _announcementService;

    public SuperAdminController(
        IAppSettingService appSettingService,
        IServiceStatusService statusService,
        ICustomFieldDefinitionService customFieldService,
        ISystemAnnouncementService announcementService)
    {
        _appSettingService = appSettingService;
        _statusService = statusService;
        _customFieldService = customFieldService;
        _announcementService = announcementService;
    }

    #region Application settings

    [HttpGet("app-settings")]
    public async Task<ActionResult<AppSettingDto>> GetSettings() => Ok(await _appSettingService.GetAsync());

    /// <summary>
    /// Returns 200 with the DTO the service gives back after saving, unlike the other updates here,
    /// which return 204.
    /// </summary>
    [HttpPut("app-settings")]
    public async Task<ActionResult<AppSettingDto>> UpdateSettings([FromBody] AppSettingDto dto)
        => Ok(await _appSettingService.UpdateAsync(dto));

    /// <summary>
    /// Caps the request body at 1024 × 1024 = 1,048,576 bytes. The limit covers the whole multipart
    /// request, so the largest accepted file is slightly smaller.
    /// </summary>
    [HttpPost("app-settings/logo")]
    [RequestSizeLimit(1024 * 1024)]
    public async Task<IActionResult> UploadLogo(IFormFile file)
    {
        // A missing form file or a zero-byte upload gets 400 with a message object before any
        // service call.
        if (file == null || file.Length == 0)
        {
            return BadRequest(new { message = "Please choose a logo file." });
        }

        // The whole file is read into memory, which the size limit keeps small. The bytes are then
        // passed on with the content type the client sent.
        using var stream = new MemoryStream();
        await file.CopyToAsync(stream);
        await _appSettingService.UpdateLogoAsync(stream.ToArray(), file.ContentType);
        return NoContent();
    }

    [HttpDelete("app-settings/logo")]
    public async Task<IActionResult> RemoveLogo()
    {
        // No existence check is made here; 204 is returned once the service call completes.
        await _appSettingService.RemoveLogoAsync();
        return NoContent();
    }

    #endregion

    #region Service statuses

    [HttpGet("service-statuses")]
    public async Task<ActionResult<IReadOnlyList<ServiceStatusDto>>> GetStatuses() => Ok(await _statusService.GetAllAsync(false));

    /// <summary>
    /// Create actions in this controller return 200 with the created DTO rather than 201 with a
    /// location.
    /// </summary>
    [HttpPost("service-statuses")]
    public async Task<ActionResult<ServiceStatusDto>> CreateStatus([FromBody] ServiceStatusDto dto) => Ok(await _statusService.CreateAsync(dto));

    [HttpPut("service-statuses/{id:int}")]
    public async Task<IActionResult> UpdateStatus(int id, [FromBody] ServiceStatusDto dto)
    {
        await _statusService.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("service-statuses/{id:int}")]
    public async Task<IActionResult> DeleteStatus(int id)
    {
        await _statusService.DeleteAsync(id);
        return NoContent();
    }

    #endregion

    #region Custom fields

    /// <summary>
    /// The optional entity query value goes straight to the service and is null when omitted.
    /// </summary>
    [HttpGet("custom-fields")]
    public async Task<ActionResult<IReadOnlyList<CustomFieldDefinitionDto>>> GetCustomFields([FromQuery] string? entity)
        => Ok(await _customFieldService.GetAllAsync(entity, false));

    [HttpPost("custom-fields")]
    public async Task<ActionResult<CustomFieldDefinitionDto>> CreateCustomField([FromBody] CustomFieldDefinitionDto dto)
        => Ok(await _customFieldService.CreateAsync(dto));

    [HttpPut("custom-fields/{id:int}")]
    public async Task<IActionResult> UpdateCustomField(int id, [FromBody] CustomFieldDefinitionDto dto)
    {
        await _customFieldService.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("custom-fields/{id:int}")]
    public async Task<IActionResult> DeleteCustomField(int id)
    {
        await _customFieldService.DeleteAsync(id);
        return NoContent();
    }

    #endregion

    #region Announcements

    /// <summary>
    /// Announcements are listed without paging or filter arguments.
    /// </summary>
    [HttpGet("announcements")]
    public async Task<ActionResult<IReadOnlyList<SystemAnnouncementDto>>> GetAnnouncements() => Ok(await _announcementService.GetAllAsync());

    [HttpPost("announcements")]
    public async Task<ActionResult<SystemAnnouncementDto>> CreateAnnouncement([FromBody] SystemAnnouncementDto dto)
        => Ok(await _announcementService.CreateAsync(dto));

    [HttpPut("announcements/{id:int}")]
    public async Task<IActionResult> UpdateAnnouncement(int id, [FromBody] SystemAnnouncementDto dto)
    {
        await _announcementService.UpdateAsync(id, dto);
        return NoContent();
    }

    [HttpDelete("announcements/{id:int}")]
    public async Task<IActionResult> DeleteAnnouncement(int id)
    {
        await _announcementService.DeleteAsync(id);
        return NoContent();
    }

    #endregion
}
