/*
 * Renders a public booth-preview page for one market, found by the URL slug, and saves visitor
 * inquiries as database rows. Each time parameters are set, LoadAsync wipes all page state,
 * resolves the workspace, and loads active map-visible locations, current assignments and layout
 * markers. From these it builds two parallel lists: map items for the board component and detail
 * cards for the side panel. Board clicks flow back through OnSelectedLocationChanged, which keeps
 * the selected id and card in step. Requesting an available booth opens a modal EditForm whose
 * valid submit calls SubmitInquiryAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Dorderex.Data;
using Dorderex.Data.Entities;
using Dorderex.UI.Components.Shared;

namespace Dorderex.UI.Pages.Owner.VendorManagement.Locations;

/// <summary>
/// The {Slug} segment binds to the Slug parameter. Moving to another slug sets parameters again,
/// which runs OnParametersSetAsync and rebuilds the whole page from scratch.
/// </summary>
[Route("/map/{Slug}")]
public class Map : ComponentBase
{
    /// <summary>
    /// Starts true so the first render, before LoadAsync's awaits finish, shows the loading card
    /// and a hero without chips or stats. LoadAsync's finally block is the only place it returns to
    /// false.
    /// </summary>
    private bool _loading = true;
    /// <summary>
    /// True only while SubmitInquiryAsync is writing to the database. While set, it disables the
    /// close, cancel and submit buttons, shows "Sending...", and makes CloseInquiryModal return
    /// early so the dialog cannot be dismissed mid-save.
    /// </summary>
    private bool _submittingInquiry;
    /// <summary>
    /// Copied from the workspace on each load and reset to true before the query. BuildRenderTree
    /// renders the modal only when this and _showInquiryModal are both true.
    /// </summary>
    private bool _enablePublicInquiryForm = true;

    /// <summary>
    /// A non-blank value replaces the whole body with this text and hides the hero chips and stats.
    /// It is set for a blank slug, an unknown slug, or any exception during loading.
    /// </summary>
    private string? _error;
    /// <summary>
    /// Both messages render only inside the modal body. Each request, submit, selection change and
    /// reload clears them. CloseInquiryModal clears only the error, so a success message stays
    /// until the next clear.
    /// </summary>
    private string? _formSuccess;
    private string? _formError;

    /// <summary>
    /// Holds one item per loaded location, in the same order as _locations and built in the same
    /// loop. Its count drives the "visible booths" figures and the empty-state check in
    /// BuildPreviewBody.
    /// </summary>
    private readonly List<LocationMapItem> _mapItems = new();
    /// <summary>
    /// Holds the detail cards. Selection looks up cards here by LocationId, and the available count
    /// is computed from their NormalizedStatus.
    /// </summary>
    private readonly List<PublicLocationCard> _locations = new();
    /// <summary>
    /// Replaced with a new instance rather than cleared, both on load and after a submit, so the
    /// EditForm receives the new model on the next render.
    /// </summary>
    private BoothInquiryInput _inquiryModel = new();
    /// <summary>
    /// Filled from active layout markers of the workspace and handed unchanged to the board
    /// component.
    /// </summary>
    private readonly List<LayoutMarker> _layoutMarkers = new();

    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// Each load and each submit creates its own context and disposes it at the end of that method,
    /// so no context outlives a single operation.
    /// </summary>
    [Inject] private IDbContextFactory<AppDbContext> DbFactory { get; set; } = default!;

    /// <summary>
    /// LoadAsync trims and lowercases this value and treats null as empty, so " Harbor " and
    /// "harbor" resolve the same workspace.
    /// </summary>
    [Parameter] public string Slug { get; set; } = "";

    /// <summary>
    /// Guid.Empty means no workspace was resolved. SubmitInquiryAsync refuses to save while it
    /// holds that value.
    /// </summary>
    private Guid _workspaceId;
    private string? _workspaceName;
    private string? _addressLine1;
    /// <summary>
    /// City, state and postal code are kept only to compose _cityStateLine. None of the three is
    /// rendered on its own.
    /// </summary>
    private string? _city;
    private string? _state;
    private string? _postalCode;
    /// <summary>
    /// Set on every successful load to a non-blank line. It falls back to "United States" when city
    /// and state are both blank.
    /// </summary>
    private string? _cityStateLine;
    /// <summary>
    /// When non-blank, the side panel shows an "Email Market" mailto link built from this address.
    /// </summary>
    private string? _publicInquiryEmail;
    /// <summary>
    /// Falls back to the workspace's general phone when no public inquiry phone is set. When
    /// non-blank, it yields a tel link.
    /// </summary>
    private string? _publicInquiryPhone;
    private string? _publicInquiryInstructions;

    /// <summary>
    /// Count of cards whose NormalizedStatus is Available. Booths with a current assignment are
    /// already counted as Occupied, so they never add to it.
    /// </summary>
    private int _availableCount;
    /// <summary>
    /// The id and the card are kept in step by LoadAsync and OnSelectedLocationChanged. The id goes
    /// to the board, and the card feeds the detail panel, buttons, stored message and email
    /// subject.
    /// </summary>
    private int? _selectedLocationId;
    private PublicLocationCard? _selectedLocation;
    private string? _requestFormAnchorMessage;
    /// <summary>
    /// Set by RequestSelectedBooth after its checks pass. Cleared by CloseInquiryModal and by the
    /// filtered-submission branch of SubmitInquiryAsync.
    /// </summary>
    private bool _showInquiryModal;

    /// <summary>
    /// Emitted as raw markup on every render. The class names here must match the string literals
    /// used throughout the builder methods. Media queries collapse the two-column grids to one
    /// column below the given widths. vendor-hidden-trap moves the extra form field off-screen and
    /// out of pointer reach.
    /// </summary>
    private const string PageStyles = """
        <style>
            .vendor-preview-shell {
                max-width: 1475px;
                margin: 0 auto;
                padding: 22px 16px 48px;
            }

            .vendor-preview-hero {
                position: relative;
                overflow: hidden;
                border-radius: 28px;
                padding: 1.35rem 1.2rem 1.15rem;
                border: 1px solid rgba(255,255,255,.10);
                background: radial-gradient(circle at top right, rgba(77,117,255,.18), transparent 26%), linear-gradient(180deg, rgba(255,255,255,.04), rgba(255,255,255,.02));
                box-shadow: 0 20px 44px rgba(0,0,0,.20);
                margin-bottom: 16px;
            }

            .vendor-preview-kicker {
                display: inline-flex;
                align-items: center;
                gap: .5rem;
                padding: .5rem .82rem;
                border-radius: 999px;
                border: 1px solid rgba(255,255,255,.12);
                background: rgba(255,255,255,.05);
                color: rgba(234,242,255,.86);
                font-size: .78rem;
                font-weight: 900;
                letter-spacing: .05em;
                text-transform: uppercase;
                margin-bottom: .9rem;
            }

            .vendor-preview-hero-grid {
                display: grid;
                grid-template-columns: minmax(0, 1.45fr) minmax(320px, .75fr);
                gap: 16px;
                align-items: start;
            }

            .vendor-preview-title {
                color: #fff;
                font-size: clamp(2rem, 4vw, 3rem);
                font-weight: 950;
                line-height: 1.02;
                letter-spacing: -.03em;
                margin-bottom: .45rem;
            }

            .vendor-preview-subtitle {
                color: rgba(234,242,255,.74);
                font-size: 1rem;
                font-weight: 760;
                line-height: 1.65;
                max-width: 920px;
                margin-bottom: 0;
            }

            .vendor-preview-chip-row {
                display: flex;
                flex-wrap: wrap;
                gap: .6rem;
                margin-top: 1rem;
            }

            .vendor-preview-chip {
                display: inline-flex;
                align-items: center;
                gap: .45rem;
                padding: .62rem .9rem;
                border-radius: 999px;
                background: rgba(255,255,255,.06);
                border: 1px solid rgba(255,255,255,.12);
                color: rgba(234,242,255,.90);
                font-size: .84rem;
                font-weight: 850;
                white-space: nowrap;
            }

            .vendor-preview-card,
            .vendor-preview-empty-card,
            .vendor-preview-info-card,
            .vendor-preview-selected-card,
            .vendor-preview-cta-card,
            .vendor-preview-form-card,
            .vendor-preview-stat-card {
                border: 1px solid rgba(255,255,255,.10);
                background: linear-gradient(180deg, rgba(255,255,255,.035), rgba(255,255,255,.02));
                box-shadow: 0 18px 36px rgba(0,0,0,.18);
                border-radius: 22px;
            }

            .vendor-preview-card,
            .vendor-preview-info-card,
            .vendor-preview-selected-card,
            .vendor-preview-cta-card,
            .vendor-preview-form-card {
                padding: 1.05rem 1.1rem;
            }

            .vendor-preview-market-card {
                min-height: 100%;
            }

            .vendor-preview-section-title {
                color: #fff;
                font-weight: 900;
                letter-spacing: -.01em;
                margin-bottom: 4px;
            }

            .vendor-preview-section-subtitle {
                color: rgba(234,242,255,.68);
                font-weight: 760;
                line-height: 1.5;
            }

            .vendor-preview-note,
            .vendor-preview-overview-text,
            .vendor-preview-cta-sub {
                color: rgba(234,242,255,.72);
                font-weight: 760;
                line-height: 1.6;
            }

            .vendor-preview-info-grid,
            .vendor-preview-selected-grid {
                display: grid;
                gap: .8rem;
                grid-template-columns: repeat(2, minmax(0, 1fr));
            }

            .vendor-preview-item,
            .vendor-preview-selected-item {
                border-radius: 14px;
                padding: .72rem .82rem;
                background: rgba(255,255,255,.03);
                border: 1px solid rgba(255,255,255,.08);
            }

            .vendor-preview-label,
            .vendor-preview-selected-label,
            .vendor-form-label {
                color: rgba(234,242,255,.56);
                font-size: .7rem;
                font-weight: 900;
                letter-spacing: .05em;
                text-transform: uppercase;
                margin-bottom: .22rem;
            }

            .vendor-preview-value,
            .vendor-preview-selected-value {
                color: #fff;
                font-weight: 900;
                line-height: 1.3;
                font-size: .96rem;
            }

            .vendor-preview-cta-card {
                margin-top: 16px;
            }

            .vendor-preview-cta-title {
                color: #fff;
                font-size: 1.08rem;
                font-weight: 900;
                margin-bottom: .35rem;
                letter-spacing: -.01em;
            }

            .vendor-preview-instruction-list {
                display: grid;
                gap: .55rem;
                margin-top: .9rem;
            }

            .vendor-preview-instruction {
                display: flex;
                gap: .7rem;
                align-items: flex-start;
                border-radius: 14px;
                padding: .75rem .85rem;
                background: rgba(255,255,255,.04);
                border: 1px solid rgba(255,255,255,.08);
            }

            .vendor-preview-instruction-ico {
                width: 30px;
                height: 30px;
                border-radius: 10px;
                display: flex;
                align-items: center;
                justify-content: center;
                background: rgba(77,117,255,.16);
                border: 1px solid rgba(77,117,255,.24);
                color: #dfe8ff;
                flex: 0 0 auto;
            }

            .vendor-preview-instruction-text {
                color: rgba(234,242,255,.76);
                font-weight: 760;
                line-height: 1.5;
            }

            .vendor-preview-contact-actions,
            .vendor-form-actions,
            .vendor-preview-layout-actions {
                display: flex;
                flex-wrap: wrap;
                gap: .7rem;
                margin-top: 1rem;
            }

            .vendor-preview-btn-primary,
            .vendor-preview-btn-secondary,
            .vendor-preview-btn-disabled {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                gap: .5rem;
                text-decoration: none;
                min-height: 48px;
                padding: .85rem 1rem;
                border-radius: 15px;
                font-weight: 900;
                transition: transform .15s ease, box-shadow .15s ease, opacity .15s ease;
            }

            .vendor-preview-btn-primary {
                color: #fff;
                border: 0;
                background: linear-gradient(135deg, #4b74ff, #2e56da);
                box-shadow: 0 14px 28px rgba(47,87,218,.28);
            }

                .vendor-preview-btn-primary:hover {
                    color: #fff;
                    transform: translateY(-1px);
                    box-shadow: 0 18px 34px rgba(47,87,218,.34);
                }

            .vendor-preview-btn-secondary {
                color: #fff;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.04);
            }

                .vendor-preview-btn-secondary:hover {
                    color: #fff;
                    transform: translateY(-1px);
                }

            .vendor-preview-btn-disabled {
                color: rgba(234,242,255,.55);
                border: 1px solid rgba(255,255,255,.08);
                background: rgba(255,255,255,.03);
                cursor: not-allowed;
            }

            .vendor-preview-top-grid {
                display: grid;
                grid-template-columns: minmax(0, 1.55fr) minmax(300px, .68fr);
                gap: 14px;
                align-items: start;
                margin-bottom: 16px;
            }

            .vendor-preview-layout-card {
                min-height: 100%;
            }

            .vendor-preview-layout-wrap {
                margin-top: .85rem;
            }

            .vendor-preview-layout-note {
                margin-top: .85rem;
                color: rgba(234,242,255,.68);
                font-size: .92rem;
                font-weight: 760;
                line-height: 1.55;
            }

            .vendor-preview-legend-inline {
                display: flex;
                flex-wrap: wrap;
                gap: .55rem;
                margin-top: .9rem;
            }

            .vendor-preview-legend-chip {
                display: inline-flex;
                align-items: center;
                gap: .45rem;
                border-radius: 999px;
                padding: .45rem .7rem;
                background: rgba(255,255,255,.04);
                border: 1px solid rgba(255,255,255,.08);
                color: rgba(234,242,255,.78);
                font-size: .8rem;
                font-weight: 850;
            }

            .vendor-preview-dot {
                width: 10px;
                height: 10px;
                border-radius: 999px;
                flex: 0 0 auto;
            }

            .vendor-preview-dot-available {
                background: #22c55e;
            }

            .vendor-preview-dot-reserved {
                background: #d97706;
            }

            .vendor-preview-dot-occupied {
                background: #dc3545;
            }

            .vendor-preview-dot-unavailable {
                background: #94a3b8;
            }

            .vendor-preview-stat-grid {
                display: grid;
                grid-template-columns: repeat(3, minmax(0, 1fr));
                gap: 10px;
            }

            .vendor-preview-stat-grid-hero {
                margin-top: 1rem;
            }

            .vendor-preview-stat-card {
                padding: 1rem 1.05rem;
                height: 100%;
            }

            .vendor-preview-stat-label {
                font-size: .75rem;
                font-weight: 900;
                letter-spacing: .06em;
                text-transform: uppercase;
                color: rgba(234,242,255,.56);
                margin-bottom: .35rem;
            }

            .vendor-preview-stat-value {
                color: #fff;
                font-size: clamp(1.2rem, 2vw, 1.75rem);
                font-weight: 950;
                line-height: 1;
                margin-bottom: .35rem;
            }

            .vendor-preview-stat-help {
                color: rgba(234,242,255,.68);
                font-size: .9rem;
                font-weight: 760;
                line-height: 1.5;
            }

            .vendor-preview-selected-side-card {
                min-height: 100%;
                padding: .95rem 1rem;
            }

            .vendor-preview-selected-grid-side {
                grid-template-columns: repeat(2, minmax(0, 1fr));
                gap: .65rem;
            }

            @media (max-width: 991.98px) {
                .vendor-preview-selected-grid-side {
                    grid-template-columns: 1fr;
                }
            }

            .vendor-preview-empty-card {
                padding: 1.25rem;
            }

            .vendor-preview-empty {
                color: rgba(234,242,255,.72);
                font-weight: 760;
            }

            .vendor-status {
                display: inline-flex;
                align-items: center;
                justify-content: center;
                min-height: 34px;
                padding: .45rem .75rem;
                border-radius: 999px;
                font-size: .78rem;
                font-weight: 900;
                letter-spacing: .03em;
                text-transform: uppercase;
                border: 1px solid transparent;
            }

            .vendor-status-available {
                color: #dcffe7;
                background: rgba(39,174,96,.18);
                border-color: rgba(39,174,96,.30);
            }

            .vendor-status-reserved {
                color: #fff3cf;
                background: rgba(214,153,22,.18);
                border-color: rgba(214,153,22,.30);
            }

            .vendor-status-occupied {
                color: #ffdcdc;
                background: rgba(220,53,69,.18);
                border-color: rgba(220,53,69,.30);
            }

            .vendor-status-unavailable {
                color: #e3e9f5;
                background: rgba(148,163,184,.16);
                border-color: rgba(148,163,184,.26);
            }

            .vendor-form-grid {
                display: grid;
                grid-template-columns: repeat(2, minmax(0, 1fr));
                gap: .9rem;
            }

            .vendor-form-group {
                display: flex;
                flex-direction: column;
                gap: .35rem;
            }

            .vendor-form-group-full {
                grid-column: 1 / -1;
            }

            .vendor-form-input,
            .vendor-form-textarea {
                width: 100%;
                border-radius: 14px;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.04);
                color: #fff;
                padding: .85rem .95rem;
                font-weight: 760;
                outline: none;
                box-shadow: none;
            }

                .vendor-form-input::placeholder,
                .vendor-form-textarea::placeholder {
                    color: rgba(234,242,255,.42);
                }

                .vendor-form-input:focus,
                .vendor-form-textarea:focus {
                    border-color: rgba(118,158,255,.55);
                    box-shadow: 0 0 0 3px rgba(92,138,255,.16);
                }

            .vendor-form-textarea {
                min-height: 140px;
                resize: vertical;
            }

            .vendor-form-validation {
                color: #ffb9b9;
                font-size: .86rem;
                font-weight: 760;
            }

            .vendor-form-success,
            .vendor-form-error {
                border-radius: 16px;
                padding: .9rem 1rem;
                font-weight: 760;
                margin-bottom: 1rem;
            }

            .vendor-form-success {
                background: rgba(39,174,96,.14);
                border: 1px solid rgba(39,174,96,.28);
                color: #dbffe7;
            }

            .vendor-form-error {
                background: rgba(220,53,69,.14);
                border: 1px solid rgba(220,53,69,.28);
                color: #ffd9dd;
            }

            .vendor-form-hint {
                color: rgba(234,242,255,.62);
                font-size: .9rem;
                font-weight: 760;
                line-height: 1.55;
                margin-top: .8rem;
            }

            .vendor-hidden-trap {
                position: absolute !important;
                left: -9999px !important;
                opacity: 0 !important;
                pointer-events: none !important;
                height: 0 !important;
                width: 0 !important;
                overflow: hidden !important;
            }

            @media (max-width: 1199.98px) {
                .vendor-preview-hero-grid,
                .vendor-preview-top-grid {
                    grid-template-columns: 1fr;
                }
            }

            @media (max-width: 991.98px) {
                .vendor-preview-info-grid,
                .vendor-preview-selected-grid,
                .vendor-form-grid,
                .vendor-preview-stat-grid {
                    grid-template-columns: 1fr;
                }
            }

            .vendor-preview-selected-side-card .vendor-preview-section-subtitle {
                font-size: .92rem;
                line-height: 1.4;
            }

            .vendor-preview-selected-side-card .vendor-preview-note {
                margin-top: .8rem;
                font-size: .88rem;
                line-height: 1.45;
            }

            .vendor-modal-backdrop {
                position: fixed;
                inset: 0;
                z-index: 1050;
                display: flex;
                align-items: flex-start;
                justify-content: center;
                padding: 6vh 16px 24px;
                background: rgba(2, 6, 23, .72);
                backdrop-filter: blur(10px);
            }

            .vendor-modal-card {
                width: min(760px, 100%);
                max-height: 88vh;
                overflow: hidden;
                border-radius: 24px;
                border: 1px solid rgba(255,255,255,.12);
                background: linear-gradient(180deg, rgba(15,23,42,.98), rgba(8,13,28,.98));
                box-shadow: 0 30px 80px rgba(0,0,0,.42);
            }

            .vendor-modal-header {
                display: flex;
                align-items: flex-start;
                justify-content: space-between;
                gap: 1rem;
                padding: 1.1rem 1.15rem;
                border-bottom: 1px solid rgba(255,255,255,.08);
            }

            .vendor-modal-title {
                color: #fff;
                font-size: 1.15rem;
                font-weight: 950;
                letter-spacing: -.01em;
                margin-bottom: .25rem;
            }

            .vendor-modal-subtitle {
                color: rgba(234,242,255,.68);
                font-weight: 760;
                line-height: 1.45;
            }

            .vendor-modal-close {
                width: 42px;
                height: 42px;
                border-radius: 14px;
                border: 1px solid rgba(255,255,255,.10);
                background: rgba(255,255,255,.04);
                color: #fff;
                display: inline-flex;
                align-items: center;
                justify-content: center;
            }

            .vendor-modal-body {
                padding: 1.15rem;
                max-height: calc(88vh - 86px);
                overflow-y: auto;
            }

            @media (max-width: 575.98px) {
                .vendor-modal-backdrop {
                    padding: 12px;
                    align-items: flex-start;
                }

                .vendor-modal-card {
                    max-height: calc(100vh - 24px);
                }

                .vendor-modal-body {
                    max-height: calc(100vh - 112px);
                }
            }

            .vendor-preview-loading-card {
                text-align: center;
                padding: 2rem 1.5rem;
            }

            .vendor-preview-loading-icon {
                width: 58px;
                height: 58px;
                margin: 0 auto 1rem;
                border-radius: 18px;
                display: grid;
                place-items: center;
                background: rgba(77,117,255,.16);
                border: 1px solid rgba(77,117,255,.26);
                color: #dfe8ff;
                font-size: 1.5rem;
            }

            .vendor-preview-loading-title {
                color: #ffffff;
                font-size: 1.15rem;
                font-weight: 950;
                margin-bottom: .35rem;
            }
        </style>
        """;

    /// <summary>
    /// Top-level frames use fixed sequence numbers 0 to 8. The renderer diffs by sequence, so each
    /// call site must keep its number across renders. The modal is added after the shell closes, so
    /// it is not nested inside the page layout.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title fragment reads _workspaceName at render time. For a market named "Harbor
        // Market" it yields "Harbor Market Booth Preview" plus the site suffix. Before a load
        // succeeds, it yields the plain default title without a suffix.
        builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(title =>
            title.AddContent(2, _workspaceName is null
                ? "Vendor Booth Preview"
                : _workspaceName + " Booth Preview | Dorderex")));
        builder.CloseComponent();

        // Markup content is inserted as-is, not text-encoded. This is why the style block becomes
        // a real style element.
        builder.AddMarkupContent(3, PageStyles);

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "vendor-preview-shell");

        // Each region gives the called builder its own sequence-number space, so helper methods
        // can restart at 0 without clashing with numbers used here.
        builder.OpenRegion(6);
        BuildHero(builder);
        builder.CloseRegion();

        builder.OpenRegion(7);
        BuildPreviewBody(builder);
        builder.CloseRegion();

        builder.CloseElement();

        // Both flags must hold. When the workspace turns the public form off, the modal stays
        // absent even after RequestSelectedBooth sets _showInquiryModal.
        if (_showInquiryModal && _enablePublicInquiryForm)
        {
            builder.OpenRegion(8);
            BuildInquiryModal(builder);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Builds the hero with a left column holding the title, subtitle, chips and stats, and a right
    /// column holding the market details card. The details card always renders, using fallback text
    /// for missing workspace fields.
    /// </summary>
    private void BuildHero(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vendor-preview-hero");
        builder.AddMarkupContent(2,
            "<div class=\"vendor-preview-kicker\"><i class=\"bi bi-shop-window\"></i>\n" +
            "<span>Vendor Booth Preview</span></div>");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "vendor-preview-hero-grid");

        builder.OpenElement(5, "div");
        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "vendor-preview-title");
        // Falls back to the generic heading while loading or when no workspace was found.
        builder.AddContent(8, _workspaceName ?? "Vendor Booth Preview");
        builder.CloseElement();
        builder.AddMarkupContent(9,
            "<div class=\"vendor-preview-subtitle\">Explore this market’s booth layout, review visible spaces, " +
            "and request information about an available booth that fits your business.</div>");

        // Chips and stats appear only after a load finished without error. This keeps the zero
        // counts from a reset state off the screen.
        if (!_loading && string.IsNullOrWhiteSpace(_error))
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "vendor-preview-chip-row");

            if (!string.IsNullOrWhiteSpace(_cityStateLine))
            {
                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "vendor-preview-chip");
                builder.AddMarkupContent(14, "<i class=\"bi bi-geo-alt\"></i>\n");
                builder.AddContent(15, _cityStateLine);
                builder.CloseElement();
            }

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "vendor-preview-chip");
            builder.AddMarkupContent(18, "<i class=\"bi bi-grid-3x3-gap\"></i>\n");
            // _mapItems and _locations are filled one-to-one, so this count equals the number of
            // detail cards as well.
            builder.AddContent(19, _mapItems.Count);
            builder.AddContent(20, " visible booth(s)");
            builder.CloseElement();

            builder.OpenElement(21, "span");
            builder.AddAttribute(22, "class", "vendor-preview-chip");
            builder.AddMarkupContent(23, "<i class=\"bi bi-check2-circle\"></i>\n");
            builder.AddContent(24, _availableCount);
            builder.AddContent(25, " available");
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "class", "vendor-preview-stat-grid vendor-preview-stat-grid-hero");
            // Each stat card opens its own region at 28, 29 and 30, so the helper's internal
            // numbers 0 to 10 are reused safely.
            BuildStatCard(builder, 28, "Visible Booths", _mapItems.Count.ToString(), "Shown on this public preview");
            BuildStatCard(builder, 29, "Available", _availableCount.ToString(), "Open to request now");
            // After a successful load this is "None" only when no locations were loaded, and in
            // that case the body shows the empty-state card.
            BuildStatCard(builder, 30, "Selected", _selectedLocation?.DisplayLabel ?? "None", "Current booth selection");
            builder.CloseElement();
        }

        // Closes the left hero column opened before the title. The details card that follows
        // becomes the second grid column.
        builder.CloseElement();

        builder.OpenElement(31, "div");
        builder.AddAttribute(32, "class", "vendor-preview-info-card vendor-preview-market-card");
        builder.AddMarkupContent(33,
            "<div class=\"vendor-preview-section-title\">Market Details</div>\n" +
            "<div class=\"vendor-preview-section-subtitle\">Basic public information about this marketplace.</div>");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "vendor-preview-info-grid mt-3");
        // The "vendor-preview" prefix expands to vendor-preview-item, -label and -value, which are
        // the class names styled in PageStyles.
        BuildDetailItem(builder, 36, "vendor-preview", "Market", _workspaceName ?? "—");
        BuildDetailItem(builder, 37, "vendor-preview", "Selected Booth", _selectedLocation?.DisplayLabel ?? "Choose an available booth");
        BuildDetailItem(builder, 38, "vendor-preview", "Address", _addressLine1 ?? "Address coming soon");
        BuildDetailItem(builder, 39, "vendor-preview", "City / State", _cityStateLine ?? "Location coming soon");
        builder.CloseElement();

        builder.AddMarkupContent(40,
            "<div class=\"vendor-preview-note mt-3\">Review the layout, click an available booth, " +
            "and then request more information below.</div>");
        builder.CloseElement();

        // Closes the hero grid and then the hero container, matching the two elements opened at
        // the top of this method.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The checks run in a fixed precedence: loading, then error, then no locations, then the full
    /// layout. Each earlier state returns before any later markup is built.
    /// </summary>
    private void BuildPreviewBody(RenderTreeBuilder builder)
    {
        if (_loading)
        {
            builder.AddMarkupContent(0,
                "<div class=\"vendor-preview-empty-card vendor-preview-loading-card\">" +
                "<div class=\"vendor-preview-loading-icon\"><i class=\"bi bi-shop-window\"></i></div>\n" +
                "<div class=\"vendor-preview-loading-title\">Loading booth preview</div>\n" +
                "<div class=\"vendor-preview-empty\">Dorderex is preparing this market’s booth layout.</div></div>");
            return;
        }

        if (!string.IsNullOrWhiteSpace(_error))
        {
            // The error is added as text content, so any markup characters in an exception message
            // show literally instead of being parsed.
            builder.OpenElement(1, "div");
            builder.AddAttribute(2, "class", "vendor-preview-empty-card");
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "vendor-preview-empty");
            builder.AddContent(5, _error);
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Only locations that are active and flagged ShowOnMap reach _mapItems, so a workspace
        // with none of these lands here.
        if (!_mapItems.Any())
        {
            builder.AddMarkupContent(6,
                "<div class=\"vendor-preview-empty-card\"><div class=\"vendor-preview-empty\">" +
                "No public booth locations are available to preview right now.</div></div>");
            return;
        }

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "vendor-preview-top-grid");

        builder.OpenRegion(9);
        BuildLayoutColumn(builder);
        builder.CloseRegion();

        builder.OpenRegion(10);
        BuildSideColumn(builder);
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the layout card: a static legend, the board component with the current selection, a
    /// request button whose state follows the selected card's status, and a closing note.
    /// </summary>
    private void BuildLayoutColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "vendor-preview-card vendor-preview-layout-card");
        builder.AddAttribute(3, "id", "layout");
        builder.AddMarkupContent(4,
            "<div class=\"vendor-preview-section-title\">Booth Layout Preview</div>\n" +
            "<div class=\"vendor-preview-section-subtitle\">Start here. Select a booth on the layout to review its details. " +
            "Only booths marked available should be requested.</div>\n" +
            "<div class=\"vendor-preview-legend-inline\">" +
            "<span class=\"vendor-preview-legend-chip\"><span class=\"vendor-preview-dot vendor-preview-dot-available\"></span>\nAvailable</span>\n" +
            "<span class=\"vendor-preview-legend-chip\"><span class=\"vendor-preview-dot vendor-preview-dot-reserved\"></span>\nReserved</span>\n" +
            "<span class=\"vendor-preview-legend-chip\"><span class=\"vendor-preview-dot vendor-preview-dot-occupied\"></span>\nOccupied</span>\n" +
            "<span class=\"vendor-preview-legend-chip\"><span class=\"vendor-preview-dot vendor-preview-dot-unavailable\"></span>\nUnavailable</span></div>");

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "vendor-preview-layout-wrap");
        // The board receives live references to the lists, fixed board dimensions, display
        // switches, and the selected id. It reports clicks back through SelectedLocationIdChanged.
        builder.OpenComponent<LocationMapBoard>(7);
        // The casts match the board's declared parameter types. The same list instances are
        // passed, and LoadAsync clears and refills them in place.
        builder.AddComponentParameter(8, "Items", (IReadOnlyList<LocationMapItem>)_mapItems);
        builder.AddComponentParameter(9, "Markers", (IReadOnlyList<LayoutMarker>)_layoutMarkers);
        builder.AddComponentParameter(10, "BoardWidth", 1600);
        builder.AddComponentParameter(11, "BoardHeight", 1000);
        builder.AddComponentParameter(12, "ShowLegend", true);
        builder.AddComponentParameter(13, "ShowVendorName", false);
        builder.AddComponentParameter(14, "ShowTypeLine", true);
        builder.AddComponentParameter(15, "SelectedLocationId", _selectedLocationId);
        // Creating the callback with this as the receiver makes the page re-render after
        // OnSelectedLocationChanged completes, so the side panel and buttons pick up the new card.
        builder.AddComponentParameter(16, "SelectedLocationIdChanged",
            EventCallback.Factory.Create<int>(this, OnSelectedLocationChanged));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(17, "div");
        builder.AddAttribute(18, "class", "vendor-preview-layout-actions");

        // There are three states: no card gives a disabled prompt, an Available card gives the
        // active request button, and any other status gives a disabled notice. Only the Available
        // branch has an onclick handler.
        if (_selectedLocation is null)
        {
            builder.AddMarkupContent(19,
                "<button type=\"button\" class=\"vendor-preview-btn-disabled\"><i class=\"bi bi-hand-index-thumb\"></i>\n" +
                "<span>Select an available booth first</span></button>");
        }
        else if (_selectedLocation.NormalizedStatus == BoothStatus.Available)
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "vendor-preview-btn-primary");
            // RequestSelectedBooth repeats the null and status checks, so the handler does not
            // rely on this branch having been taken.
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestSelectedBooth));
            builder.AddMarkupContent(24, "<i class=\"bi bi-send\"></i>\n");
            builder.OpenElement(25, "span");
            builder.AddContent(26, "Request ");
            builder.AddContent(27, _selectedLocation.DisplayLabel);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(28,
                "<button type=\"button\" class=\"vendor-preview-btn-disabled\"><i class=\"bi bi-lock\"></i>\n" +
                "<span>Only available booths can be requested</span></button>");
        }

        builder.CloseElement();

        builder.AddMarkupContent(29,
            "<div class=\"vendor-preview-layout-note\">Only active locations marked to appear on the public preview are shown here. " +
            "For the best experience, click an available booth first, then submit your request.</div>");

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the right column: the selected-booth details card, then a call-to-action card with
    /// fixed instructions, optional email and phone links, and optional market instructions.
    /// </summary>
    private void BuildSideColumn(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "vendor-preview-selected-card vendor-preview-selected-side-card");
        builder.AddMarkupContent(3,
            "<div class=\"vendor-preview-section-title\">Selected Booth Details</div>\n" +
            "<div class=\"vendor-preview-section-subtitle\">Review the current booth selection before requesting it.</div>");

        if (_selectedLocation is null)
        {
            builder.AddMarkupContent(4,
                "<div class=\"vendor-preview-empty mt-3\">Select an available booth on the layout to view details.</div>");
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "vendor-preview-selected-grid mt-3 vendor-preview-selected-grid-side");
            // The "vendor-preview-selected" prefix selects the -item, -label and -value classes of
            // the side panel. The display properties already replace missing values with a dash.
            BuildDetailItem(builder, 7, "vendor-preview-selected", "Booth", _selectedLocation.DisplayLabel);
            BuildDetailItem(builder, 8, "vendor-preview-selected", "Code", _selectedLocation.LocationCode);
            BuildDetailItem(builder, 9, "vendor-preview-selected", "Type", _selectedLocation.TypeDisplay);
            BuildDetailItem(builder, 10, "vendor-preview-selected", "Tier", _selectedLocation.PricingTierDisplay);
            BuildDetailItem(builder, 11, "vendor-preview-selected", "Size", _selectedLocation.SizeDisplay);
            BuildDetailItem(builder, 12, "vendor-preview-selected", "Square Feet", _selectedLocation.SquareFeetDisplay);

            // Status is built inline rather than through BuildDetailItem because its value needs a
            // span carrying the status-specific CSS classes.
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "vendor-preview-selected-item");
            builder.AddMarkupContent(15, "<div class=\"vendor-preview-selected-label\">Status</div>\n");
            builder.OpenElement(16, "div");
            builder.AddAttribute(17, "class", "vendor-preview-selected-value");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", _selectedLocation.StatusCssClass);
            builder.AddContent(20, _selectedLocation.StatusDisplay);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            BuildDetailItem(builder, 21, "vendor-preview-selected", "Best Next Step", _selectedLocation.NextStepText);
            builder.CloseElement();

            // Notes come from the location record and are added as text, so they are HTML-encoded.
            if (!string.IsNullOrWhiteSpace(_selectedLocation.Notes))
            {
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "vendor-preview-note mt-3");
                builder.AddContent(24, _selectedLocation.Notes);
                builder.CloseElement();
            }
        }

        builder.CloseElement();

        builder.OpenElement(25, "div");
        builder.AddAttribute(26, "class", "vendor-preview-cta-card");
        builder.AddMarkupContent(27,
            "<div class=\"vendor-preview-cta-title\">Interested in becoming a vendor?</div>\n" +
            "<div class=\"vendor-preview-cta-sub\">Start with the booth layout, click the area you are interested in, " +
            "and review the booth details here on the right before sending a request.</div>\n" +
            "<div class=\"vendor-preview-instruction-list\">" +
            "<div class=\"vendor-preview-instruction\"><div class=\"vendor-preview-instruction-ico\"><i class=\"bi bi-1-circle\"></i></div>\n" +
            "<div class=\"vendor-preview-instruction-text\">Select the booth area you want to learn more about from the layout.</div></div>\n" +
            "<div class=\"vendor-preview-instruction\"><div class=\"vendor-preview-instruction-ico\"><i class=\"bi bi-2-circle\"></i></div>\n" +
            "<div class=\"vendor-preview-instruction-text\">Review the booth’s status, size, and tier in the selected booth details panel.</div></div>\n" +
            "<div class=\"vendor-preview-instruction\"><div class=\"vendor-preview-instruction-ico\"><i class=\"bi bi-3-circle\"></i></div>\n" +
            "<div class=\"vendor-preview-instruction-text\">Only booths marked <strong style=\"color:#dcffe7;\">Available</strong> can be requested from this page.</div></div>\n" +
            "<div class=\"vendor-preview-instruction\"><div class=\"vendor-preview-instruction-ico\"><i class=\"bi bi-4-circle\"></i></div>\n" +
            "<div class=\"vendor-preview-instruction-text\">Use the request button after selecting an available booth.</div></div></div>");

        builder.OpenElement(28, "div");
        builder.AddAttribute(29, "class", "vendor-preview-contact-actions");

        if (!string.IsNullOrWhiteSpace(_publicInquiryEmail))
        {
            builder.OpenElement(30, "a");
            builder.AddAttribute(31, "class", "vendor-preview-btn-primary");
            // Only the subject is percent-encoded. For booth "A1" in "Harbor Market", spaces
            // become %20 in "Vendor inquiry for Harbor Market - Booth A1".
            builder.AddAttribute(32, "href", "mailto:" + _publicInquiryEmail + "?subject=" + Uri.EscapeDataString(BuildEmailSubject()));
            builder.AddMarkupContent(33, "<i class=\"bi bi-envelope\"></i>\n<span>Email Market</span>");
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_publicInquiryPhone))
        {
            builder.OpenElement(34, "a");
            builder.AddAttribute(35, "class", "vendor-preview-btn-secondary");
            // The stored phone keeps only digits and plus signs in the link, so "(555) 123-4567"
            // becomes "tel:5551234567".
            builder.AddAttribute(36, "href", "tel:" + SanitizePhoneForTel(_publicInquiryPhone));
            builder.AddMarkupContent(37, "<i class=\"bi bi-telephone\"></i>\n<span>Call Market</span>");
            builder.CloseElement();
        }

        builder.CloseElement();

        // Market instructions are shown as plain text below the contact links only when present.
        if (!string.IsNullOrWhiteSpace(_publicInquiryInstructions))
        {
            builder.OpenElement(38, "div");
            builder.AddAttribute(39, "class", "vendor-preview-note mt-3");
            builder.AddContent(40, _publicInquiryInstructions);
            builder.CloseElement();
        }

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Builds the modal: a header with a close button, success and error banners, then an EditForm
    /// bound to _inquiryModel. Clicking the backdrop does nothing, because only the buttons close
    /// the dialog.
    /// </summary>
    private void BuildInquiryModal(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vendor-modal-backdrop");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "vendor-modal-card");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "vendor-modal-header");
        builder.AddMarkupContent(6,
            "<div><div class=\"vendor-modal-title\">Request Booth Information</div>\n" +
            "<div class=\"vendor-modal-subtitle\">Send your information to this market. " +
            "Your selected booth will be attached automatically.</div></div>");
        builder.OpenElement(7, "button");
        builder.AddAttribute(8, "type", "button");
        builder.AddAttribute(9, "class", "vendor-modal-close");
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseInquiryModal));
        // A false value drops the disabled attribute entirely, so the close button is active
        // whenever no save is running.
        builder.AddAttribute(11, "disabled", _submittingInquiry);
        builder.AddMarkupContent(12, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "vendor-modal-body");

        if (!string.IsNullOrWhiteSpace(_formSuccess))
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "vendor-form-success");
            builder.AddContent(17, _formSuccess);
            builder.CloseElement();
        }

        if (!string.IsNullOrWhiteSpace(_formError))
        {
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "vendor-form-error");
            builder.AddContent(20, _formError);
            builder.CloseElement();
        }

        builder.OpenComponent<EditForm>(21);
        builder.AddComponentParameter(22, "Model", _inquiryModel);
        // EditForm calls SubmitInquiryAsync only after the DataAnnotationsValidator inside the
        // form finds no errors on the model.
        builder.AddComponentParameter(23, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, SubmitInquiryAsync));
        // The fragment ignores its context and returns BuildInquiryForm as the content. Because
        // that content renders inside EditForm, the input components receive the cascaded
        // EditContext they need.
        builder.AddComponentParameter(24, "ChildContent", (RenderFragment<EditContext>)(context => BuildInquiryForm));
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the form content inside EditForm. It has a validator, two read-only rows, five bound
    /// inputs, a hidden extra input, the submit and cancel buttons, and a hint.
    /// </summary>
    private void BuildInquiryForm(RenderTreeBuilder builder)
    {
        // This must sit inside the EditForm. It attaches data-annotation rules from
        // BoothInquiryInput to the form's EditContext, which is why OnValidSubmit can be blocked
        // by them.
        builder.OpenComponent<DataAnnotationsValidator>(0);
        builder.CloseComponent();

        builder.OpenElement(1, "div");
        builder.AddAttribute(2, "class", "vendor-form-grid");

        // These rows only display values. The booth actually stored comes from _selectedLocation
        // at submit time, not from this input.
        BuildReadOnlyField(builder, 3, "Selected Booth", _selectedLocation?.DisplayLabel ?? "No booth selected yet");
        BuildReadOnlyField(builder, 4, "Market", _workspaceName ?? "");

        // Name and Email setters turn null into "" so the non-nullable model strings stay
        // non-null. The optional fields accept null as-is.
        BuildInputField(builder, 5, "Your Name", "vendor-form-group", false,
            _inquiryModel.Name, value => { _inquiryModel.Name = value ?? ""; }, () => _inquiryModel.Name);
        BuildInputField(builder, 6, "Email", "vendor-form-group", false,
            _inquiryModel.Email, value => { _inquiryModel.Email = value ?? ""; }, () => _inquiryModel.Email);
        BuildInputField(builder, 7, "Phone", "vendor-form-group", false,
            _inquiryModel.Phone, value => { _inquiryModel.Phone = value; }, () => _inquiryModel.Phone);
        BuildInputField(builder, 8, "Business Name", "vendor-form-group", false,
            _inquiryModel.BusinessName, value => { _inquiryModel.BusinessName = value; }, () => _inquiryModel.BusinessName);
        BuildInputField(builder, 9, "Message", "vendor-form-group vendor-form-group-full", true,
            _inquiryModel.Message, value => { _inquiryModel.Message = value; }, () => _inquiryModel.Message);

        // This block holds an input bound to Website, moved off-screen by vendor-hidden-trap and
        // removed from tab order. SubmitInquiryAsync treats any text in it as a signal to skip
        // saving.
        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "vendor-hidden-trap");
        builder.AddMarkupContent(12, "<label>Leave this blank</label>\n");
        builder.OpenComponent<InputText>(13);
        // Parameters that InputText does not declare, such as class, tabindex and autocomplete,
        // are collected as extra attributes and passed to the rendered input element.
        builder.AddComponentParameter(14, "class", "vendor-form-input");
        builder.AddComponentParameter(15, "tabindex", "-1");
        builder.AddComponentParameter(16, "autocomplete", "off");
        builder.AddComponentParameter(17, "Value", _inquiryModel.Website);
        builder.AddComponentParameter(18, "ValueChanged",
            EventCallback.Factory.Create<string?>(this, value => { _inquiryModel.Website = value; }));
        builder.AddComponentParameter(19, "ValueExpression", (Expression<Func<string?>>)(() => _inquiryModel.Website));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "vendor-form-actions");

        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "type", "submit");
        builder.AddAttribute(24, "class", "vendor-preview-btn-primary");
        // Submit is disabled during a save or when the current card is not Available.
        // SubmitInquiryAsync checks CanRequestSelectedBooth again anyway.
        builder.AddAttribute(25, "disabled", _submittingInquiry || !CanRequestSelectedBooth);
        builder.AddMarkupContent(26, "<i class=\"bi bi-send\"></i>\n");
        builder.OpenElement(27, "span");
        builder.AddContent(28, _submittingInquiry ? "Sending..." : "Send Inquiry");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "vendor-preview-btn-secondary");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseInquiryModal));
        builder.AddAttribute(33, "disabled", _submittingInquiry);
        builder.AddMarkupContent(34, "<i class=\"bi bi-x-circle\"></i>\n<span>Cancel</span>");
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(35,
            "<div class=\"vendor-form-hint\">Select an available booth first. Reserved, occupied, and unavailable booths " +
            "should not be requested from this page.</div>");
    }

    /// <summary>
    /// Wraps one stat card in a region at the caller's sequence, so every card can use the same
    /// internal numbers 0 to 10.
    /// </summary>
    private static void BuildStatCard(RenderTreeBuilder builder, int sequence, string label, string value, string help)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vendor-preview-stat-card");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "vendor-preview-stat-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "vendor-preview-stat-value");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "vendor-preview-stat-help");
        builder.AddContent(10, help);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a label and value pair. classPrefix + "-item", "-label" and "-value" must name
    /// classes in PageStyles for the pair to be styled.
    /// </summary>
    private static void BuildDetailItem(RenderTreeBuilder builder, int sequence, string classPrefix, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", classPrefix + "-item");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", classPrefix + "-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", classPrefix + "-value");
        builder.AddContent(7, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a disabled, unbound input that just shows a value. Adding "disabled" without a value
    /// produces the bare boolean attribute.
    /// </summary>
    private static void BuildReadOnlyField(RenderTreeBuilder builder, int sequence, string label, string value)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "vendor-form-group");
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "vendor-form-label");
        builder.AddContent(4, label);
        builder.CloseElement();
        builder.OpenElement(5, "input");
        builder.AddAttribute(6, "class", "vendor-form-input");
        builder.AddAttribute(7, "value", value);
        builder.AddAttribute(8, "disabled");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a labelled, bound input with its validation message. The setter and expression let
    /// one helper serve every model property.
    /// </summary>
    private void BuildInputField(
        RenderTreeBuilder builder,
        int sequence,
        string label,
        string groupClass,
        bool multiline,
        string? value,
        Action<string?> setValue,
        Expression<Func<string?>> valueExpression)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", groupClass);
        builder.OpenElement(2, "label");
        builder.AddAttribute(3, "class", "vendor-form-label");
        builder.AddContent(4, label);
        builder.CloseElement();

        // The two component types use different sequence numbers, 5 and 7. If the multiline choice
        // changed for the same call site, the diff would replace the component instead of reusing
        // it.
        if (multiline)
        {
            builder.OpenComponent<InputTextArea>(5);
            builder.AddComponentParameter(6, "class", "vendor-form-textarea");
        }
        else
        {
            builder.OpenComponent<InputText>(7);
            builder.AddComponentParameter(8, "class", "vendor-form-input");
        }

        builder.AddComponentParameter(9, "Value", value);
        builder.AddComponentParameter(10, "ValueChanged", EventCallback.Factory.Create<string?>(this, setValue));
        // InputText and InputTextArea throw when rendered inside an EditForm without
        // ValueExpression. The expression also identifies the field that validation errors are
        // attached to.
        builder.AddComponentParameter(11, "ValueExpression", valueExpression);
        builder.CloseComponent();

        builder.OpenComponent<ValidationMessage<string?>>(12);
        // Passing the same expression as For makes this message show exactly the errors the
        // validator recorded for that input's field.
        builder.AddComponentParameter(13, "For", valueExpression);
        builder.AddAttribute(14, "class", "vendor-form-validation");
        builder.CloseComponent();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// True only for a non-null card whose normalized status is Available. This gates both the
    /// submit button and SubmitInquiryAsync.
    /// </summary>
    private bool CanRequestSelectedBooth =>
        _selectedLocation is not null &&
        _selectedLocation.NormalizedStatus == BoothStatus.Available;

    /// <summary>
    /// Clears both banners, then refuses with an error message when no card is selected or the card
    /// is not Available. Otherwise it opens the modal.
    /// </summary>
    private void RequestSelectedBooth()
    {
        _formSuccess = null;
        _formError = null;

        if (_selectedLocation is null)
        {
            _formError = "Select an available booth first, then request it.";
            return;
        }

        if (_selectedLocation.NormalizedStatus != BoothStatus.Available)
        {
            _formError = "Only booths marked available can be requested from this page.";
            return;
        }

        if (string.IsNullOrWhiteSpace(_inquiryModel.Message))
        {
            _inquiryModel.Message =
                $"Hello, I’m interested in booth {_selectedLocation.DisplayLabel} " +
                $"({_selectedLocation.LocationCode}). Please send me more information about availability, pricing, and rental terms.";
        }

        // Setting this flag only opens the modal in practice when the workspace also enables the
        // public form, as checked in BuildRenderTree.
        _showInquiryModal = true;
    }

    /// <summary>
    /// Runs the same checks and pre-fill as RequestSelectedBooth.
    /// </summary>
    private void OpenInquiryModal()
    {
        RequestSelectedBooth();
    }

    /// <summary>
    /// Does nothing while a save is in progress, so the in-flight request keeps its dialog. Typed
    /// inputs and any success banner are left in place.
    /// </summary>
    private void CloseInquiryModal()
    {
        if (_submittingInquiry)
            return;

        _showInquiryModal = false;
        _formError = null;
    }

    /// <summary>
    /// Swaps in a fresh model, then pre-fills the default message for the current card. After a
    /// save, the form is empty apart from that message.
    /// </summary>
    private void ResetInquiryForm()
    {
        _inquiryModel = new BoothInquiryInput();
        _requestFormAnchorMessage = null;

        if (_selectedLocation is not null)
        {
            _inquiryModel.Message =
                $"Hello, I’m interested in booth {_selectedLocation.DisplayLabel} " +
                $"({_selectedLocation.LocationCode}). Please send me more information about availability, pricing, and rental terms.";
        }
    }

    /// <summary>
    /// Runs on first render and again whenever parameters change, so every slug change fully
    /// reloads the page state.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await LoadAsync();
    }

    /// <summary>
    /// Resets every field, then resolves the workspace and fills the lists. Early returns inside
    /// try still pass through finally, so _loading always ends false, even when an error is set.
    /// </summary>
    private async Task LoadAsync()
    {
        _loading = true;
        _error = null;
        _formSuccess = null;
        _formError = null;
        _requestFormAnchorMessage = null;

        _workspaceId = Guid.Empty;
        _workspaceName = null;
        _addressLine1 = null;
        _city = null;
        _state = null;
        _postalCode = null;
        _cityStateLine = null;
        _publicInquiryEmail = null;
        _publicInquiryPhone = null;
        _publicInquiryInstructions = null;
        _enablePublicInquiryForm = true;

        _availableCount = 0;
        _mapItems.Clear();
        _locations.Clear();
        _layoutMarkers.Clear();
        _selectedLocationId = null;
        _selectedLocation = null;
        // Replacing the model here discards any inquiry text when parameters are set again.
        _inquiryModel = new BoothInquiryInput();

        try
        {
            // Example: a Slug of " Harbor-Market " becomes "harbor-market". A null or all-space
            // slug stops with an error before any database work.
            var slug = (Slug ?? "").Trim().ToLowerInvariant();
            if (string.IsNullOrWhiteSpace(slug))
            {
                _error = "A market slug is required.";
                return;
            }

            await using var db = await DbFactory.CreateDbContextAsync();

            // Both sides are lowercased, so the match ignores case in the stored slug. Workspaces
            // without a public slug are skipped.
            var workspace = await db.Workspaces
                .AsNoTracking()
                .FirstOrDefaultAsync(x =>
                    x.PublicSlug != null &&
                    x.PublicSlug.ToLower() == slug);

            if (workspace is null)
            {
                _error = "That vendor booth preview was not found.";
                return;
            }

            _workspaceId = workspace.Id;
            _workspaceName = workspace.Name;
            _addressLine1 = workspace.AddressLine1;
            _city = workspace.City;
            _state = workspace.State;
            _postalCode = workspace.PostalCode;
            _publicInquiryEmail = workspace.PublicInquiryEmail;
            _publicInquiryPhone = workspace.PublicInquiryPhone ?? workspace.Phone;
            _publicInquiryInstructions = workspace.PublicInquiryInstructions;
            _enablePublicInquiryForm = workspace.EnablePublicInquiryForm;

            // City and state are joined with ", " after dropping blank ones, and the postal code
            // is appended after a space. Example: a blank city, a state of "OR" and postal "97201"
            // give "OR 97201". All three blank give "United States".
            var cityState = string.Join(", ", new[] { _city, _state }.Where(x => !string.IsNullOrWhiteSpace(x)));
            _cityStateLine = string.IsNullOrWhiteSpace(_postalCode)
                ? (string.IsNullOrWhiteSpace(cityState) ? "United States" : cityState)
                : (string.IsNullOrWhiteSpace(cityState) ? "United States" : cityState) + " " + _postalCode;

            // An assignment counts when it has no end or ends after the current UTC time.
            // Future-dated starts are not filtered, so they count too. Distinct removes repeated
            // location ids.
            var assignedIds = await db.VendorLocationAssignments
                .AsNoTracking()
                .Where(x => x.WorkspaceId == workspace.Id && (x.EndUtc == null || x.EndUtc > DateTime.UtcNow))
                .Select(x => x.LocationId)
                .Distinct()
                .ToListAsync();

            // The set gives constant-time membership checks in the per-location loop below.
            var assignedLocationIdSet = assignedIds.ToHashSet();

            // Since only active locations are loaded, every l.IsActive below is true. Sort order
            // comes first, with the location code breaking ties.
            var locations = await db.Locations
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == workspace.Id &&
                    x.IsActive &&
                    x.ShowOnMap)
                .OrderBy(x => x.SortOrder)
                .ThenBy(x => x.LocationCode)
                .ToListAsync();

            var layoutMarkers = await db.LayoutMarkers
                .AsNoTracking()
                .Where(x =>
                    x.WorkspaceId == workspace.Id &&
                    x.IsActive)
                .OrderBy(x => x.MarkerType)
                .ThenBy(x => x.Label)
                .ToListAsync();

            _layoutMarkers.AddRange(layoutMarkers);

            // One map item and one card are added per location. Both lists keep this query order,
            // which the default selection later depends on.
            foreach (var l in locations)
            {
                // A non-blank layout label is preferred over the location code. The board and the
                // panel both show this label, while the card keeps the raw code separately.
                var display = !string.IsNullOrWhiteSpace(l.LayoutLabel)
                    ? l.LayoutLabel!
                    : l.LocationCode;

                var assigned = assignedLocationIdSet.Contains(l.Id);

                // A current assignment overrides whatever the stored layout status says. Example:
                // an assigned location with status "available" is still shown as Occupied.
                var normalizedStatus = assigned
                    ? BoothStatus.Occupied
                    : NormalizeStatus(l.LayoutStatus, l.IsActive);

                // The map item's LocationCode field receives the display label, not the raw code.
                _mapItems.Add(new LocationMapItem
                {
                    Id = l.Id,
                    LocationCode = display,
                    Type = l.Type,
                    PricingTier = l.PricingTier,
                    WidthFeet = l.WidthFeet,
                    DepthFeet = l.DepthFeet,
                    LayoutX = l.LayoutX,
                    LayoutY = l.LayoutY,
                    IsActive = l.IsActive,
                    IsAssignedToCurrentVendor = assigned,
                    VendorDisplayName = assigned ? "Selected" : null
                });

                // For assigned locations LayoutStatus is rewritten to "Occupied", so the card's
                // raw and normalized statuses agree.
                _locations.Add(new PublicLocationCard
                {
                    LocationId = l.Id,
                    LocationCode = l.LocationCode,
                    DisplayLabel = display,
                    Type = l.Type,
                    PricingTier = l.PricingTier,
                    WidthFeet = l.WidthFeet,
                    DepthFeet = l.DepthFeet,
                    Notes = l.Notes,
                    IsActive = l.IsActive,
                    LayoutStatus = assigned ? "Occupied" : l.LayoutStatus,
                    NormalizedStatus = normalizedStatus
                });
            }

            _availableCount = _locations.Count(x => x.NormalizedStatus == BoothStatus.Available);

            // The first Available card in sort order is selected by default. If none are
            // Available, the first card overall is used. Example: [B1 Occupied, B2 Reserved, B3
            // Available] selects B3.
            _selectedLocation =
                _locations.FirstOrDefault(x => x.NormalizedStatus == BoothStatus.Available) ??
                _locations.FirstOrDefault();

            // Null only when no locations were loaded, which matches the empty-state body.
            _selectedLocationId = _selectedLocation?.LocationId;
        }
        catch (Exception ex)
        {
            // Any failure after the reset leaves partially filled lists, but the error branch of
            // BuildPreviewBody hides them.
            _error = "Unable to load vendor booth preview. " + ex.Message;
        }
        finally
        {
            _loading = false;
        }
    }

    /// <summary>
    /// Takes the id reported by the board. An id with no matching card leaves the id set but the
    /// card null, which falls back to the "select a booth" states.
    /// </summary>
    private Task OnSelectedLocationChanged(int locationId)
    {
        _selectedLocationId = locationId;
        _selectedLocation = _locations.FirstOrDefault(x => x.LocationId == locationId);

        // Only clear stale messages here so the user does not lose
        // their inputs when browsing booths or reopening the dialog.
        _formSuccess = null;
        _formError = null;
        _requestFormAnchorMessage = null;

        return Task.CompletedTask;
    }

    /// <summary>
    /// Runs after data-annotation validation passes. It checks the workspace and the selected
    /// booth, filters submissions whose hidden field has text, then inserts one PublicBoothInquiry
    /// row.
    /// </summary>
    private async Task SubmitInquiryAsync()
    {
        _formSuccess = null;
        _formError = null;

        if (_workspaceId == Guid.Empty)
        {
            _formError = "This market could not be resolved.";
            return;
        }

        if (!CanRequestSelectedBooth)
        {
            _formError = "Select an available booth before sending an inquiry.";
            return;
        }

        // When the hidden Website field has any text, the user sees the normal success wording,
        // the form resets and the modal closes, but no row is written.
        if (!string.IsNullOrWhiteSpace(_inquiryModel.Website))
        {
            _formSuccess = "Thanks. Your inquiry has been received.";
            ResetInquiryForm();
            _showInquiryModal = false;
            return;
        }

        try
        {
            // Set before the first await, so the render that happens while the save is pending
            // shows "Sending..." with the buttons disabled.
            _submittingInquiry = true;

            await using var db = await DbFactory.CreateDbContextAsync();

            // Text fields are trimmed, and blank optional fields are stored as null. Market and
            // booth names are copied as snapshots at submit time. Every new row starts with Status
            // "New" and a UTC timestamp.
            var entity = new PublicBoothInquiry
            {
                WorkspaceId = _workspaceId,
                LocationId = _selectedLocation?.LocationId,
                MarketNameSnapshot = _workspaceName ?? "",
                BoothLabelSnapshot = _selectedLocation?.DisplayLabel ?? "",
                Name = (_inquiryModel.Name ?? "").Trim(),
                Email = (_inquiryModel.Email ?? "").Trim(),
                Phone = string.IsNullOrWhiteSpace(_inquiryModel.Phone) ? null : _inquiryModel.Phone.Trim(),
                BusinessName = string.IsNullOrWhiteSpace(_inquiryModel.BusinessName) ? null : _inquiryModel.BusinessName.Trim(),
                Message = BuildStoredMessage(),
                Status = "New",
                CreatedUtc = DateTime.UtcNow
            };

            db.PublicBoothInquiries.Add(entity);
            // Insert and save happen on a fresh context. If saving throws, the catch below sets
            // the error and the typed form is kept.
            await db.SaveChangesAsync();

            _formSuccess =
                _selectedLocation is null
                    ? "Thanks. Your inquiry was sent to this market."
                    : $"Thanks. Your inquiry for booth {_selectedLocation.DisplayLabel} was sent to this market.";

            // On a saved inquiry the modal stays open, so the success banner shows inside it above
            // a reset form.
            ResetInquiryForm();
        }
        catch (Exception ex)
        {
            // The exception text is appended to the visitor-facing error. The form contents are
            // left intact for another try.
            _formError = "Unable to send your inquiry right now. " + ex.Message;
        }
        finally
        {
            // Cleared in finally, so the buttons come back after both success and failure.
            _submittingInquiry = false;
        }
    }

    /// <summary>
    /// Prefixes the visitor's text with three booth lines. For booth "A1", code "X-01", status
    /// Available and message "Hi", it returns the three lines, one blank line, then "Hi". With an
    /// empty message, Trim drops the trailing newline.
    /// </summary>
    private string BuildStoredMessage()
    {
        var baseMessage = (_inquiryModel.Message ?? "").Trim();

        if (_selectedLocation is null)
            return baseMessage;

        var selectedInfo =
            $"Requested Booth: {_selectedLocation.DisplayLabel}{Environment.NewLine}" +
            $"Booth Code: {_selectedLocation.LocationCode}{Environment.NewLine}" +
            $"Booth Status: {_selectedLocation.StatusDisplay}{Environment.NewLine}";

        if (!string.IsNullOrWhiteSpace(baseMessage))
            return selectedInfo + Environment.NewLine + baseMessage;

        return selectedInfo.Trim();
    }

    /// <summary>
    /// The subject includes the booth label whenever a card is selected, whatever its status. A
    /// null market name leaves the name slot empty.
    /// </summary>
    private string BuildEmailSubject()
    {
        if (_selectedLocation is not null)
            return $"Vendor inquiry for {_workspaceName} - Booth {_selectedLocation.DisplayLabel}";

        return $"Vendor inquiry for {_workspaceName}";
    }

    /// <summary>
    /// Keeps only digits and '+'. For example, "+1 555.123.4567" becomes "+15551234567". A blank
    /// input returns an empty string.
    /// </summary>
    private static string SanitizePhoneForTel(string phone)
    {
        if (string.IsNullOrWhiteSpace(phone))
            return "";

        return new string(phone.Where(c => char.IsDigit(c) || c == '+').ToArray());
    }

    /// <summary>
    /// Matches the trimmed, lowercased status against fixed words. " Rented " becomes Occupied and
    /// "pending" becomes Reserved. Null or blank depends on isActive, and any other word, such as
    /// "closed", becomes Unavailable.
    /// </summary>
    private static BoothStatus NormalizeStatus(string? layoutStatus, bool isActive)
    {
        var value = (layoutStatus ?? "").Trim().ToLowerInvariant();

        return value switch
        {
            "available" => BoothStatus.Available,
            "open" => BoothStatus.Available,
            "vacant" => BoothStatus.Available,

            "occupied" => BoothStatus.Occupied,
            "rented" => BoothStatus.Occupied,
            "leased" => BoothStatus.Occupied,

            "reserved" => BoothStatus.Reserved,
            "pending" => BoothStatus.Reserved,

            "" => isActive ? BoothStatus.Available : BoothStatus.Unavailable,

            _ => BoothStatus.Unavailable
        };
    }

    /// <summary>
    /// Values are only compared for equality or matched in switches, so the numeric values play no
    /// part in the shown logic.
    /// </summary>
    private enum BoothStatus
    {
        Available = 0,
        Reserved = 1,
        Occupied = 2,
        Unavailable = 3
    }

    /// <summary>
    /// A view model for one booth in the detail panel. The display properties turn missing data
    /// into a dash and map NormalizedStatus to the label, CSS classes and guidance text.
    /// </summary>
    private sealed class PublicLocationCard
    {
        public int LocationId { get; set; }
        public string LocationCode { get; set; } = "";
        public string DisplayLabel { get; set; } = "";
        public string? Type { get; set; }
        public string? PricingTier { get; set; }
        public decimal? WidthFeet { get; set; }
        public decimal? DepthFeet { get; set; }
        public string? Notes { get; set; }
        public bool IsActive { get; set; }
        public string? LayoutStatus { get; set; }
        public BoothStatus NormalizedStatus { get; set; }

        /// <summary>
        /// Null unless both sides are known. Example: 10.5 by 8 gives 84, and 10.333 by 3 gives
        /// 30.999, which rounds to 31.00 and displays as "31".
        /// </summary>
        public decimal? SquareFeet =>
            WidthFeet is null || DepthFeet is null ? null : Math.Round(WidthFeet.Value * DepthFeet.Value, 2);

        public string TypeDisplay => string.IsNullOrWhiteSpace(Type) ? "—" : Type!;
        public string PricingTierDisplay => string.IsNullOrWhiteSpace(PricingTier) ? "—" : PricingTier!;
        /// <summary>
        /// The "0.##" format drops trailing zeros, so 10.50 by 8.00 shows as "10.5 × 8".
        /// </summary>
        public string SizeDisplay =>
            WidthFeet is null || DepthFeet is null ? "—" : $"{WidthFeet.Value:0.##} × {DepthFeet.Value:0.##}";
        public string SquareFeetDisplay => SquareFeet is null ? "—" : $"{SquareFeet.Value:0.##}";

        /// <summary>
        /// Every status other than Available, Reserved and Occupied falls to "Unavailable",
        /// matching NormalizeStatus's catch-all.
        /// </summary>
        public string StatusDisplay => NormalizedStatus switch
        {
            BoothStatus.Available => "Available",
            BoothStatus.Reserved => "Reserved",
            BoothStatus.Occupied => "Occupied",
            _ => "Unavailable"
        };

        /// <summary>
        /// Each result pairs the base vendor-status class with a status-specific class defined in
        /// PageStyles.
        /// </summary>
        public string StatusCssClass => NormalizedStatus switch
        {
            BoothStatus.Available => "vendor-status vendor-status-available",
            BoothStatus.Reserved => "vendor-status vendor-status-reserved",
            BoothStatus.Occupied => "vendor-status vendor-status-occupied",
            _ => "vendor-status vendor-status-unavailable"
        };

        /// <summary>
        /// Only the Available text invites a request, which matches CanRequestSelectedBooth.
        /// </summary>
        public string NextStepText => NormalizedStatus switch
        {
            BoothStatus.Available => "This booth can be requested from this page.",
            BoothStatus.Reserved => "This booth is reserved. Ask the market whether it may reopen.",
            BoothStatus.Occupied => "This booth is occupied. Ask about similar open booths or future availability.",
            _ => "This booth cannot currently be requested from this page."
        };
    }

    /// <summary>
    /// The form model checked by DataAnnotationsValidator. Name and Email are required, and every
    /// visible field has a length cap. Website carries no rules and is never stored.
    /// </summary>
    private sealed class BoothInquiryInput
    {
        /// <summary>
        /// Required rejects an empty string, so the "" default fails until a name is typed. Names
        /// are limited to 120 characters.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.MaxLength(120)]
        public string Name { get; set; } = "";

        /// <summary>
        /// Email must be present, parse as an address, and fit in 160 characters before
        /// OnValidSubmit fires.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DataAnnotations.EmailAddress]
        [System.ComponentModel.DataAnnotations.MaxLength(160)]
        public string Email { get; set; } = "";

        [System.ComponentModel.DataAnnotations.MaxLength(40)]
        public string? Phone { get; set; }

        [System.ComponentModel.DataAnnotations.MaxLength(120)]
        public string? BusinessName { get; set; }

        /// <summary>
        /// The 2000-character cap applies to the typed text only. BuildStoredMessage adds the booth
        /// lines after validation, so the stored message can be longer.
        /// </summary>
        [System.ComponentModel.DataAnnotations.MaxLength(2000)]
        public string? Message { get; set; }

        /// <summary>
        /// Bound only to the off-screen input. Any non-blank value sends SubmitInquiryAsync down
        /// the no-save branch.
        /// </summary>
        public string? Website { get; set; }
    }
}
