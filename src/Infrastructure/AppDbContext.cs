/*
 * Defines the EF Core model. It has typed sets for the entities the services query by name, while
 * the other types are added to the model in a loop and reached through Set<T>(). It also holds the
 * restrict rules on status links and seed rows for users, the workflow statuses and settings.
 */
using Core.Entities;
using Microsoft.EntityFrameworkCore;

namespace Infrastructure.Data;

public class AppDbContext(DbContextOptions<AppDbContext> options) : DbContext(options)
{
    public DbSet<User> Users => Set<User>();
    public DbSet<ServiceStatus> ServiceStatuses => Set<ServiceStatus>();
    public DbSet<Service> Services => Set<Service>();
    public DbSet<ServiceTimeline> ServiceTimelines => Set<ServiceTimeline>();
    public DbSet<AppSetting> AppSettings => Set<AppSetting>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // These types have no DbSet property, so registering them here is what puts their tables
        // in the model.
        foreach (var type in new[] { typeof(M_Area), typeof(M_ServiceType), typeof(M_IssueType), typeof(M_ProductServiceItem),
            typeof(M_ContractType), typeof(M_PeriodSpan), typeof(CustomFieldDefinition), typeof(SystemAnnouncement) })
        {
            modelBuilder.Entity(type);
        }

        // A status that a job or a timeline row uses cannot be deleted.
        modelBuilder.Entity<Service>().HasOne(s => s.Status).WithMany().OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<ServiceTimeline>().HasOne(t => t.Status).WithMany().OnDelete(DeleteBehavior.Restrict);

        // Users 3 and 4 are the technicians. HasData needs explicit keys, and the tests send these
        // keys as X-User-Id values.
        modelBuilder.Entity<User>().HasData(
            new User { Id = 1, FullName = "Super Admin", Role = "SuperAdmin" },
            new User { Id = 2, FullName = "Office Admin", Role = "Admin" },
            new User { Id = 3, FullName = "First Technician", Role = "Technician" },
            new User { Id = 4, FullName = "Second Technician", Role = "Technician" });
        // These ids must stay equal to the ServiceStatus constants, which the workflow and the
        // delete guard use.
        modelBuilder.Entity<ServiceStatus>().HasData(
            new ServiceStatus { Id = 1, Name = "New" },
            new ServiceStatus { Id = 2, Name = "Assigned" },
            new ServiceStatus { Id = 3, Name = "Accepted" },
            new ServiceStatus { Id = 4, Name = "Checked in" },
            new ServiceStatus { Id = 5, Name = "Closed" });
        // This is the row that AppSettingService reads by key 1.
        modelBuilder.Entity<AppSetting>().HasData(new AppSetting { Id = 1, CompanyName = "Field Service" });
    }
}
