/*
 * Request and response shapes, mapped to and from entities by Mapster, which pairs members by
 * name. The ignored members mean a job's status, technician and remarks are set through
 * ChangeStatusAsync, AssignTechnicianAsync and the technician portal. When jobs are projected,
 * Mapster flattens the Status and Technician navigations into StatusName and TechnicianFullName.
 */
using Mapster;

namespace Application.DTOs;

// AdaptIgnore(MemberSide.Source): a request body never sets these on an entity.

public class MasterDto
{
    [AdaptIgnore(MemberSide.Source)]
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Adds the length in months. A POST with id 9 still gets the next database key, which is 1 in
/// AddEditAndDelete.
/// </summary>
public class PeriodSpanDto : MasterDto
{
    public int Months { get; set; }
}

/// <summary>
/// TotalCount counts the matching rows before paging, and PageNumber and PageSize hold the values
/// after ToPagedAsync has clamped them.
/// </summary>
public class PagedResultDto<T>
{
    public IReadOnlyList<T> Items { get; set; } = [];
    public int TotalCount { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

public class ServiceDto
{
    [AdaptIgnore(MemberSide.Source)]
    public int Id { get; set; }
    public string CustomerName { get; set; } = string.Empty;
    public string? Address { get; set; }
    public string? Description { get; set; }
    public int? AreaId { get; set; }
    public int? ServiceTypeId { get; set; }
    public int? IssueTypeId { get; set; }
    [AdaptIgnore(MemberSide.Source)]
    public int StatusId { get; set; }
    public string? StatusName { get; set; }
    [AdaptIgnore(MemberSide.Source)]
    public int? TechnicianId { get; set; }
    public string? TechnicianFullName { get; set; }
    [AdaptIgnore(MemberSide.Source)]
    public string? Remarks { get; set; }
}

public class UserOptionDto
{
    public int Id { get; set; }
    public string FullName { get; set; } = string.Empty;
}

public class AssignTechnicianDto
{
    public int TechnicianId { get; set; }
}

/// <summary>
/// StatusId must name an existing status, and Description becomes the text of the new timeline row.
/// </summary>
public class ChangeServiceStatusDto
{
    public int StatusId { get; set; }
    public string? Description { get; set; }
}

public class ServiceTimelineDto
{
    public string StatusName { get; set; } = string.Empty;
    public string? Description { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class TechnicianServiceUpdateDto
{
    public string? Remarks { get; set; }
}

/// <summary>
/// Open is Total minus Closed, so every status other than Closed counts as open.
/// </summary>
public class TechnicianDashboardDto
{
    public int Total { get; set; }
    public int Open { get; set; }
    public int Closed { get; set; }
}

public class AppSettingDto
{
    public string CompanyName { get; set; } = string.Empty;
    /// <summary>
    /// System.Text.Json writes the byte array as a base64 string.
    /// </summary>
    public byte[]? Logo { get; set; }
    public string? LogoContentType { get; set; }
}

public class ServiceStatusDto : MasterDto { }

public class CustomFieldDefinitionDto
{
    [AdaptIgnore(MemberSide.Source)]
    public int Id { get; set; }
    /// <summary>
    /// CustomFieldDefinitionService filters on this by exact equality.
    /// </summary>
    public string Entity { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    public string FieldType { get; set; } = "Text";
    public bool IsRequired { get; set; }
    public bool IsActive { get; set; } = true;
}

public class SystemAnnouncementDto
{
    [AdaptIgnore(MemberSide.Source)]
    public int Id { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
}
