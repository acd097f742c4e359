/*
 * Entity Framework Core database context that combines the ASP.NET Core Identity user and role
 * tables (ApplicationUser, IdentityRole, string keys) with the application's sales, licensing,
 * vendor, workspace and public-site entities. OnModelCreating lets the Identity base configure its
 * tables first, then applies the sales and licensing configuration and sets two primary keys that
 * do not follow the Id convention. The DbSet properties give callers typed query and
 * change-tracking access to each table.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.Data.Entities.Support;

namespace Dorderex.Data;

public sealed partial class AppDbContext : IdentityDbContext<ApplicationUser, IdentityRole, string>
{
    /// <summary>
    /// Takes the database provider and connection settings entirely from the supplied options; the
    /// constructor adds no setup of its own.
    /// </summary>
    public AppDbContext(DbContextOptions<AppDbContext> options) : base(options) { }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // The base call must run first because it maps the Identity user, role, claim and login
        // tables; without it those entities would have no keys configured.
        base.OnModelCreating(modelBuilder);
        ConfigureSalesAndLicensing(modelBuilder);
        // WorkspaceId serves as the primary key, so each workspace can have at most one onboarding
        // row.
        modelBuilder.Entity<WorkspaceOnboarding>().HasKey(x => x.WorkspaceId);
        // Settings are keyed by their Key string, so saving a second row with an existing key
        // fails instead of adding a duplicate.
        modelBuilder.Entity<SystemSetting>().HasKey(x => x.Key);
    }

    /// <summary>
    /// Each property calls Set&lt;T&gt;() on every access instead of holding a field; EF Core
    /// returns the same set instance for the lifetime of the context.
    /// </summary>
    public DbSet<Workspace> Workspaces => Set<Workspace>();
    public DbSet<Product> Products => Set<Product>();
    public DbSet<Sale> Sales => Set<Sale>();
    public DbSet<SaleItem> SaleItems => Set<SaleItem>();
    public DbSet<SalePayment> SalePayments => Set<SalePayment>();

    public DbSet<AppSetting> AppSettings => Set<AppSetting>();
    public DbSet<WorkspaceBilling> WorkspaceBilling => Set<WorkspaceBilling>();
    public DbSet<WorkspaceOnboarding> WorkspaceOnboardings => Set<WorkspaceOnboarding>();

    public DbSet<SaleNumberCounter> SaleNumberCounters => Set<SaleNumberCounter>();
    public DbSet<SupportMessage> SupportMessages => Set<SupportMessage>();
    public DbSet<ActivityLog> ActivityLogs => Set<ActivityLog>();
    public DbSet<DiscountPromotion> DiscountPromotions => Set<DiscountPromotion>();

    // Licensing
    public DbSet<License> Licenses => Set<License>();
    public DbSet<LicenseEntitlement> LicenseEntitlements => Set<LicenseEntitlement>();
    public DbSet<LicenseActivation> LicenseActivations => Set<LicenseActivation>();

    public DbSet<DownloadEvent> DownloadEvents => Set<DownloadEvent>();

    // Vendors
    public DbSet<Vendor> Vendors => Set<Vendor>();
    public DbSet<VendorInvite> VendorInvites => Set<VendorInvite>();
    public DbSet<Location> Locations => Set<Location>();
    public DbSet<VendorLocationAssignment> VendorLocationAssignments => Set<VendorLocationAssignment>();
    public DbSet<PublicBoothInquiry> PublicBoothInquiries => Set<PublicBoothInquiry>();
    public DbSet<VendorRentPayment> VendorRentPayments => Set<VendorRentPayment>();
    public DbSet<VendorPayoutAdjustment> VendorPayoutAdjustments => Set<VendorPayoutAdjustment>();

    // Vendor statements + layout markers
    public DbSet<VendorPayoutStatement> VendorPayoutStatements => Set<VendorPayoutStatement>();
    public DbSet<VendorPayoutStatementLine> VendorPayoutStatementLines => Set<VendorPayoutStatementLine>();
    public DbSet<LayoutMarker> LayoutMarkers => Set<LayoutMarker>();

    public DbSet<WorkspaceDomain> WorkspaceDomains => Set<WorkspaceDomain>();
    public DbSet<WorkspacePublicSettings> WorkspacePublicSettings => Set<WorkspacePublicSettings>();

    // Vendor applications + contact messages + waitlist
    public DbSet<VendorApplication> VendorApplications => Set<VendorApplication>();
    public DbSet<PublicContactMessage> PublicContactMessages => Set<PublicContactMessage>();
    public DbSet<VendorWaitlistRequest> VendorWaitlistRequests => Set<VendorWaitlistRequest>();

    public DbSet<SyncHistory> SyncHistory => Set<SyncHistory>();

    public DbSet<NewsletterSignup> NewsletterSignups => Set<NewsletterSignup>();

    public DbSet<SystemSetting> SystemSettings => Set<SystemSetting>();

    public DbSet<PublicEvent> PublicEvents => Set<PublicEvent>();
}
