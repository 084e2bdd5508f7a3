// Stand-in for the maker's framework library (DalsalixBlocks.Genesis.Framework): namespaces that src/ imports but takes no type from; each holds one internal marker so that the imports resolve.

namespace DalsalixBlocks.Genesis.Framework.Repositories { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Repositories.RepositoryResultModel { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Repositories.Constants { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Definitions.ModelProperty { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Definitions.MessageProcessing { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Extensions { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Messaging.Contract { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Constants.Constants { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Attributes { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Tenants { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Services { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Infrastructure.ExportHelpers { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Utilities { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.TwoFactorAuthentication.Contracts { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.RowLevelSecurity { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.RowLevelSecurity.Contracts.Repositories { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.PlatformDataService { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.HttpClientService.Contracts { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Helper { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Esb.Contracts { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.Worker.Contract { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Genesis.Framework.PDS.AttributedEntityDefinition { internal static class NamespaceMarker { } }
