// Stand-in for the maker's identity client library (DalsalixBlocks.Iam.Driver.PlatformDataService): written from the callers in src/.
namespace DalsalixBlocks.Iam.Driver.PlatformDataService { internal static class NamespaceMarker { } } // src/ imports this namespace but uses none of its types
