// Stand-in for the maker's entity library (namespaces that src/ imports without using a type of them): written from the callers in src/.

namespace Dalsalix.Arc.Core
{
    public static class NamespaceMarker
    {
    }
}

namespace Dalsalix.Ecap.Campaign.Service.Entity.Tptm
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.IdentityModels
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.SecondaryEntities.Arc
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCampaign
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Billing
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Campaign
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.EmailAudit
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Iam
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.LMS
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.NotificationService
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.SiFlow
{
    public static class NamespaceMarker
    {
    }
}

namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Uam
{
    public static class NamespaceMarker
    {
    }
}
