using Microsoft.AspNetCore.Components;

namespace Dorderex.UI.Pages.Marketing.Industries.Articles
{
    public partial class ConsignmentStorePos
    {
    }
}
