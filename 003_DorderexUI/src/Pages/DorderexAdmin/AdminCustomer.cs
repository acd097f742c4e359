/*
 * Lists every workspace as a customer row in an admin-only table, newest first. On initialization
 * it opens one database context from the injected factory, loads all workspaces, all
 * public-settings rows and all primary-domain rows, and joins them in memory by workspace id into
 * private CustomerRow objects. Rendering reads the shared IsLoading flag and Customers list: while
 * the flag is true only a loading card is shown, and once initialization clears it the table is
 * drawn with one row per entry, using helpers that format the plan and creation date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
#pragma warning disable 1591

namespace Dorderex.UI.Pages.DorderexAdmin
{
    /// <summary>
    /// The page requires an authenticated user, renders inside the admin layout and answers the
    /// customers route; its render mode is set by the nested attribute at the bottom.
    /// </summary>
    [Microsoft.AspNetCore.Authorization.AuthorizeAttribute]
    [Microsoft.AspNetCore.Components.LayoutAttribute(typeof(global::Dorderex.UI.Layout.Admin.DorderexAdminLayout))]
    [Microsoft.AspNetCore.Components.RouteAttribute("/dorderex-admin/customers")]
    [AdminCustomer.__PrivateComponentRenderModeAttribute]
    public class AdminCustomer : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        /// <summary>
        /// Each integer passed to the builder is a fixed sequence number that Blazor uses to match
        /// frames between renders, so every call keeps its own constant value.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title through the PageTitle component; its text is supplied as
            // child content.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Customers | Dorderex Admin");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\r\n\r\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "sx-admin-shell");
            __builder.AddMarkupContent(6, "<section class=\"sx-admin-head\"><div><a class=\"sx-back\" href=\"/dorderex-admin\"><i class=\"bi bi-arrow-left\"></i>\r\n                Admin\r\n            </a>\r\n            <h1>Customers</h1>\r\n            <p>Overview of all customer workspaces.</p></div></section>");
            // Blazor renders once before OnInitializedAsync finishes, so this branch is what
            // appears first; the table replaces it after IsLoading is set to false and the
            // component re-renders.
            if (IsLoading)
            {
                __builder.AddMarkupContent(7, "<div class=\"sx-card p-4\">Loading customers...</div>");
            }
            else
            {
                __builder.OpenElement(8, "div");
                __builder.AddAttribute(9, "class", "sx-card p-3");
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "sx-table-wrap");
                __builder.OpenElement(12, "table");
                __builder.AddAttribute(13, "class", "sx-table");
                // The six header cells here must stay in step with the six td elements written per
                // row and with the colspan of the empty-state row.
                __builder.AddMarkupContent(14, "<thead><tr><th>Workspace</th>\r\n                            <th>Plan</th>\r\n                            <th>Public Address</th>\r\n                            <th>Status</th>\r\n                            <th>Custom Domain</th>\r\n                            <th>Created</th></tr></thead>\r\n                    ");
                __builder.OpenElement(15, "tbody");
                // Customers starts as an empty list, so this loop is safe even if it runs before
                // loading has filled it.
                foreach (var item in Customers)
                {
                    __builder.OpenElement(16, "tr");
                    __builder.OpenElement(17, "td");
                    __builder.OpenElement(18, "a");
                    __builder.AddAttribute(19, "class", "sx-customer-link");
                    // The link carries the workspace Guid, so each row opens the detail page for
                    // that workspace.
                    __builder.AddAttribute(20, "href", "" + (
                        $"/dorderex-admin/customer/{item.WorkspaceId}"
                    ));
                    __builder.AddContent(21, 
                        item.WorkspaceName
                    );
                    __builder.CloseElement();
                    __builder.AddMarkupContent(22, "\r\n                                    ");
                    __builder.OpenElement(23, "div");
                    __builder.AddAttribute(24, "class", "sx-muted");
                    __builder.AddContent(25, 
                        item.WorkspaceId
                    );
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(26, "\r\n                                ");
                    __builder.OpenElement(27, "td");
                    __builder.OpenElement(28, "span");
                    __builder.AddAttribute(29, "class", "sx-plan");
                    __builder.AddContent(30, 
                        DisplayPlan(item.Plan)
                    );
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(31, "\r\n                                ");
                    // A missing or whitespace-only public address shows a dash instead of an empty
                    // cell.
                    __builder.OpenElement(32, "td");
                    __builder.AddContent(33, 
                        string.IsNullOrWhiteSpace(item.PublicAddress) ? "—" : item.PublicAddress
                    );
                    __builder.CloseElement();
                    __builder.AddMarkupContent(34, "\r\n                                ");
                    __builder.OpenElement(35, "td");
                    // The address check comes first, so a workspace whose settings have the active
                    // flag set but no slug still shows "Not requested"; only a non-empty address
                    // moves on to Active or Pending.
                    if (string.IsNullOrWhiteSpace(item.PublicAddress))
                    {
                        __builder.AddMarkupContent(36, "<span class=\"sx-pill is-muted\">Not requested</span>");
                    }
                    else if (item.PublicAddressActive)
                    {
                        __builder.AddMarkupContent(37, "<span class=\"sx-pill is-active\">Active</span>");
                    }
                    else
                    {
                        __builder.AddMarkupContent(38, "<span class=\"sx-pill is-pending\">Pending</span>");
                    }
                    __builder.CloseElement();
                    __builder.AddMarkupContent(39, "\r\n                                ");
                    // PrimaryDomain is null when no primary domain row exists for the workspace,
                    // which shows as a dash.
                    __builder.OpenElement(40, "td");
                    __builder.AddContent(41, 
                        item.PrimaryDomain ?? "—"
                    );
                    __builder.CloseElement();
                    __builder.AddMarkupContent(42, "\r\n                                ");
                    __builder.OpenElement(43, "td");
                    __builder.AddContent(44, 
                        FormatDate(item.CreatedUtc)
                    );
                    __builder.CloseElement();
                    __builder.CloseElement();
                }

                // When the query returned no workspaces, the loop adds nothing and this single
                // full-width row keeps the table from being blank.
                if (!Customers.Any())
                {
                    __builder.AddMarkupContent(45, "<tr><td colspan=\"6\" class=\"sx-empty\">No customers found.</td></tr>");
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(46, "\r\n\r\n");
            // The stylesheet is emitted inline with the page, so its sx- classes apply to this
            // markup without a separate file.
            __builder.AddMarkupContent(47, "<style>\r\n    .sx-admin-shell {\r\n        width: 100%;\r\n        max-width: 1475px;\r\n        margin: 0 auto;\r\n        padding-bottom: 28px;\r\n    }\r\n\r\n    .sx-admin-head {\r\n        margin-bottom: 16px;\r\n    }\r\n\r\n        .sx-admin-head h1 {\r\n            color: #fff;\r\n            font-weight: 950;\r\n            margin: 10px 0 4px;\r\n        }\r\n\r\n        .sx-admin-head p,\r\n        .sx-muted {\r\n            color: rgba(234,242,255,.66);\r\n            font-weight: 760;\r\n        }\r\n\r\n    .sx-back {\r\n        display: inline-flex;\r\n        align-items: center;\r\n        gap: 8px;\r\n        color: rgba(234,242,255,.82);\r\n        text-decoration: none;\r\n        font-weight: 900;\r\n    }\r\n\r\n        .sx-back:hover {\r\n            color: #fff;\r\n        }\r\n\r\n    .sx-card {\r\n        border-radius: 18px;\r\n        border: 1px solid rgba(255,255,255,.10);\r\n        background: linear-gradient(180deg, rgba(255,255,255,.055), rgba(255,255,255,.035));\r\n        box-shadow: 0 16px 34px rgba(2,6,23,.14);\r\n    }\r\n\r\n    .sx-table-wrap {\r\n        overflow-x: auto;\r\n    }\r\n\r\n    .sx-table {\r\n        width: 100%;\r\n        border-collapse: collapse;\r\n    }\r\n\r\n        .sx-table th {\r\n            color: rgba(234,242,255,.62);\r\n            font-size: .8rem;\r\n            text-transform: uppercase;\r\n            letter-spacing: .04em;\r\n            padding: 12px;\r\n            border-bottom: 1px solid rgba(255,255,255,.10);\r\n        }\r\n\r\n        .sx-table td {\r\n            color: #fff;\r\n            padding: 14px 12px;\r\n            border-bottom: 1px solid rgba(255,255,255,.08);\r\n            vertical-align: middle;\r\n            font-weight: 780;\r\n        }\r\n\r\n            .sx-table td strong {\r\n                color: #fff;\r\n                font-weight: 950;\r\n            }\r\n\r\n    .sx-plan,\r\n    .sx-pill {\r\n        display: inline-flex;\r\n        border-radius: 999px;\r\n        padding: 6px 10px;\r\n        font-weight: 950;\r\n        font-size: .84rem;\r\n    }\r\n\r\n    .sx-plan {\r\n        background: rgba(59,130,246,.13);\r\n        border: 1px solid rgba(59,130,246,.28);\r\n        color: #dbeafe;\r\n    }\r\n\r\n    .sx-pill.is-active {\r\n        background: rgba(34,197,94,.13);\r\n        border: 1px solid rgba(34,197,94,.32);\r\n        color: #bbf7d0;\r\n    }\r\n\r\n    .sx-pill.is-pending {\r\n        background: rgba(245,158,11,.13);\r\n        border: 1px solid rgba(245,158,11,.32);\r\n        color: #fde68a;\r\n    }\r\n\r\n    .sx-pill.is-muted {\r\n        background: rgba(148,163,184,.10);\r\n        border: 1px solid rgba(148,163,184,.22);\r\n        color: #cbd5e1;\r\n    }\r\n\r\n    .sx-empty {\r\n        text-align: center;\r\n        color: rgba(234,242,255,.62) !important;\r\n        padding: 28px !important;\r\n    }\r\n\r\n    .sx-customer-link {\r\n        color: #fff;\r\n        font-weight: 950;\r\n        text-decoration: none;\r\n    }\r\n\r\n        .sx-customer-link:hover {\r\n            color: #bfdbfe;\r\n            text-decoration: underline;\r\n        }\r\n</style>");
        }
        #pragma warning restore 1998

    /// <summary>
    /// Starts true so the first render shows the loading card; only OnInitializedAsync sets it to
    /// false.
    /// </summary>
    private bool IsLoading = true;
    private List<CustomerRow> Customers = new();

    #pragma warning disable ASP0006
    /// <summary>
    /// A context factory is injected rather than a context so this method can create a short-lived
    /// context and dispose it when loading ends.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.InjectAttribute] private IDbContextFactory<global::Dorderex.Data.AppDbContext> DbFactory { get; set; } = default!;
    #pragma warning restore ASP0006

    protected override async Task OnInitializedAsync()
    {
        // The context is disposed when the method returns, after all three lists have been read
        // into memory.
        await using var db = await DbFactory.CreateDbContextAsync();

        // AsNoTracking is used because the rows are only read for display; ordering by creation
        // time makes the newest workspace appear first.
        var workspaces = await db.Workspaces
            .AsNoTracking()
            .OrderByDescending(x => x.CreatedUtc)
            .ToListAsync();

        var publicSettings = await db.WorkspacePublicSettings
            .AsNoTracking()
            .ToListAsync();

        // Only primary domains are loaded, so each workspace gets at most the one hostname shown
        // in the Custom Domain column.
        var primaryDomains = await db.WorkspaceDomains
            .AsNoTracking()
            .Where(x => x.IsPrimary)
            .ToListAsync();

        // The join happens in memory with a linear search per workspace; if several settings or
        // primary-domain rows share a workspace id, the first in the loaded list is used.
        Customers = workspaces.Select(w =>
        {
            var settings = publicSettings.FirstOrDefault(x => x.WorkspaceId == w.Id);
            var domain = primaryDomains.FirstOrDefault(x => x.WorkspaceId == w.Id);

            // A blank slug yields a null address, which the page shows as a dash and "Not
            // requested"; a slug such as "cafe" becomes "cafe" followed by the fixed public host
            // suffix. Missing settings also default the active flag to false.
            return new CustomerRow
                {
                    WorkspaceId = w.Id,
                    WorkspaceName = w.Name ?? "Unnamed Workspace",
                    Plan = w.SelectedPlan,
                    CreatedUtc = w.CreatedUtc,
                    PublicAddress = settings is null || string.IsNullOrWhiteSpace(settings.DorderexSubdomainSlug)
                        ? null
                        : $"{settings.DorderexSubdomainSlug}.dorderex.com",
                    PublicAddressActive = settings?.DorderexSubdomainActive ?? false,
                    PrimaryDomain = domain?.Hostname
                };
        }).ToList();

        // Cleared only after all queries and the mapping complete, so the table never renders from
        // a half-built list.
        IsLoading = false;
    }

    /// <summary>
    /// Null becomes an empty string before trimming, so null, "" and "   " all display "None",
    /// while " Pro " displays "Pro".
    /// </summary>
    private static string DisplayPlan(string plan)
    {
        var value = (plan ?? "").Trim();
        return string.IsNullOrWhiteSpace(value) ? "None" : value;
    }

    /// <summary>
    /// A null creation time shows a dash. Otherwise the value is converted with ToLocalTime, which
    /// treats an Unspecified kind as UTC, and formatted with the current culture as abbreviated
    /// month, day without leading zero and four-digit year.
    /// </summary>
    private static string FormatDate(DateTime? value)
    {
        if (value is null)
            return "—";

        var local = value.Value.ToLocalTime();
        return local.ToString("MMM d, yyyy");
    }

    /// <summary>
    /// A display-only projection of one workspace joined with its public settings and primary
    /// domain; it is built in OnInitializedAsync and read only by the render method.
    /// </summary>
    private sealed class CustomerRow
    {
        public Guid WorkspaceId { get; set; }
        public string WorkspaceName { get; set; } = "";
        public string? Plan { get; set; }
        public DateTime? CreatedUtc { get; set; }
        /// <summary>
        /// Holds the full public host name, or null when the workspace has no settings row or an
        /// empty slug.
        /// </summary>
        public string? PublicAddress { get; set; }
        /// <summary>
        /// Kept separate from PublicAddress so the status column can tell an address that is
        /// requested but not yet active from one that is live.
        /// </summary>
        public bool PublicAddressActive { get; set; }
        public string? PrimaryDomain { get; set; }
    }

    /// <summary>
    /// Supplies the render mode named in the class attribute list, making the page run
    /// interactively on the server over a live connection.
    /// </summary>
    private sealed class __PrivateComponentRenderModeAttribute : global::Microsoft.AspNetCore.Components.RenderModeAttribute
    {
        private static global::Microsoft.AspNetCore.Components.IComponentRenderMode ModeImpl => global::Microsoft.AspNetCore.Components.Web.RenderMode.InteractiveServer;
        public override global::Microsoft.AspNetCore.Components.IComponentRenderMode Mode => ModeImpl;
    }
    }
}
#pragma warning restore 1591
