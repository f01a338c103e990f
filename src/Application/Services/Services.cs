/*
 * Application services over one EF Core context per request. CrudService maps DTOs to entities
 * with Mapster for create, update and delete, and turns a missing key into KeyNotFoundException.
 * Paging sorts, pages and projects any query, and the other services build on both.
 * TechnicianPortalService checks ownership and the closed state before passing work to
 * ServiceService, which shares its context and keeps a job's status and timeline in step.
 */
using System.Reflection;
using System.Security.Claims;
using Application.DTOs;
using Core.Entities;
using Core.Models;
using Infrastructure.Data;
using Mapster;
using Microsoft.EntityFrameworkCore;

namespace Application.Services;

public abstract class CrudService<TEntity, TDto>(AppDbContext db) where TEntity : class
{
    protected readonly AppDbContext Db = db;

    public virtual async Task<TDto> CreateAsync(TDto dto)
    {
        // Members marked AdaptIgnore are skipped, so the new entity keeps its own defaults and the
        // database assigns the key.
        var entity = dto.Adapt<TEntity>();
        Db.Add(entity);
        await Db.SaveChangesAsync();
        // Mapping back after the save is what returns the generated Id.
        return entity.Adapt<TDto>();
    }

    public async Task UpdateAsync(int id, TDto dto)
    {
        // Maps onto the tracked entity in place, so SaveChanges writes the changes. An id in the
        // body is skipped, so a PUT to 1 with id 7 edits row 1.
        dto.Adapt(await FindAsync(id));
        await Db.SaveChangesAsync();
    }

    public virtual async Task DeleteAsync(int id)
    {
        Db.Remove(await FindAsync(id));
        await Db.SaveChangesAsync();
    }

    /// <summary>
    /// Returns an already tracked entity without querying the database. A missing row throws
    /// KeyNotFoundException, which Program maps to 404.
    /// </summary>
    protected async Task<TEntity> FindAsync(int id)
        => await Db.FindAsync<TEntity>(id) ?? throw new KeyNotFoundException($"{typeof(TEntity).Name} {id} was not found.");
}

public static class Paging
{
    /// <summary>
    /// SortField is matched to an entity property ignoring case, so NAME sorts by Name. An absent
    /// or unknown field, or a DTO-only one such as statusName, sorts by Id.
    /// </summary>
    public static async Task<PagedResultDto<TDto>> ToPagedAsync<TEntity, TDto>(this IQueryable<TEntity> source, PagedQuery query)
    {
        var field = typeof(TEntity).GetProperty(query.SortField ?? "Id", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.Name ?? "Id";
        source = string.Equals(query.SortDirection, "desc", StringComparison.OrdinalIgnoreCase)
            ? source.OrderByDescending(e => EF.Property<object>(e!, field))
            : source.OrderBy(e => EF.Property<object>(e!, field));
        // Out-of-range paging is clamped rather than rejected: page 0 becomes 1, size 0 becomes 1
        // and size 1000 becomes 500.
        var pageNumber = Math.Max(query.PageNumber, 1);
        var pageSize = Math.Clamp(query.PageSize, 1, 500);
        // The count runs as its own query over the whole filtered set, so 45 matches with page 3
        // of size 20 give 5 items and TotalCount 45.
        return new PagedResultDto<TDto>
        {
            Items = await source.Skip((pageNumber - 1) * pageSize).Take(pageSize).ProjectToType<TDto>().ToListAsync(),
            TotalCount = await source.CountAsync(),
            PageNumber = pageNumber,
            PageSize = pageSize
        };
    }
}

public class MasterService<TEntity, TDto>(AppDbContext db) : CrudService<TEntity, TDto>(db), IMasterService<TEntity, TDto>
    where TEntity : MasterEntity, new()
    where TDto : MasterDto
{
    public Task<PagedResultDto<TDto>> GetAllAsync(PagedQuery query, bool activeOnly)
    {
        var items = Db.Set<TEntity>().Where(e => !activeOnly || e.IsActive);
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            // Lower-casing both sides gives a case-insensitive substring match, so search O finds
            // both North and south.
            var search = query.Search.ToLower();
            items = items.Where(e => e.Name.ToLower().Contains(search));
        }
        return items.ToPagedAsync<TEntity, TDto>(query);
    }

    public async Task<TDto?> GetByIdAsync(int id) => (await Db.FindAsync<TEntity>(id)).Adapt<TDto?>();

    public async Task<TDto> GetOrCreateAsync(string name)
    {
        // Trimming comes first, so a blank name is rejected with 400 and " North " is stored as
        // North.
        name = name.Trim();
        if (name.Length == 0) throw new ArgumentException("Name is required.");
        var lower = name.ToLower();
        var entity = await Db.Set<TEntity>().FirstOrDefaultAsync(e => e.Name.ToLower() == lower);
        if (entity is null)
        {
            entity = new TEntity { Name = name };
            Db.Add(entity);
            await Db.SaveChangesAsync();
        }
        return entity.Adapt<TDto>();
    }
}

public class AppSettingService(AppDbContext db) : IAppSettingService
{
    public async Task<AppSettingDto> GetAsync() => (await SettingAsync()).Adapt<AppSettingDto>();

    /// <summary>
    /// Copies only CompanyName, which leaves the logo as it is, then re-reads the row so the answer
    /// includes the logo.
    /// </summary>
    public async Task<AppSettingDto> UpdateAsync(AppSettingDto dto)
    {
        (await SettingAsync()).CompanyName = dto.CompanyName;
        await db.SaveChangesAsync();
        return await GetAsync();
    }

    public async Task UpdateLogoAsync(byte[]? logo, string? contentType)
    {
        var setting = await SettingAsync();
        setting.Logo = logo;
        setting.LogoContentType = contentType;
        await db.SaveChangesAsync();
    }

    public Task RemoveLogoAsync() => UpdateLogoAsync(null, null);

    /// <summary>
    /// Reads the settings row with key 1 that AppDbContext seeds; the null-forgiving operator
    /// assumes that row exists.
    /// </summary>
    private async Task<AppSetting> SettingAsync() => (await db.AppSettings.FindAsync(1))!;
}

public class ServiceStatusService(AppDbContext db) : CrudService<ServiceStatus, ServiceStatusDto>(db), IServiceStatusService
{
    public async Task<IReadOnlyList<ServiceStatusDto>> GetAllAsync(bool activeOnly)
        => await Db.ServiceStatuses.Where(s => !activeOnly || s.IsActive).OrderBy(s => s.Id).ProjectToType<ServiceStatusDto>().ToListAsync();

    /// <summary>
    /// Ids 1 to 5, New through Closed, are refused with InvalidOperationException (400). Any other
    /// id goes to the base delete, where a status still used by a job or timeline row fails with
    /// DbUpdateException (409).
    /// </summary>
    public override Task DeleteAsync(int id) => id is >= ServiceStatus.New and <= ServiceStatus.Closed
        ? throw new InvalidOperationException("The workflow statuses cannot be deleted.")
        : base.DeleteAsync(id);
}

public class CustomFieldDefinitionService(AppDbContext db) : CrudService<CustomFieldDefinition, CustomFieldDefinitionDto>(db), ICustomFieldDefinitionService
{
    public async Task<IReadOnlyList<CustomFieldDefinitionDto>> GetAllAsync(string? entity, bool activeOnly)
        => await Db.Set<CustomFieldDefinition>().Where(f => (entity == null || f.Entity == entity) && (!activeOnly || f.IsActive))
            .OrderBy(f => f.Id).ProjectToType<CustomFieldDefinitionDto>().ToListAsync();
}

public class SystemAnnouncementService(AppDbContext db) : CrudService<SystemAnnouncement, SystemAnnouncementDto>(db), ISystemAnnouncementService
{
    public async Task<IReadOnlyList<SystemAnnouncementDto>> GetAllAsync()
        => await Db.Set<SystemAnnouncement>().OrderByDescending(a => a.Id).ProjectToType<SystemAnnouncementDto>().ToListAsync();
}

public class ServiceService(AppDbContext db) : CrudService<Service, ServiceDto>(db), IServiceService
{
    public Task<PagedResultDto<ServiceDto>> GetPagedAsync(ServiceQuery query)
    {
        var services = Db.Services.Where(s => (query.StatusId == null || s.StatusId == query.StatusId)
            && (query.TechnicianId == null || s.TechnicianId == query.TechnicianId));
        if (!string.IsNullOrWhiteSpace(query.Search))
        {
            var search = query.Search.ToLower();
            // The null-forgiving operator only quiets the compiler, because the condition is
            // translated to SQL and runs in the database.
            services = services.Where(s => s.CustomerName.ToLower().Contains(search) || s.Description!.ToLower().Contains(search));
        }
        return services.ToPagedAsync<Service, ServiceDto>(query);
    }

    /// <summary>
    /// The projection fills StatusName and TechnicianFullName from the joined rows. No match throws
    /// KeyNotFoundException, which gives 404.
    /// </summary>
    public async Task<ServiceDto> GetByIdAsync(int id)
        => await Db.Services.Where(s => s.Id == id).ProjectToType<ServiceDto>().FirstOrDefaultAsync()
            ?? throw new KeyNotFoundException($"Service {id} was not found.");

    public override async Task<ServiceDto> CreateAsync(ServiceDto dto)
    {
        // The body's StatusId, TechnicianId and Remarks are ignored, so the job keeps the default
        // StatusId New. A POST with statusId 5 still reads New.
        var id = (await base.CreateAsync(dto)).Id;
        await ChangeStatusAsync(id, ServiceStatus.New, "Created");
        return await GetByIdAsync(id);
    }

    public async Task AssignTechnicianAsync(int id, int technicianId)
    {
        // ChangeStatusAsync finds this same tracked instance, so its SaveChanges stores
        // TechnicianId together with the new status and timeline row.
        var service = await FindAsync(id);
        // The user must be active and have the role Technician exactly, so Admin user 2 gives 400.
        var technician = await Db.Users.FirstOrDefaultAsync(u => u.Id == technicianId && u.IsActive && u.Role == "Technician")
            ?? throw new ArgumentException($"User {technicianId} is not an active technician.");
        service.TechnicianId = technicianId;
        await ChangeStatusAsync(id, ServiceStatus.Assigned, $"Assigned to {technician.FullName}");
    }

    public async Task ChangeStatusAsync(int id, int statusId, string? description)
    {
        var service = await FindAsync(id);
        // Any existing status is accepted, active or not and in any order. Status 42 gives 400,
        // but New straight to Checked in passes.
        if (!await Db.ServiceStatuses.AnyAsync(s => s.Id == statusId)) throw new ArgumentException($"Status {statusId} does not exist.");
        service.StatusId = statusId;
        // Adding to the navigation list is enough, because EF sets ServiceId from the parent when
        // it saves.
        service.Timeline.Add(new ServiceTimeline { StatusId = statusId, Description = description, CreatedAt = DateTime.UtcNow });
        await Db.SaveChangesAsync();
    }

    public async Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id)
    {
        await FindAsync(id);
        return await Db.ServiceTimelines.Where(t => t.ServiceId == id).OrderBy(t => t.Id).ProjectToType<ServiceTimelineDto>().ToListAsync();
    }
}

public class UserDirectory(AppDbContext db) : IUserDirectory
{
    public async Task<IReadOnlyList<UserOptionDto>> GetActiveTechniciansAsync()
        => await db.Users.Where(u => u.IsActive && u.Role == "Technician").OrderBy(u => u.FullName)
            .ProjectToType<UserOptionDto>().ToListAsync();
}

public class TechnicianPortalService(AppDbContext db, IServiceService services, IHttpContextAccessor http) : ITechnicianPortalService
{
    /// <summary>
    /// Parsed once per instance from the NameIdentifier claim, which the sign-in handler sets to
    /// the user id. Without that claim or an HttpContext, construction fails.
    /// </summary>
    private readonly int _technicianId = int.Parse(http.HttpContext!.User.FindFirstValue(ClaimTypes.NameIdentifier)!);

    public async Task<TechnicianDashboardDto> GetDashboardAsync()
    {
        // Open is derived from the two counts: one job that is closed gives Total 1, Open 0,
        // Closed 1.
        var mine = db.Services.Where(s => s.TechnicianId == _technicianId);
        var total = await mine.CountAsync();
        var closed = await mine.CountAsync(s => s.StatusId == ServiceStatus.Closed);
        return new TechnicianDashboardDto { Total = total, Open = total - closed, Closed = closed };
    }

    public Task<PagedResultDto<ServiceDto>> GetMyServicesAsync(ServiceQuery query)
    {
        // Overwrites any technicianId the caller sent, so ?technicianId=4 still lists only the
        // caller's own jobs.
        query.TechnicianId = _technicianId;
        return services.GetPagedAsync(query);
    }

    public async Task<ServiceDto> GetMyServiceAsync(int id)
    {
        await MineAsync(id);
        return await services.GetByIdAsync(id);
    }

    /// <summary>
    /// This goes through ChangeStatusAsync, so only a closed job is refused; the current status is
    /// not checked.
    /// </summary>
    public Task AcceptAsync(int id) => ChangeStatusAsync(id, ServiceStatus.Accepted, "Accepted");

    public async Task CheckInAsync(int id)
    {
        // Only an Accepted job can be checked in, so a check-in right after assignment gives 400.
        if ((await OpenAsync(id)).StatusId != ServiceStatus.Accepted) throw new InvalidOperationException("Only an accepted job can be checked in.");
        await ChangeStatusAsync(id, ServiceStatus.CheckedIn, "Checked in");
    }

    public async Task UpdateAsync(int id, TechnicianServiceUpdateDto dto)
    {
        (await OpenAsync(id)).Remarks = dto.Remarks;
        await db.SaveChangesAsync();
    }

    public async Task ChangeStatusAsync(int id, int statusId, string? description)
    {
        // Once ownership and the closed state have been checked, any existing status may be set,
        // including a step back to Assigned.
        await OpenAsync(id);
        await services.ChangeStatusAsync(id, statusId, description);
    }

    public async Task<IReadOnlyList<ServiceTimelineDto>> GetTimelineAsync(int id)
    {
        await MineAsync(id);
        return await services.GetTimelineAsync(id);
    }

    public async Task CloseAsync(int id, TechnicianServiceUpdateDto dto)
    {
        // Remarks are saved first because UpdateAsync refuses a closed job. The two steps save
        // separately.
        await UpdateAsync(id, dto);
        await ChangeStatusAsync(id, ServiceStatus.Closed, "Closed");
    }

    private async Task<Service> MineAsync(int id)
        => await db.Services.FirstOrDefaultAsync(s => s.Id == id && s.TechnicianId == _technicianId)
            ?? throw new KeyNotFoundException($"Service {id} was not found.");

    private async Task<Service> OpenAsync(int id)
    {
        var service = await MineAsync(id);
        // Every write in this class passes through here, so changing a closed job gives 400.
        return service.StatusId == ServiceStatus.Closed ? throw new InvalidOperationException("A closed job cannot be changed.") : service;
    }
}
