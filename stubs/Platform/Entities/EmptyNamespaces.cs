// Stand-in for the maker's entity library (namespaces that src/ imports without using a type of them): written from the callers in src/.

namespace Dalsalix.Arc.Core { internal static class NamespaceMarker { } }
namespace Dalsalix.Ecap.Campaign.Service.Entity.Tptm { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.IdentityModels { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.SecondaryEntities.Arc { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Arc.ArcCampaign { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Billing { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Campaign { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.EmailAudit { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Iam { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.LMS { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.NotificationService { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.SiFlow { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Entities.Series.Two.PrimaryEntities.Uam { internal static class NamespaceMarker { } }
