/*
 * Query-string input for paged lists. ToPagedAsync clamps the page values, and a null ServiceQuery
 * filter matches every job.
 */
namespace Core.Models;

public class PagedQuery
{
    public string? Search { get; set; }
    public int PageNumber { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string? SortField { get; set; }
    public string? SortDirection { get; set; }
}

public class ServiceQuery : PagedQuery
{
    public int? StatusId { get; set; }
    public int? TechnicianId { get; set; }
}
