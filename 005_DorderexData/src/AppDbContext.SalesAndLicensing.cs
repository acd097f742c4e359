/*
 * Maps sales, payments, sale line items, per-workspace settings and billing, software licenses
 * with their entitlements and machine activations, download events, sale-number counters and
 * support messages onto relational tables through the EF Core fluent API.
 * ConfigureSalesAndLicensing only records column sizes, decimal precision, database defaults,
 * keys, indexes and delete rules on the builder it is given. Nothing reaches the database until a
 * model is built from that builder and a schema is created or migrated from it. Most sales-side
 * tables hang off a workspace and are indexed with WorkspaceId first, so per-workspace queries can
 * use the index prefix.
 */
namespace Dorderex.Data;

using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data.Entities;
using Dorderex.Data.Entities.Licensing;
using Dorderex.Data.Entities.Support;

public sealed partial class AppDbContext : IdentityDbContext<ApplicationUser, IdentityRole, string>
{
    /// <summary>
    /// The Entity&lt;T&gt; blocks below stand alone, except where two blocks describe the same
    /// relationship from both ends, as Sale and SalePayment do; keep both ends in step when
    /// changing either one.
    /// </summary>
    public void ConfigureSalesAndLicensing(ModelBuilder modelBuilder)
    {
        _ = modelBuilder.Entity<Sale>(e => {
            e.ToTable("Sales");

            // When PaymentMethod or PaymentStatus is left null on insert, EF omits the column and
            // the database supplies "Cash" or "Paid". An explicit value is stored as given, up to
            // 40 characters.
            _ = e.Property(x => x.PaymentMethod).HasMaxLength(40).HasDefaultValue("Cash");
            _ = e.Property(x => x.PaymentProvider).HasMaxLength(60);
            _ = e.Property(x => x.ExternalPaymentReference).HasMaxLength(160);
            _ = e.Property(x => x.PaymentStatus).HasMaxLength(40).HasDefaultValue("Paid");

            // Precision 18, scale 2 keeps two decimals, so a third decimal such as the 5 in 12.345
            // is not kept, while amounts up to 9999999999999999.99 fit.
            _ = e.Property(x => x.Subtotal).HasPrecision(18, 2);
            _ = e.Property(x => x.TaxTotal).HasPrecision(18, 2);
            _ = e.Property(x => x.TipAmount).HasPrecision(18, 2).HasDefaultValue(0m);
            _ = e.Property(x => x.Total).HasPrecision(18, 2);

            _ = e.HasOne(x => x.Workspace)
                .WithMany()
                .HasForeignKey(x => x.WorkspaceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Deleting a sale also deletes its items and its payments, so neither child table
            // keeps rows for a missing sale.
            _ = e.HasMany(x => x.Items)
                .WithOne(x => x.Sale)
                .HasForeignKey(x => x.SaleId)
                .OnDelete(DeleteBehavior.Cascade);

            _ = e.HasMany(x => x.Payments)
                .WithOne(x => x.Sale)
                .HasForeignKey(x => x.SaleId)
                .OnDelete(DeleteBehavior.Cascade);

            // The first index serves date-range lookups within a workspace. The unique one lets
            // two workspaces both have sale number 1001 but rejects a second 1001 in the same
            // workspace.
            _ = e.HasIndex(x => new { x.WorkspaceId, x.SaleUtc });
            _ = e.HasIndex(x => new { x.WorkspaceId, x.SaleNumber }).IsUnique();
        });

        _ = modelBuilder.Entity<SalePayment>(e => {
            e.ToTable("SalePayments");

            _ = e.Property(x => x.Amount).HasPrecision(18, 2);

            _ = e.HasOne(x => x.Workspace)
                .WithMany()
                .HasForeignKey(x => x.WorkspaceId)
                .OnDelete(DeleteBehavior.Restrict);

            // This is the same Sale–Payments relationship declared on Sale, with the same cascade
            // rule; mirror any change here on the Sale side.
            _ = e.HasOne(x => x.Sale)
                .WithMany(x => x.Payments)
                .HasForeignKey(x => x.SaleId)
                .OnDelete(DeleteBehavior.Cascade);

            _ = e.HasIndex(x => new { x.WorkspaceId, x.SaleId });
            _ = e.HasIndex(x => new { x.WorkspaceId, x.PaymentType, x.CreatedUtc });
        });

        _ = modelBuilder.Entity<SaleItem>(e => {
            _ = e.ToTable("SaleItems");

            _ = e.Property(x => x.SaleId).IsRequired();

            // ProductId may be null, so an item can exist without a product row; the barcode, name
            // and lookup-code columns below are held on the item itself.
            _ = e.Property(x => x.ProductId)
                .IsRequired(false); // nullable

            _ = e.Property(x => x.BarcodeSnapshot).HasMaxLength(100);
            _ = e.Property(x => x.NameSnapshot).HasMaxLength(200);
            _ = e.Property(x => x.LookupCodeSnapshot).HasMaxLength(100);

            _ = e.Property(x => x.UnitPrice).HasPrecision(18, 2);
            _ = e.Property(x => x.LineTotal).HasPrecision(18, 2);

            // Percentages use precision 9, scale 2, so 12.50 fits while 12.505 loses its last
            // digit. The commission amount is money and uses 18, 2 like the prices.
            _ = e.Property(x => x.StandardCommissionPercentSnapshot).HasPrecision(9, 2);
            _ = e.Property(x => x.NoUploadExtraCommissionPercentSnapshot).HasPrecision(9, 2);
            _ = e.Property(x => x.TotalCommissionPercentSnapshot).HasPrecision(9, 2);
            _ = e.Property(x => x.CommissionAmountSnapshot).HasPrecision(18, 2);
            _ = e.Property(x => x.CommissionPercentSnapshot).HasPrecision(9, 2);

            _ = e.HasOne(x => x.Workspace)
                .WithMany()
                .HasForeignKey(x => x.WorkspaceId)
                .OnDelete(DeleteBehavior.Cascade);

            // Restrict means a product, vendor or location still referenced by any sale item
            // cannot be deleted until those items are removed or repointed.
            _ = e.HasOne(x => x.Product)
                .WithMany()
                .HasForeignKey(x => x.ProductId)
                .OnDelete(DeleteBehavior.Restrict);

            _ = e.HasOne(x => x.Vendor)
                .WithMany()
                .HasForeignKey(x => x.VendorId)
                .OnDelete(DeleteBehavior.Restrict);

            _ = e.HasOne(x => x.Location)
                .WithMany()
                .HasForeignKey(x => x.LocationId)
                .OnDelete(DeleteBehavior.Restrict);

            _ = e.HasIndex(x => new { x.WorkspaceId, x.SaleId });
            _ = e.HasIndex(x => new { x.WorkspaceId, x.ProductId });
            _ = e.HasIndex(x => x.VendorId);
            _ = e.HasIndex(x => x.LocationId);
            _ = e.HasIndex(x => new { x.SaleId, x.VendorId });
            _ = e.HasIndex(x => new { x.WorkspaceId, x.IsManualVendorItem });
        });

        _ = modelBuilder.Entity<AppSetting>(e => {
            // The AppSettings table is placed in the dbo schema explicitly.
            e.ToTable("AppSettings", "dbo");
            // The tax rate keeps four decimals, so 8.8750 is stored as is.
            _ = e.Property(x => x.TaxRatePercent).HasPrecision(9, 4);
            _ = e.Property(x => x.NoUploadExtraCommissionPercent).HasPrecision(9, 2);
            _ = e.Property(x => x.IsTaxConfigured).HasDefaultValue(false);
            _ = e.Property(x => x.ApplyTax).HasDefaultValue(true);
            _ = e.Property(x => x.InventoryEntryMode).HasMaxLength(50);
            _ = e.Property(x => x.ReceiptHeader).HasMaxLength(500);
            _ = e.Property(x => x.ReceiptFooter).HasMaxLength(1000);

            _ = e.HasOne(x => x.Workspace)
                .WithMany()
                .HasForeignKey(x => x.WorkspaceId)
                .OnDelete(DeleteBehavior.Cascade);

            _ = e.HasIndex(x => new { x.WorkspaceId, x.UpdatedUtc });
        });

        _ = modelBuilder.Entity<WorkspaceBilling>(entity => {
            // Keyed by WorkspaceId alone, so a workspace has at most one billing row. There is no
            // ToTable call, so the table name follows EF conventions.
            entity.HasKey(x => x.WorkspaceId);

            _ = entity.Property(x => x.MonthlyPlan).HasMaxLength(32);
            _ = entity.Property(x => x.StripeCustomerId).HasMaxLength(128);
            _ = entity.Property(x => x.StripeSubscriptionId).HasMaxLength(128);

            // These are plain, non-unique indexes for finding a workspace from a Stripe customer
            // or subscription id; duplicate ids are not rejected.
            entity.HasIndex(x => x.StripeCustomerId);
            entity.HasIndex(x => x.StripeSubscriptionId);
        });

        _ = modelBuilder.Entity<License>(e => {
            e.ToTable("Licenses");
            e.HasKey(x => x.Id);

            // Licenses are looked up by the hash of their key, which must be unique, and the key's
            // last four characters are kept in their own column.
            e.HasIndex(x => x.LicenseKeyHash).IsUnique();

            e.Property(x => x.OwnerUserId).HasMaxLength(450);
            e.Property(x => x.Product).HasMaxLength(50).IsRequired();
            e.Property(x => x.Status).HasMaxLength(30).IsRequired();
            e.Property(x => x.LicenseKeyHash).HasMaxLength(64).IsRequired();
            e.Property(x => x.LicenseKeyLast4).HasMaxLength(4).IsRequired();

            // This is a one-to-one link: the entitlement row's primary key is also its foreign key
            // to the license. Deleting a license removes its entitlement and all its activations.
            e.HasOne(x => x.Entitlements)
                .WithOne(x => x.License)
                .HasForeignKey<LicenseEntitlement>(x => x.LicenseId)
                .OnDelete(DeleteBehavior.Cascade);

            e.HasMany(x => x.Activations)
                .WithOne(x => x.License)
                .HasForeignKey(x => x.LicenseId)
                .OnDelete(DeleteBehavior.Cascade);
        });

        _ = modelBuilder.Entity<LicenseEntitlement>(e => {
            e.ToTable("LicenseEntitlements");
            // LicenseId doubles as the primary key, so a license has at most one entitlement row.
            e.HasKey(x => x.LicenseId);

            e.Property(x => x.UpdatesEnabled).HasDefaultValue(false);
            e.Property(x => x.CloudSyncEnabled).HasDefaultValue(false);
            e.Property(x => x.CreatedUtc).IsRequired();
            e.Property(x => x.UpdatedUtc).IsRequired();
        });

        _ = modelBuilder.Entity<LicenseActivation>(e => {
            e.ToTable("LicenseActivations");
            e.HasKey(x => x.Id);

            e.Property(x => x.Id).ValueGeneratedOnAdd();

            // Only one activation is allowed per machine hash per license. The same machine can
            // hold activations of several licenses but cannot activate one license twice.
            e.HasIndex(x => new { x.LicenseId, x.MachineHash }).IsUnique();

            e.Property(x => x.MachineHash).HasMaxLength(128).IsRequired();
            e.Property(x => x.MachineLabel).HasMaxLength(128);
            e.Property(x => x.ActivatedUtc).IsRequired();
        });

        _ = modelBuilder.Entity<DownloadEvent>(e =>
        {
            // The only constraints on download events are the primary key and the text length
            // caps; no indexes or relationships are configured.
            e.ToTable("DownloadEvents");
            e.HasKey(x => x.Id);

            e.Property(x => x.Product).HasMaxLength(50);
            e.Property(x => x.Version).HasMaxLength(30);
            e.Property(x => x.Ip).HasMaxLength(80);
            e.Property(x => x.UserAgent).HasMaxLength(300);
        });

        _ = modelBuilder.Entity<SaleNumberCounter>(e => {
            e.ToTable("SaleNumberCounters");
            // The composite key gives one counter row per workspace and SaleDateUtc value; no
            // relationship to Workspace is configured here.
            e.HasKey(x => new { x.WorkspaceId, x.SaleDateUtc });

            e.Property(x => x.SaleDateUtc).IsRequired();
            e.Property(x => x.NextSequence).IsRequired();
            e.Property(x => x.UpdatedUtc).IsRequired();
        });

        _ = modelBuilder.Entity<SupportMessage>(e =>
        {
            e.ToTable("SupportMessages");
            e.HasKey(x => x.Id);

            e.Property(x => x.UserId).HasMaxLength(450);
            e.Property(x => x.Name).HasMaxLength(120);
            e.Property(x => x.Email).HasMaxLength(200);
            e.Property(x => x.Subject).HasMaxLength(120);
            e.Property(x => x.Category).HasMaxLength(40);
            e.Property(x => x.Message).HasMaxLength(4000);
            e.Property(x => x.Status).HasMaxLength(30);

            // WorkspaceId and CreatedUtc are indexed separately. No foreign key to Workspace is
            // configured, so the column is not constrained by this mapping.
            e.HasIndex(x => x.WorkspaceId);
            e.HasIndex(x => x.CreatedUtc);
        });
    }
}
