/*
 * These are the contracts the web layer calls: generic master lists, jobs, a technician's own view
 * of jobs, the single settings row, statuses, custom fields and announcements. Create, update and
 * delete come from ICrudService, and each interface adds its own reads. Master lists and job lists
 * are paged, while the status, custom-field and announcement lists come back whole.
 */
using Application.DTOs;
using Core.Models;

namespace Application.Services;

public interface ICrudService<TDto>
{
    Task<TDto> CreateAsync(TDto dto);
    Task UpdateAsync(int id, TDto dto);
    Task DeleteAsync(int id);
}

public interface IMasterService<TEntity, TDto> : ICrudService<TDto>
{
    Task<PagedResultDto<TDto>> GetAllAsync(PagedQuery query, bool activeOnly);
    /// <summary>
    /// This result is nullable, unlike IServiceService.GetByIdAsync, whose implementation throws
    /// KeyNotFoundException for an unknown id.
    /// </summary>
    Task<TDto?> GetByIdAsync(int id);
    /// <summary>
    /// Matches the trimmed name case-insensitively and inserts a new row only when nothing matches.
    /// </summary>
    Task<TDto> GetOrCreateAsync(string name);
}

public interface IServiceService : ICrudService<ServiceDto>
{
    Task<PagedResultDto<ServiceDto>> GetPagedAsync(ServiceQuery query);
    Task<ServiceDto> GetByIdAsync(int id);
    Task AssignTechnicianAsync(int id, int technicianId);
    Task ChangeStatusAsync(int id, int statusId, string? description);
    Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id);
}

public interface IUserDirectory
{
    Task<IReadOnlyList<UserOptionDto>> GetActiveTechniciansAsync();
}

/// <summary>
/// Every member is limited to jobs of the signed-in technician, whose id the implementation reads
/// from the NameIdentifier claim.
/// </summary>
public interface ITechnicianPortalService
{
    Task<TechnicianDashboardDto> GetDashboardAsync();
    Task<PagedResultDto<ServiceDto>> GetMyServicesAsync(ServiceQuery query);
    Task<ServiceDto> GetMyServiceAsync(int id);
    Task AcceptAsync(int id);
    Task CheckInAsync(int id);
    Task UpdateAsync(int id, TechnicianServiceUpdateDto dto);
    Task ChangeStatusAsync(int id, int statusId, string? description);
    Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id);
    Task CloseAsync(int id, TechnicianServiceUpdateDto dto);
}

public interface IAppSettingService
{
    Task<AppSettingDto> GetAsync();
    /// <summary>
    /// Changes only the company name; the logo goes through UpdateLogoAsync and RemoveLogoAsync.
    /// </summary>
    Task<AppSettingDto> UpdateAsync(AppSettingDto dto);
    Task UpdateLogoAsync(byte[]? logo, string? contentType);
    Task RemoveLogoAsync();
}

public interface IServiceStatusService : ICrudService<ServiceStatusDto>
{
    Task<IReadOnlyList<ServiceStatusDto>> GetAllAsync(bool activeOnly);
}

public interface ICustomFieldDefinitionService : ICrudService<CustomFieldDefinitionDto>
{
    Task<IReadOnlyList<CustomFieldDefinitionDto>> GetAllAsync(string? entity, bool activeOnly);
}

public interface ISystemAnnouncementService : ICrudService<SystemAnnouncementDto>
{
    Task<IReadOnlyList<SystemAnnouncementDto>> GetAllAsync();
}
