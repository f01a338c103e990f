/*
 * These are the database entities. Lookup lists share MasterEntity's key, name and active flag,
 * which MasterService relies on through its type constraint. A Service carries a status id from
 * ServiceStatus and a list of ServiceTimeline rows that records each status change.
 */
namespace Core.Entities;

public abstract class MasterEntity
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

public class M_Area : MasterEntity { }

public class M_ServiceType : MasterEntity { }

public class M_IssueType : MasterEntity { }

public class M_ProductServiceItem : MasterEntity { }

public class M_ContractType : MasterEntity { }

public class M_PeriodSpan : MasterEntity
{
    public int Months { get; set; }
}

public class User
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
    /// <summary>
    /// Compared as plain text with the role names in the authorization policies and with Technician
    /// in the job services.
    /// </summary>
    public string Role { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// These ids must match the rows seeded in AppDbContext, and ServiceStatusService refuses to delete
/// the range 1 to 5.
/// </summary>
public class ServiceStatus : MasterEntity
{
    // The seeded workflow statuses.
    public const int New = 1, Assigned = 2, Accepted = 3, CheckedIn = 4, Closed = 5;
}

public class Service
{
    public int Id { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string? Address { get; set; }
    public string? Description { get; set; }
    public int? AreaId { get; set; }
    public int? ServiceTypeId { get; set; }
    public int? IssueTypeId { get; set; }
    /// <summary>
    /// Stays New on create, because the DTO's StatusId is not mapped onto the entity.
    /// </summary>
    public int StatusId { get; set; } = ServiceStatus.New;
    public ServiceStatus? Status { get; set; }
    public int? TechnicianId { get; set; }
    public User? Technician { get; set; }
    public string? Remarks { get; set; }
    /// <summary>
    /// Initialised so ChangeStatusAsync can add a row without loading the existing timeline.
    /// </summary>
    public List<ServiceTimeline> Timeline { get; set; } = new();
}

public class ServiceTimeline
{
    public int Id { get; set; }
    public int ServiceId { get; set; }
    public int StatusId { get; set; }
    public ServiceStatus? Status { get; set; }
    public string? Description { get; set; }
    /// <summary>
    /// Set in UTC by ServiceService.ChangeStatusAsync.
    /// </summary>
    public DateTime CreatedAt { get; set; }
}

/// <summary>
/// Kept as a single row with key 1, seeded in AppDbContext.
/// </summary>
public class AppSetting
{
    public int Id { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public byte[]? Logo { get; set; }
    public string? LogoContentType { get; set; }
}

public class CustomFieldDefinition
{
    public int Id { get; set; }
    public string Entity { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string FieldType { get; set; } = "Text";
    public bool IsRequired { get; set; }
    public bool IsActive { get; set; } = true;
}

public class SystemAnnouncement
{
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
